/*
 * Turns pick-and-place plane pairs into a robot pose sequence for a gripper and solves three
 * gripper angles for each pose. SolveInstance reads feed planes, place planes and a feed index for
 * each place plane. It expands each pair into approach, grip and retreat moves, and records where
 * the gripper closes and opens in that sequence. For every pose it then derives a heading C1 and a
 * tilt A from the plane's Z axis, and a twist C2 from its X axis against a reference frame rotated
 * by the axes and TCP read from Configs.
 */
using Grasshopper.Kernel;
using SoldaTo.Classes;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldaTo.Components
{
    /// <summary>
    /// Grasshopper component; the constructor's strings set its name, nickname, description, and
    /// the tab and panel it appears in.
    /// </summary>
    public class GhcGripPlanner : GH_Component
    {
        /// <summary>
        /// These lists are fields that nothing reads; BeforeSolveInstance clears them so they do
        /// not grow across solves.
        /// </summary>
        List<Point3d> gripClose_pts = new List<Point3d>();
        List<Point3d> gripOpen_pts = new List<Point3d>();
        public GhcGripPlanner()
          : base("Grip Planner", "GripPlan",
              "Conduct the strategy of grip planning",
              "JALNORIO", "3-Grip Strategy")
        {

        }

        /// <summary>
        /// SolveInstance reads these inputs by position 0 to 4, so inserting or reordering one
        /// shifts every GetData call.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Feed Planes", "FeedPlanes", "Feed planes to pick up target item. Please use flatten data input", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Feed Indices", "FeedIndices", "Feed Indices to couple feed planes and place planes. Please use flatten data input", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Place Planes", "PlacePlanes", "Place planes to place target item. Please use flatten data input", GH_ParamAccess.list);
            pManager.AddVectorParameter("Approach Feed Vector", "ApproachFeed", "A vector to approach feed planes", GH_ParamAccess.item);
            pManager.AddVectorParameter("Approach Place Vector", "ApproachPlace", "A vector to approach place planes", GH_ParamAccess.item);
        }

        /// <summary>
        /// Output positions 0 to 5 match the SetDataList calls at the end of SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("TargetPts", "TargetPts", "The division points on each print path", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "All the C1 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All the A values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All the C2 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("GripCloseIndices", "GripClose", "Indices to insert GRIPPER_CLOSE command", GH_ParamAccess.list);
            pManager.AddNumberParameter("GripOpenIndices", "GripOpen", "Indices to insert GRIPPER_OPEN command", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Solving stops with an exception whenever HasLicense is false, and no outputs are
            // set.
            if (!VelleNor.LicenseInfo.HasLicense)
                throw new Exception("License not found.");
            List<Plane> feedPlanes = new List<Plane>();
            List<int> feedIndices = new List<int>();
            List<Plane> targetPlanes = new List<Plane>();
            Vector3d approachFeed = Vector3d.Unset;
            Vector3d approachPlace = Vector3d.Unset;

            DA.GetDataList(0, feedPlanes);
            DA.GetDataList(1, feedIndices);
            DA.GetDataList(2, targetPlanes);
            DA.GetData(3, ref approachFeed);
            DA.GetData(4, ref approachPlace);

            // A single feed index is repeated until there is one for each place plane, so every
            // item comes from the same feed plane; index 2 with four place planes gives [2,2,2,2].
            // Any other count is used as given, and place plane i reads feedIndices[i].
            if (feedIndices.Count == 1)
                if (!(feedIndices.Count == targetPlanes.Count))
                {
                    for (int i = 0; i < targetPlanes.Count - 1; i++)
                        feedIndices.Add(feedIndices[0]);
                }

            var planes = new List<Plane>();

            var gripCloseIndices = new List<int>();
            var gripOpenIndices = new List<int>();

            for (int i = 0; i < targetPlanes.Count; i++)
            {
                int index = feedIndices[i];

                // The approach plane is the feed plane moved by the approach vector, with its
                // orientation kept; outPlane2 is built the same way from the place plane.
                var from = feedPlanes[index].Origin;
                var to = from + approachFeed;
                var outPlane = feedPlanes[index];
                outPlane.Translate(to - from);

                var from2 = targetPlanes[i].Origin;
                var to2 = from2 + approachPlace;
                var outPlane2 = targetPlanes[i];
                outPlane2.Translate(to2 - from2);

                // Each item adds six poses: above feed, at feed, above feed, above place, at
                // place, above place. The close index marks the feed pose and the open index marks
                // the place pose, so items 0 and 1 give close indices 1 and 7 and open indices 4
                // and 10.
                planes.Add(outPlane);
                planes.Add(feedPlanes[index]);
                gripClose_pts.Add(feedPlanes[index].Origin);
                gripCloseIndices.Add(planes.Count - 1);
                
                planes.Add(outPlane);
                planes.Add(outPlane2);
                planes.Add(targetPlanes[i]);
                gripOpen_pts.Add(targetPlanes[i].Origin);
                gripOpenIndices.Add(planes.Count - 1);
                planes.Add(outPlane2);

                // After the last item the sequence returns above its feed plane, giving 6n + 1
                // poses for n place planes.
                if (i == targetPlanes.Count - 1)
                    planes.Add(outPlane);
            }

            var c1Axis = Configs.GetGripC1();
            var aAxis = Configs.GetGripA();
            var c2Axis = Configs.GetGripC2();
            var tcp = Configs.GetGripTCP();

            List<Point3d> pts = new List<Point3d>();

            List<double> c1s = new List<double>();
            List<double> aValues = new List<double>();
            List<double> c2s = new List<double>();

            foreach (var p in planes)
            {
                Point3d from = p.Origin;
                pts.Add(from);
                // up is the world Z direction; the 50 only sets its length.
                Point3d ptAbove = new Point3d(from.X, from.Y, from.Z + 50.0);
                Vector3d up = ptAbove - from;


                // projectedZ is the horizontal part of the unit tool axis, so its length is the
                // sine of the tilt from vertical and its direction is the heading.
                Plane horizontalPlane = new Plane(from, up);
                Transform orientation = Transform.PlanarProjection(horizontalPlane);
                Vector3d projectedZ = new Vector3d(p.ZAxis);
                projectedZ.Unitize();
                projectedZ.Transform(orientation);

                // tiltPlane's X axis is vertical and its Y axis points along the heading, so the
                // tool axis lies on its positive-Y side and A measured from X falls between 0 and
                // 180 degrees.
                Plane tiltPlane = new Plane(from, up, projectedZ);

                var A = Vector3d.VectorAngle(tiltPlane.XAxis, p.ZAxis, tiltPlane);
                // C1 is the heading within the horizontal plane, counted from its negative Y axis,
                // from 0 up to 360 degrees.
                var C1 = Vector3d.VectorAngle(-horizontalPlane.YAxis, projectedZ, horizontalPlane);

                // With a near-vertical tool axis the heading is undefined, so C1 is forced to 0,
                // and tiltPlane has no second axis, so A is the tool axis's angle from vertical.
                if (projectedZ.Length < 0.001)
                {
                    // The 0.001 length limit corresponds to about 0.06 degrees of tilt from
                    // straight up or straight down.
                    C1 = 0;
                    A = Vector3d.VectorAngle(up, p.ZAxis);
                }

                // The angles are still in radians here; rotC1 * rotA applies the A rotation first
                // and then C1 to the TCP-based reference plane.
                Transform rotA = Transform.Rotation(A, aAxis.ZAxis, aAxis.Origin);
                Transform rotC1 = Transform.Rotation(C1, c1Axis.ZAxis, c1Axis.Origin);
                Transform rotC1A = rotC1 * rotA;

                Plane refPlane = new Plane(tcp, Vector3d.ZAxis);
                refPlane.Transform(rotC1A);

                // Moving refPlane onto the pose origin changes only its origin; C2 uses its X axis
                // alone.
                Vector3d a = new Vector3d(from);
                Vector3d b = new Vector3d(refPlane.Origin);
                Transform mov = Transform.Translation(a - b);
                refPlane.Transform(mov);

                int decimals = 2;
                // Rounding comes before the range check, so 90.004 becomes 90 and passes, while
                // any tool axis tilted below horizontal throws.
                A = Math.Round(RhinoMath.ToDegrees(A), decimals);

                if (Math.Abs(A) > 90)
                    throw new Exception("Angle A must be between -90 to 90 degrees.");

                aValues.Add(A);

                C1 = Math.Round(RhinoMath.ToDegrees(C1), decimals);

                // A value above the configured maximum is shifted back by a full turn; with a
                // maximum of 270, a heading of 300 becomes -60.
                if (C1 > Configs.GetGripC1Limit().Max)
                    C1 -= 360;

                c1s.Add(C1);

                // C2 is the twist from the reference X axis to the pose X axis, measured in the
                // pose plane, from 0 to 360 degrees, with no limit check here.
                var C2 = Vector3d.VectorAngle(refPlane.XAxis, p.XAxis, p);
                C2 = Math.Round(RhinoMath.ToDegrees(C2), decimals);

                c2s.Add(C2);
            }

            // The range check runs only after every angle is computed, over all pose origins.
            Configs.CheckGripRange(pts);

            DA.SetDataList(0, pts);
            DA.SetDataList(1, c1s);
            DA.SetDataList(2, aValues);
            DA.SetDataList(3, c2s);
            DA.SetDataList(4, gripCloseIndices);
            DA.SetDataList(5, gripOpenIndices);
        }

        protected override void BeforeSolveInstance()
        {
            gripClose_pts.Clear();
            gripOpen_pts.Clear();
        }

        protected override System.Drawing.Bitmap Icon => SoldaTo.Properties.Resources.roadmap;

        public override Guid ComponentGuid
        {
            // Grasshopper uses this Guid to recognise the component in saved definitions, so it
            // must stay fixed.
            get { return new Guid("4C48150E-8FDF-471D-B80D-93D643EEDFE0"); }
        }

        /// <summary>
        /// Folds angles in degrees above 90 into the ±90 range: 120 gives -60, 200 gives 20, 300
        /// gives -60, 180 gives 0 and 270 gives -90. Values up to 90, negative values, and values
        /// at 359.99 or above come back unchanged.
        /// </summary>
        public static double NormalizeAngle(double angle)
        {
            if (angle > 90 && angle < 180)
            {
                angle = -90 + angle % 90;
            }
            else if (angle >= 180 && angle < 270)
            {
                angle = angle % 90;
            }
            else if (angle >= 270 && angle < 359.99)
            {
                angle = -90 + angle % 90;
            }

            return angle;
        }
    }
}
