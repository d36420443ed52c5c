/*
 * Tests the plane-based components: orienting planes, planning grips with Host.Planner (feed plane
 * at (1000, 1000, -2000), approach vectors 100 mm up), finding grip indices, packaging planner
 * output, self-defined printing and inserting a print pause. Outputs are read by index, as in the
 * curve tests. The licence flag is set in each helper or test before a licensed component is
 * solved.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using SoldaTo.Classes;
using SoldaTo.Components;
using Xunit;
using static SoldaTo.Tests.Geometry;

namespace SoldaTo.Tests
{
    public class PlaneJobsTests
    {
        /// <summary>
        /// Fixes the feed plane, so the tests pass only the place planes.
        /// </summary>
        static GhcGripPlanner Planner(params Plane[] placePlanes) { return Host.Planner(At(1000, 1000, -2000), placePlanes); }

        [Fact]
        public void OrientAPlaneRotatesEachPlane()
        {
            // Rotation lists of 90, 0 and 0 apply to both planes.
            var planes = Host.Solve(new GhcOrientAPlane(), new[] { Plane.WorldXY, At(10, 0, 0) }, Values(90), Values(0), Values(0)).Out<Plane>(0);
            Assert.Equal(2, planes.Count);
            // Each plane's X axis turns onto world Y, while the origins stay put.
            Assert.All(planes, p => Assert.Equal(0, (p.XAxis - Vector3d.YAxis).Length, 9));
            Assert.Equal(P(0, 0, 0), planes[0].Origin);
            Assert.Equal(P(10, 0, 0), planes[1].Origin);

            // Two values in the first list and one in each of the others still produce one plane
            // per input plane.
            var shortLists = Host.Solve(new GhcOrientAPlane(), new[] { Plane.WorldXY, At(10, 0, 0) }, Values(0, 0), Values(90), Values(0)).Out<Plane>(0);
            Assert.Equal(2, shortLists.Count);
            // 90 in the second list tips each Z axis onto -Y.
            Assert.All(shortLists, p => Assert.Equal(0, (p.ZAxis + Vector3d.YAxis).Length, 9));
        }

        [Fact]
        public void GripPlannerPlansPickAndPlace()
        {
            var planner = Planner(At(2000, 1000, -2000), At(3000, 1000, -2000));
            var pts = planner.Out<Point3d>(0);
            // Each placement takes six points (above feed, at feed, above feed, above place, at
            // place, above place), 100 mm up per the approach vectors. Two placements give 12, and
            // a final return above the feed makes 13.
            Assert.Equal(13, pts.Count);
            Assert.Equal(new[] { P(1000, 1000, -1900), P(1000, 1000, -2000), P(1000, 1000, -1900), P(2000, 1000, -1900), P(2000, 1000, -2000), P(2000, 1000, -1900) }, pts.Take(6));
            Assert.Equal(P(1000, 1000, -1900), pts[12]);
            // Output 4 lists the at-feed indices 1 and 7.
            Assert.Equal(new[] { 1.0, 7.0 }, planner.Out<double>(4));
            // Output 5 lists the at-place indices 4 and 10.
            Assert.Equal(new[] { 4.0, 10.0 }, planner.Out<double>(5));
            // World-aligned planes give zero in outputs 1 to 3.
            for (int i = 1; i <= 3; i++) Assert.All(planner.Out<double>(i), v => Assert.Equal(0, v));
        }

        [Fact]
        public void GripPlannerAnglesAndRangeRules()
        {
            Plane turned = At(2000, 1000, -2000);
            turned.Rotate(RhinoMath.ToRadians(90), Vector3d.ZAxis);
            // The 90° turn shows only on the three place points, and the feed and return points
            // stay at 0.
            Assert.Equal(new[] { 0.0, 0, 0, 90, 90, 90, 0 }, Planner(turned).Out<double>(3));

            // X × -Y gives a plane normal of -Z, which falls outside the allowed A range.
            var facingDown = new Plane(P(2000, 1000, -2000), Vector3d.XAxis, -Vector3d.YAxis);
            Assert.Equal("Angle A must be between -90 to 90 degrees.", Planner(facingDown).Error());

            // A place plane at X = 7000 is rejected with an error message that begins this way.
            Assert.StartsWith("X coordinate too large detected.", Planner(At(7000, 1000, -2000)).Error());
        }

        [Fact]
        public void SelfDefinedGrippingFindsGripIndices()
        {
            VelleNor.LicenseInfo.HasLicense = true;
            var planes = new[] { At(1000, 1000, -2000), At(2000, 1000, -2000) };
            // The point lists match plane origins: the first matches plane 0 and the second
            // matches plane 1.
            var grip = Host.Solve(new GhcSelfDefinedGripping(), planes, new[] { P(1000, 1000, -2000) }, new[] { P(2000, 1000, -2000) });
            Assert.Equal(new[] { P(1000, 1000, -2000), P(2000, 1000, -2000) }, grip.Out<Point3d>(0));
            Assert.Equal(new[] { 0.0, 0 }, grip.Out<double>(1));
            Assert.Equal(new[] { 0.0, 0 }, grip.Out<double>(2));
            // World-aligned planes give 0 in outputs 1 and 2 but -90 in output 3.
            Assert.Equal(new[] { -90.0, -90 }, grip.Out<double>(3));
            // Outputs 4 and 5 give the index of the plane whose origin matches each list.
            Assert.Equal(new[] { 0.0 }, grip.Out<double>(4));
            Assert.Equal(new[] { 1.0 }, grip.Out<double>(5));

            var noPoints = Host.Solve(new GhcSelfDefinedGripping(), planes);
            // Without point inputs, both index outputs fall back to -1.
            Assert.Equal(new[] { -1.0 }, noPoints.Out<double>(4));
            Assert.Equal(new[] { -1.0 }, noPoints.Out<double>(5));
        }

        [Fact]
        public void GripPackagerPackagesPlannerOutput()
        {
            var planner = Host.Planner(At(2000, 1000, -2000), At(3000, 1000, -2000));
            var packager = new GhcGripPackager();
            // Wires planner outputs 0 to 5 into packager inputs 1 to 6, and Solve then fills input
            // 0 with 2.
            Host.Wire(planner, packager, 1, 6);
            Host.Solve(packager, 2);
            // The planner's two-placement run becomes one Gripper.
            var gripper = packager.Out<Gripper>(0).Single();
            Assert.Equal(3, gripper.Layer);
            Assert.Equal(planner.Out<Point3d>(0), gripper.Pts);
            Assert.Equal(planner.Out<double>(3), gripper.C2s);
            // Only the first close and open indices from the planner's {1, 7} and {4, 10} are
            // kept.
            Assert.Equal(new[] { 1 }, gripper.GripClose);
            Assert.Equal(new[] { 4 }, gripper.GripOpen);

            var outside = new GhcGripPackager();
            Host.Wire(Planner(At(2000, 1000, -2000)), outside, 1, 6);
            // A single placement at X = 2000 passes the planner but fails the packager's own X
            // check.
            Assert.StartsWith("X too small detected.", Host.Solve(outside, 2).Error());
        }

        /// <summary>
        /// Two layers of three points 10 mm apart along X and 10 mm apart in Z. Every point shares
        /// the given normal and an X tangent, followed by two one-point lists and {1}.
        /// </summary>
        static GhcSelfDefinedPrinting SelfPrint(Vector3d normal)
        {
            VelleNor.LicenseInfo.HasLicense = true;
            var pts = new DataTree<Point3d>();
            var normals = new DataTree<Vector3d>();
            var tangents = new DataTree<Vector3d>();
            for (int layer = 0; layer < 2; layer++)
                for (int i = 0; i < 3; i++)
                {
                    pts.Add(P(3000 + 10 * i, 2000, -2000 + 10 * layer), new GH_Path(layer));
                    normals.Add(normal, new GH_Path(layer));
                    tangents.Add(Vector3d.XAxis, new GH_Path(layer));
                }
            return Host.Solve(new GhcSelfDefinedPrinting(), pts, normals, tangents, new[] { P(3000, 2000, -1990) }, new[] { P(3020, 2000, -2000) }, new[] { 1 });
        }

        [Fact]
        public void SelfDefinedPrintingGivesAnglesAndIndices()
        {
            var print = SelfPrint(Vector3d.ZAxis);
            Assert.Equal(6, print.Out<Point3d>(0).Count);
            for (int i = 1; i <= 3; i++) Assert.All(print.Out<double>(i), v => Assert.Equal(0, v));
            // (3000, 2000, -1990) is index 3, the second layer's first point.
            Assert.Equal(new[] { 3.0 }, print.Out<double>(4));
            // (3020, 2000, -2000) is index 2, the first layer's last point.
            Assert.Equal(new[] { 2.0 }, print.Out<double>(5));
            Assert.Equal(new[] { 0.0 }, print.Out<double>(6));
            Assert.Equal(new[] { 2.0 }, print.Out<double>(7));
            // Each layer ends at the last index of its branch: 2, then 5.
            Assert.Equal(new[] { 2, 5 }, print.Out<LayerInfo>(8).Select(l => l.LayerIndex));

            var tilted = Vector3d.ZAxis;
            // Rotating Z by 30° about X gives a normal that makes output 2 read 30 while output 1
            // stays 0.
            tilted.Transform(Transform.Rotation(RhinoMath.ToRadians(30), Vector3d.XAxis, Point3d.Origin));
            var tiltedPrint = SelfPrint(tilted);
            Assert.All(tiltedPrint.Out<double>(2), v => Assert.Equal(30, v));
            Assert.All(tiltedPrint.Out<double>(1), v => Assert.Equal(0, v));
        }

        [Fact]
        public void PrintPauseStopsAtChosenLayer()
        {
            var lines = new[] { "LAYER(1)", "G1 X1", "LAYER(2)", "G1 X2", "LAYER(3)", "G1 X3" };
            var code = Host.Solve(new GhcPrintPause(), lines, new[] { 2 }, new Vector3d(100, 50, 10)).Out<string>(0);
            // After LAYER(2), the pause rises 250 in Z, moves by the given vector, stops with M1,
            // reverses both moves and writes ";". The rest of the lines then follow unchanged.
            Assert.Equal(new[] { "LAYER(1)", "G1 X1", "LAYER(2)", "G1 Z250", "G1 X100 Y50 Z10 ", "M1 ;programmed stop", "G1 X-100 Y-50 Z-10 ", "G1 Z-250", ";", "G1 X2", "LAYER(3)", "G1 X3" }, code);
        }
    }
}
