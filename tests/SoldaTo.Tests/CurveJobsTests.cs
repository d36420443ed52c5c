/*
 * Tests the curve-driven print components by solving each one through Host with boxes, squares and
 * polylines from Geometry, then reading its outputs by index. Output 0 holds the path points,
 * outputs 1 to 3 hold per-point angle values, outputs 4 to 7 hold index lists into the points,
 * output 8 holds one LayerInfo per layer and output 9 is a tree with one branch per layer. Each
 * printing test sets the licence flag before solving, because a licensed component reports
 * "License not found." and outputs nothing without it. HeightsToSpeedsScalesByLayerGap wires
 * GhcHeightToSpeed to the outputs of a vertical print built by the same helper.
 */
using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using SoldaTo.Classes;
using SoldaTo.Components;
using Xunit;
using static SoldaTo.Tests.Geometry;

namespace SoldaTo.Tests
{
    public class CurveJobsTests
    {
        /// <summary>
        /// Solves GhcVerticalPrinting on a 100 × 100 box of the given height whose corner is at
        /// (3000, 2000, -2000). The same point goes into both point inputs, followed by the numbers
        /// 10, 20, the resolution, 1, 30, false and the end point (3000, 2000, -1500).
        /// </summary>
        static GhcVerticalPrinting Vertical(int resolution, double height = 50)
        {
            // Set before solving because the component checks the flag first and refuses to
            // compute when it is false.
            VelleNor.LicenseInfo.HasLicense = true;
            return Host.Solve(new GhcVerticalPrinting(), Box(3000, 2000, -2000, 100, 100, height), P(3000, 2000, -2000), P(3000, 2000, -2000),
                10.0, 20.0, resolution, 1.0, 30.0, false, P(3000, 2000, -1500));
        }

        /// <summary>
        /// Puts each curve on its own branch {i}, so Host.Solve passes a tree in which branch order
        /// is layer order.
        /// </summary>
        static DataTree<Curve> Layers(params Curve[] curves)
        {
            var tree = new DataTree<Curve>();
            for (int i = 0; i < curves.Length; i++) tree.Add(curves[i], new GH_Path(i));
            return tree;
        }

        /// <summary>Two 100 mm towers 30 mm high in one brep, so every level has two contours.</summary>
        static Brep TwoTowers()
        {
            Brep towers = Box(3000, 2000, -2000, 100, 100, 30);
            // Merges the faces of a second box 200 mm along X into the first, giving one brep with
            // two shells and a 100 mm gap between them.
            towers.Faces.AddRange(Box(3200, 2000, -2000, 100, 100, 30).Faces);
            return towers;
        }

        [Fact]
        public void VerticalPrintingSlicesOneBrepIntoLayers()
        {
            // At resolution 10 each 400 mm square contour yields 40 points, 10 per 100 mm side.
            var print = Vertical(10);
            var pts = print.Out<Point3d>(0);
            var layers = print.Out<LayerInfo>(8);
            // Six layers (z = -2000 to -1950 in 10 mm steps) of 40 points each, so each layer ends
            // at index 40k + 39.
            Assert.Equal(new[] { 39, 79, 119, 159, 199, 239 }, layers.Select(l => l.LayerIndex));
            Assert.Equal(P(3000, 2000, -2000), pts[0]);
            // The last point still on the first contour, 20 mm into the final side.
            Assert.Equal(P(3000, 2020, -2000), pts[38]);
            // The layer-end point moves 10 mm further along that side and rises 5 mm, half the 10
            // mm step, before the next layer begins.
            Assert.Equal(P(3000, 2010, -1995), pts[39]);
            Assert.Equal(P(3000, 2000, -1990), pts[40]);
            Assert.Equal(P(3000, 2000, -1500), pts.Last());
            // 6 layers × 40 points, plus the end point, gives 241.
            Assert.Equal(241, pts.Count);
            // A vertical wall gives zero for outputs 1 and 2 at every point.
            Assert.All(print.Out<double>(1).Concat(print.Out<double>(2)), v => Assert.Equal(0, v));
            var c2 = print.Out<double>(3);
            // Output 3 steps by 90 at each corner: indices 0, 10, 20 and 30 are the first points
            // of the four 10-point sides.
            Assert.Equal(new[] { 270.0, 0, 90, 180 }, new[] { c2[0], c2[10], c2[20], c2[30] });
            Assert.Equal(6, print.Params.Output[9].VolatileData.Paths.Count);

            // Resolution 4 is rejected with this exact message; 5 is the smallest value accepted.
            Assert.Equal("Minimum resolution value is 5 mm", Vertical(4).Error());

            // A box only 8 mm high gives one layer: 40 points plus the end point, with that layer
            // ending at 39.
            var oneLayer = Vertical(10, 8);
            Assert.Null(oneLayer.Error());
            Assert.Equal(41, oneLayer.Out<Point3d>(0).Count);
            Assert.Equal(new[] { 39 }, oneLayer.Out<LayerInfo>(8).Select(l => l.LayerIndex));

            // Same inputs, but the boolean is true and the brep holds two towers.
            var trimmed = Host.Solve(new GhcVerticalPrinting(), TwoTowers(), P(3000, 2000, -2000), P(3000, 2000, -2000), 10.0, 20.0, 50, 1.0, 30.0, true, P(3000, 2000, -1500));
            Assert.Null(trimmed.Error());
            // With the flag set, no point is left on the base level at z = -2000.
            Assert.DoesNotContain(trimmed.Out<Point3d>(0), p => p.Z == -2000);

            // A closed layer under two towers cuts the wire where it lifts off to hop to them, as every hop does.
            Brep split = Box(3000, 2000, -2025, 300, 100, 25);
            // The 300 mm wide, 25 mm tall base sits directly under both towers, so the upper
            // levels split into two contours while the lower ones stay single.
            split.Faces.AddRange(TwoTowers().Faces);
            // The trailing list {1..6} is the extra input that the other vertical calls leave out.
            var hops = Host.Solve(new GhcVerticalPrinting(), split, P(3000, 2000, -2025), P(3000, 2000, -2025), 10.0, 20.0, 50, 1.0, 30.0, false, P(3000, 2000, -1500), new[] { 1, 2, 3, 4, 5, 6 });
            // Output 4 and output 7 carry the same two first indices, so the lift-off is marked in
            // both lists.
            Assert.Equal(new[] { 48.0, 58 }, hops.Out<double>(4).Take(2));
            Assert.Equal(new[] { 48.0, 58 }, hops.Out<double>(7).Take(2));
        }

        [Fact]
        public void VerticalMultiPrintingHopsBetweenBreps()
        {
            VelleNor.LicenseInfo.HasLicense = true;
            // Two separate 20 mm boxes 200 mm apart, at resolution 50, with three levels listed in
            // the last input.
            var print = Host.Solve(new GhcVerticalMultiPrinting(), new[] { Box(3000, 2000, -2000, 100, 100, 20), Box(3200, 2000, -2000, 100, 100, 20) },
                P(3000, 2000, -2000), P(3000, 2000, -2000), 10.0, 20.0, 50, 1.0, 30.0, false, P(3000, 2000, -1500), new[] { 1, 2, 3 });
            var pts = print.Out<Point3d>(0);
            // Each box at each level takes 10 points: one 20 mm above the start, 8 contour points
            // (400 / 50) and one 20 mm above the last. That is 3 levels × 2 boxes × 10 = 60, plus
            // the end point, giving 61.
            Assert.Equal(61, pts.Count);
            // The path starts above the first contour point and then drops onto it.
            Assert.Equal(new[] { P(3000, 2000, -1980), P(3000, 2000, -2000) }, pts.Take(2));
            // Index 9 lifts off the first box's last point (3000, 2050), index 10 travels at that
            // height to the second box's start, and index 11 drops onto it.
            Assert.Equal(new[] { P(3000, 2050, -1980), P(3200, 2000, -1980), P(3200, 2000, -2000) }, pts.Skip(9).Take(3));
            // Output 4 lists each lift-off point (10k + 9) and output 5 lists each approach point
            // (10k).
            Assert.Equal(new[] { 9.0, 19, 29, 39, 49, 59 }, print.Out<double>(4));
            Assert.Equal(new[] { 0.0, 10, 20, 30, 40, 50 }, print.Out<double>(5));
            Assert.Equal(print.Out<double>(5), print.Out<double>(6));
            Assert.Equal(print.Out<double>(4), print.Out<double>(7));
            // Each layer ends at the lift-off from its second box, so the layer ends fall at 19,
            // 39 and 59.
            Assert.Equal(new[] { "0:19", "1:39", "2:59" }, print.Out<LayerInfo>(8).Select(l => l.Layer + ":" + l.LayerIndex));

            var writer = new GhcPrintWriterAbs();
            // Wires outputs 0 to 8 of the print into inputs 0 to 8 of the writer.
            Host.Wire(print, writer, 0, 9);
            // The nine leading nulls leave the wired inputs without direct data, so they read from
            // their sources. The seven values after them fill the remaining writer inputs in
            // order.
            var code = Host.Solve(writer, new object[9].Concat(new object[] { 1500, 6000, 1.0, 2.0, 0.0, P(0, 0, 0), 0 }).ToArray()).Out<string>(0);
            Assert.Null(writer.Error());
            // The three printed layers yield four LAYER lines, numbered from 1.
            Assert.Equal(new[] { "LAYER(1)", "LAYER(2)", "LAYER(3)", "LAYER(4)" }, code.Where(l => l.Contains("LAYER(")));

            // One brep holding both towers still goes in as a single list item, with the
            // base-trimming flag on.
            var trimmed = Host.Solve(new GhcVerticalMultiPrinting(), new[] { TwoTowers() }, P(3000, 2000, -2000), P(3000, 2000, -2000), 10.0, 20.0, 50, 1.0, 30.0, true, P(3000, 2000, -1500), new[] { 1, 2 });
            Assert.Null(trimmed.Error());
            Assert.DoesNotContain(trimmed.Out<Point3d>(0), p => p.Z == -2000);
        }

        [Fact]
        public void SelfDefinedPathsFollowUserCurves()
        {
            VelleNor.LicenseInfo.HasLicense = true;
            // Two 100 mm squares 10 mm apart serve as user layers, with resolution 10 and {1, 2}
            // as the last input.
            var print = Host.Solve(new GhcSelfDefinedPaths(), Layers(Square(3000, 2000, -2000, 100), Square(3000, 2000, -1990, 100)),
                20.0, 10, 1.0, 30.0, P(3000, 2000, -1500), new[] { 1, 2 });
            var pts = print.Out<Point3d>(0);
            // 2 layers × 40 points, plus the end point, gives 81.
            Assert.Equal(81, pts.Count);
            // As in vertical printing, the first layer's end point rises halfway (5 mm) and the
            // next layer starts at its first corner.
            Assert.Equal(new[] { P(3000, 2010, -1995), P(3000, 2000, -1990) }, pts.Skip(39).Take(2));
            // The final layer's end point stays on its own level, since no later layer follows to
            // climb to.
            Assert.Equal(P(3000, 2010, -1990), pts[79]);
            Assert.Equal(new[] { 39, 79 }, print.Out<LayerInfo>(8).Select(l => l.LayerIndex));
            // Outputs 6 and 7 each hold a single index, the first and last points of the printed
            // run.
            Assert.Equal(new[] { 0.0 }, print.Out<double>(6));
            Assert.Equal(new[] { 79.0 }, print.Out<double>(7));
            // The first side of the square runs along +X, the same direction that gave 270 in
            // vertical printing.
            Assert.Equal(270, print.Out<double>(3)[0]);

            // The last input is left off here, and the component still solves without error.
            var single = Host.Solve(new GhcSelfDefinedPaths(), Layers(Square(3000, 2000, -2000, 100)), 20.0, 10, 1.0, 30.0, P(3000, 2000, -1500));
            Assert.Equal(41, single.Out<Point3d>(0).Count);
            Assert.Null(single.Error());

            // An open path ends on a hop with print and wire off; the closed layer after it turns both on at its start.
            var openThenClosed = Host.Solve(new GhcSelfDefinedPaths(), Layers(Polyline(P(3000, 2000, -2000), P(3100, 2000, -2000)), Square(3000, 2000, -1990, 100)),
                20.0, 10, 1.0, 30.0, P(3000, 2000, -1500), new[] { 1, 2 });
            // Index 13 is the closed square's first corner.
            Assert.Equal(P(3000, 2000, -1990), openThenClosed.Out<Point3d>(0)[13]);
            // Outputs 5 and 6 both begin at 0 and mark the square's start at 13.
            Assert.Equal(new[] { 0.0, 13 }, openThenClosed.Out<double>(5));
            Assert.Equal(new[] { 0.0, 13 }, openThenClosed.Out<double>(6));

            // A closed layer before an open path cuts the wire where it lifts off to hop.
            var closedThenOpen = Host.Solve(new GhcSelfDefinedPaths(), Layers(Square(3000, 2000, -2000, 100), Polyline(P(3000, 2000, -1990), P(3100, 2000, -1990))),
                20.0, 10, 1.0, 30.0, P(3000, 2000, -1500), new[] { 1, 2 });
            // Outputs 4 and 7 list the same indices: 40 on the closed layer, where the lift-off
            // begins, and 53 further on.
            Assert.Equal(new[] { 40.0, 53 }, closedThenOpen.Out<double>(4));
            Assert.Equal(new[] { 40.0, 53 }, closedThenOpen.Out<double>(7));
        }

        [Fact]
        public void OnSurfacePrintingTiltsWithTheSurface()
        {
            VelleNor.LicenseInfo.HasLicense = true;
            // cos and sin of 30°, so the surface's v direction rises 30° from world Y about the X
            // axis.
            double cos = Math.Cos(Math.PI / 6), sin = 0.5;
            // Maps surface coordinates to world space: u runs along X, and v is scaled by cos and
            // sin into Y and Z.
            Func<double, double, Point3d> on = (u, v) => P(3000 + u, 2000 + v * cos, -2000 + v * sin);
            var surface = Brep.CreateFromCornerPoints(on(0, 0), on(200, 0), on(200, 200), on(0, 200), 0.01);
            // Two 100 mm open paths on the tilted surface: the first along u, the second along v.
            // Resolution 50 is used.
            var print = Host.Solve(new GhcOnSrfPrinting(), surface, Layers(Polyline(on(50, 50), on(150, 50)), Polyline(on(50, 100), on(50, 150))),
                20.0, 50, 1.0, 30.0, P(3000, 2000, -1500), new[] { 1, 2 });
            var pts = print.Out<Point3d>(0);
            Assert.Equal(10, pts.Count);
            // on(50, 50) = (3050, 2000 + 50 × 0.866, -2000 + 50 × 0.5) = (3050, 2043.3, -1975),
            // the first path's start.
            Assert.Equal(new Point3d(3050, 2043.3, -1975), pts[1]);
            // The approach point sits 20 mm along the surface normal (0, -0.5, 0.866), giving the
            // offset (0, -10, 17.32).
            Assert.Equal(0, (pts[0] - pts[1] - new Vector3d(0, -10, 17.32)).Length, 2);
            // Output 2 equals the 30° tilt at every point, and output 1 stays 0.
            Assert.All(print.Out<double>(2), a => Assert.Equal(30, a));
            Assert.All(print.Out<double>(1), c1 => Assert.Equal(0, c1));
            // Output 3 is 0 for the five points of the path along u and 270 for the five of the
            // path along v.
            Assert.Equal(new[] { 0.0, 0, 0, 0, 0, 270, 270, 270, 270, 270 }, print.Out<double>(3));
            Assert.Equal(new[] { 0.0, 5 }, print.Out<double>(5));
            Assert.Equal(new[] { 4.0, 8 }, print.Out<double>(4));

            // Solving the same instance a second time gives the same output 4, not an extended or
            // shifted list.
            print.ComputeData();
            Assert.Equal(new[] { 4.0, 8 }, print.Out<double>(4));

            // A single closed ring traced by a polyline; {0} is given as the last input.
            var ring = Host.Solve(new GhcOnSrfPrinting(), surface, Layers(Polyline(on(50, 50), on(150, 50), on(150, 150), on(50, 150), on(50, 50))),
                20.0, 50, 1.0, 30.0, P(3000, 2000, -1500), new[] { 0 });
            Assert.Null(ring.Error());
            Assert.Equal(9, ring.Out<Point3d>(0).Count);

            // A wire-off ring next to a hopping layer stops print before the hop up and resumes it after the hop down.
            Func<double, Curve> square = u => Polyline(on(u, 50), on(u + 50, 50), on(u + 50, 100), on(u, 100), on(u, 50));
            // Three rings, with {2} as the last input.
            var rings = Host.Solve(new GhcOnSrfPrinting(), surface, Layers(square(0), square(60), square(120)), 20.0, 50, 1.0, 30.0, P(3000, 2000, -1500), new[] { 2 });
            // Output 4 stops print at 5 and 13, and output 5 resumes it one index later, at 6 and
            // 14.
            Assert.Equal(new[] { 5.0, 13 }, rings.Out<double>(4));
            Assert.Equal(new[] { 6.0, 14 }, rings.Out<double>(5));
        }

        /// <summary>
        /// Wires the print's per-layer tree (output 9), its points (output 0) and its LayerInfo
        /// (output 8) into the first three inputs. The three nulls leave those inputs to their
        /// sources, and the base speed 1000 and the neutral height follow.
        /// </summary>
        static GhcHeightToSpeed Speeds(double neutralHeight)
        {
            var print = Vertical(10);
            var speeds = new GhcHeightToSpeed();
            speeds.Params.Input[0].AddSource(print.Params.Output[9]);
            speeds.Params.Input[1].AddSource(print.Params.Output[0]);
            speeds.Params.Input[2].AddSource(print.Params.Output[8]);
            return Host.Solve(speeds, null, null, null, 1000, neutralHeight);
        }

        [Fact]
        public void HeightsToSpeedsScalesByLayerGap()
        {
            // A 10 mm layer gap with neutral height 10 gives one speed fewer than the 241 points.
            var speeds = Speeds(10).Out<double>(0);
            Assert.Equal(240, speeds.Count);
            // Only indices 39 to 199, the layer-end climbs before each next layer, get 1.5 × the
            // base 1000.
            Assert.Equal(new[] { 39, 79, 119, 159, 199 }, Enumerable.Range(0, speeds.Count).Where(i => speeds[i] == 1500));
            Assert.All(speeds.Where(v => v != 1500), v => Assert.Equal(1000, v));

            // With neutral height 5, the 10 mm gap reaches the stated limit of twice the neutral
            // height.
            var tooHigh = Speeds(5).RuntimeMessages(GH_RuntimeMessageLevel.Warning);
            // 195 warnings, 5 × 39.
            Assert.Equal(5 * 39, tooHigh.Count);
            Assert.Equal("Max layer height is 2 times of neutral layer height. Layer height too high at index 40", tooHigh[0]);

            // The point lifted off its curve takes the speed of the last point on the curve.
            var lifted = Host.Solve(new GhcHeightToSpeed(), Layers(Polyline(P(0, 0, 0), P(100, 0, 5)), Polyline(P(0, 0, 10), P(100, 0, 10))),
                new[] { P(0, 0, 0), P(50, 0, 2.5), P(0, 0, 10), P(80, 0, 10), P(90, 0, 40), P(100, 0, 10) }, new[] { new LayerInfo(0, 2, true), new LayerInfo(1, 6, true) }, 1000, 10.0);
            // First-layer speeds stay at the base 1000, and second-layer speeds rise above it. The
            // repeated 1401 and 1500 are neighbouring values that share a speed.
            Assert.Equal(new[] { 1000.0, 1000, 1001, 1401, 1401, 1500, 1500 }, lifted.Out<double>(0));
        }
    }
}
