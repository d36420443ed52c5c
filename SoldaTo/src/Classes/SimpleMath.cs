/*
 * Turns curves, surfaces and angle lists into machine targets for a tool that turns about two axes
 * read from Configs (C1 and A) plus a C2 angle, and then checks the results. Sampling methods walk
 * a curve at a spacing derived from resolution, merged with its segment joints
 * (FindParameterAtCorner, then SortParameter). They then either lift a closing transit section or
 * add hop points, and attach angles from ComputeC2Rotation or from the local surface normal.
 * Compensation methods rotate a tool point about those axes, and the resulting vectors are added
 * to target points made absolute or incremental relative to an origin. Further helpers unwrap
 * angle sequences, group curves into layers, locate hop points on wire-off layers and flag axis
 * rates above a configured limit. The only shared state is the rounding field level, and several
 * methods change the curves, arrays or lists passed to them.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
namespace SoldaTo.Classes
{
    /// <summary>
    /// Holds no state except level, so any instance gives the same results; the constructor does
    /// nothing.
    /// </summary>
    class SimpleMath
    {
        /// <summary>
        /// Number of decimal places Math.Round uses for the coordinate and angle outputs; 12.3468
        /// becomes 12.35. The sampled points use a fixed one decimal instead, and ControlDigits and
        /// ControlRotDigits take their own value.
        /// </summary>
        int level = 2;

        // constructor
        public SimpleMath()
        {

        }

        /// <summary>
        /// Unwraps an angle sequence in degrees by adding whole turns to later values, so that no
        /// step between neighbours exceeds 180 in size. The caller's list is rewritten in place
        /// with the unwrapped values, but the final shift by 360 applies only to the returned list.
        /// </summary>
        public List<double> ProcessUnlimitedRotationValue(List<double> numbers)
        {
            List<double> res = new List<double>();

            for (int i = 0; i < numbers.Count; i++)
            {
                if (i == 0)
                {
                    // The first angle is kept as given and anchors the rest.
                    res.Add(numbers[i]);
                }
                else if (i > 0)
                {
                    // numbers[i - 1] was already unwrapped on the previous pass, so each value is
                    // compared with its adjusted neighbour and corrections carry down the list.
                    double diff = numbers[i - 1] - numbers[i];
                    if (Math.Abs(diff) > 180)
                    {
                        // num is the number of whole turns between the two values. Previous 350
                        // and current 10 give diff 340 and num 1, so current becomes 370. Previous
                        // 10 and current 350 give diff -340 and num -1, so current becomes -10.
                        double num = Math.Round((numbers[i - 1] - numbers[i]) / 360);
                        // (num + 1) * 360 - 360 equals num * 360, so exactly num turns are added
                        // and the step drops to at most 180 in size.
                        numbers[i] = numbers[i] + (num + 1) * 360 - 360;
                    }
                    res.Add(numbers[i]);
                }
            }

            // An empty input returns an empty list.
            if (res.Count() > 0)
            {
                // A negative start lifts the whole list by one turn, so the steps stay the same.
                // A start of -30 becomes 330, but -400 stays negative.
                if (res[0] < 0)
                    for (int i = 0; i < res.Count; i++) res[i] += 360;
            }

            return res;
        }

        /// <summary>
        /// Maps s linearly from the range a1..a2 onto b1..b2 without clamping: map(5, 0, 10, 100,
        /// 200) is 150 and map(15, 0, 10, 100, 200) is 250. Equal a1 and a2 divide by zero and give
        /// an infinite or NaN result.
        /// </summary>
        public double map(double s, double a1, double a2, double b1, double b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }

        /// <summary>
        /// Input angles are in degrees. Returns one compensation vector per angle pair.
        /// </summary>
        public List<Vector3d> ComputeGripTransformation(List<double> C1degrees, List<double> Adegrees)
        {
            // Both axis planes are read once. The i-th result uses C1degrees[i] and Adegrees[i],
            // so Adegrees needs at least C1degrees.Count entries.
            Plane gripBaseC1Plane = Configs.GetGripC1Aligned();
            Plane gripBaseAPlane = Configs.GetGripA();
            List<Vector3d> gripRealMoves = new List<Vector3d>();
            Point3d gripBaseTCP = Configs.GetGripTCP();
            for (int i = 0; i < C1degrees.Count; i++)
            {
                // The tool point is fetched anew for each pair, so rotations never accumulate
                // across iterations.
                Point3d TCP = Configs.GetGripTCP();
                Transform C1trans = Transform.Rotation(RhinoMath.ToRadians(C1degrees[i]), gripBaseC1Plane.ZAxis, gripBaseC1Plane.Origin);
                Transform Atrans = Transform.Rotation(RhinoMath.ToRadians(Adegrees[i]), gripBaseAPlane.ZAxis, gripBaseAPlane.Origin);
                // In RhinoCommon the right-hand factor acts first, so the point turns about the A
                // axis and then about the C1 axis.
                Transform ABtrans = C1trans * Atrans;
                TCP.Transform(ABtrans);
                // The sign is base minus rotated, as in the print version. The result is the offset
                // that brings the rotated tip back onto the base position.
                gripRealMoves.Add(gripBaseTCP - TCP);
            }
            return gripRealMoves;
        }

        /// <summary>
        /// pts sets only the number of results; its coordinates are not read.
        /// </summary>
        public List<Vector3d> ComputePrintTransformation(List<Point3d> pts, List<double> C1degrees, List<double> Adegrees)
        {
            Point3d printTCP = Configs.GetPrintNozzleTCP();
            Plane printBaseC1Plane = Configs.GetPrintC1();
            Plane printBaseAPlane = Configs.GetPrintA();
            List<Vector3d> printRealMoves = new List<Vector3d>();
            // Point3d is a struct, so printBaseTCP is a separate copy that stays at the unrotated
            // nozzle position while printTCP is transformed.
            Point3d printBaseTCP = printTCP;
            // C1degrees and Adegrees must have at least pts.Count entries.
            for (int i = 0; i < pts.Count; i++)
            {
                // The angles are converted from degrees first, as in the grip version.
                Transform Atrans = Transform.Rotation(RhinoMath.ToRadians(Adegrees[i]), printBaseAPlane.ZAxis, printBaseAPlane.Origin);
                Transform C1trans = Transform.Rotation(RhinoMath.ToRadians(C1degrees[i]), printBaseC1Plane.ZAxis, printBaseC1Plane.Origin);
                // Same composition order as the grip version: A is applied first, then C1.
                Transform CA = C1trans * Atrans;
                // printTCP starts from the unrotated nozzle point for every target, so each move
                // depends only on that point's own angles. The move is base minus rotated, the
                // offset that brings the rotated tip back onto the target.
                printTCP = printBaseTCP;
                printTCP.Transform(CA);
                printRealMoves.Add(printBaseTCP - printTCP);
            }
            return printRealMoves;
        }

        /// <summary>
        /// Offsets each point by workOrigin and adds its compensation move. It then expresses the
        /// path as a first absolute position followed by rounded steps. moves must have at least
        /// pts.Count entries, and an empty pts gives an empty list.
        /// </summary>
        public List<Point3d> ComputeIncrementalValuePts(List<Point3d> pts, List<Vector3d> moves, Point3d workOrigin)
        {
            int pointCount = pts.Count;
            List<Point3d> incrementalValues = new List<Point3d>();
            List<Point3d> pts_offset = new List<Point3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                // Subtracting the origin per coordinate makes positions relative to workOrigin:
                // (15, 5, 2) with origin (10, 0, 0) becomes (5, 5, 2) before the move is added.
                Point3d origin = new Point3d((pts[i].X - workOrigin.X), (pts[i].Y - workOrigin.Y), (pts[i].Z - workOrigin.Z));
                pts_offset.Add(origin + moves[i]);
            }
            // Convert to incremental values
            for (int i = 0; i < pts_offset.Count; i++)
            {
                if (i == 0)
                {
                    // The first entry is the rounded absolute offset position, the start from
                    // which the following steps are taken.
                    incrementalValues.Add(new Point3d(Math.Round(pts_offset[i].X, level), Math.Round(pts_offset[i].Y, level), Math.Round(pts_offset[i].Z, level)));
                }

                // Steps are differences of unrounded positions, each rounded separately, so their
                // sum can differ from the rounded absolutes. X offsets 0.004, 0.008 and 0.012 give
                // 0.00, 0.00 and 0.00, while the last absolute would round to 0.01.
                if (i > 0 && i < pointCount - 1)
                {
                    double tempZ = (pts_offset[i].Z - pts_offset[i - 1].Z);

                    // Only the Z step is snapped to zero below 0.00001 in size; X and Y steps go
                    // straight to rounding.
                    if (Math.Abs(tempZ) < 0.00001)
                        tempZ = 0;

                    Point3d temp_Moves = new Point3d(Math.Round(pts_offset[i].X - pts_offset[i - 1].X, level), Math.Round(pts_offset[i].Y - pts_offset[i - 1].Y, level), Math.Round(tempZ, level));

                    incrementalValues.Add(temp_Moves);
                }

                // The last point has its own branch with the same step formula. A single-point
                // list produces only the absolute first entry.
                if (i > 0 && i == pointCount - 1)
                {
                    double tempZ = (pts_offset[i].Z - pts_offset[i - 1].Z);

                    if (Math.Abs(tempZ) < 0.00001)
                        tempZ = 0;

                    Point3d temp_Moves = new Point3d(Math.Round(pts_offset[i].X - pts_offset[i - 1].X, level), Math.Round(pts_offset[i].Y - pts_offset[i - 1].Y, level), Math.Round(tempZ, level));
                    incrementalValues.Add(temp_Moves);
                }
            }
            return incrementalValues;
        }

        /// <summary>
        /// Returns each point relative to workOrigin plus its move, rounded to level places. Point
        /// (12, 3, 0) with origin (10, 0, 0) and move (0.004, 0, 1) gives (2, 3, 1). moves needs at
        /// least pts.Count entries.
        /// </summary>
        public List<Point3d> ComputeAbsoluteValuePtsWithWorkOrigin(List<Point3d> pts, List<Vector3d> moves, Point3d workOrigin)
        {
            List<Point3d> absoluteValues = new List<Point3d>();

            for (int i = 0; i < pts.Count; i++)
            {
                Point3d temp_Moves = new Point3d(pts[i].X - workOrigin.X, pts[i].Y - workOrigin.Y, pts[i].Z - workOrigin.Z);
                temp_Moves += moves[i];
                temp_Moves = new Point3d(Math.Round(temp_Moves.X, level), Math.Round(temp_Moves.Y, level), Math.Round(temp_Moves.Z, level));
                absoluteValues.Add(temp_Moves);
            }
            return absoluteValues;
        }

        // according the grip and print switch
        public List<Point3d> ComputeAbsoluteValuePtsWithGripPrintOrigin(List<Point3d> pts, List<Vector3d> moves, Point3d printOrigin, Point3d gripOrigin)
        {
            // Works like the work-origin version, but the origin alternates in blocks of three
            // points, starting with the grip origin. Indices 0 to 2 use gripOrigin, 3 to 5 use
            // printOrigin, and 6 to 8 use gripOrigin again.
            List<Point3d> absoluteValues = new List<Point3d>();

            // Placeholder only; index 0 always assigns gripOrigin before the origin is used.
            Point3d specific_Origin = new Point3d(0, 0, 0);
            // switchFlag 1 means the grip origin is current, so the next switch at a multiple of
            // three goes to the print origin.
            int switchFlag = 1;

            for (int i = 0; i < pts.Count; i++)
            {
                if (i == 0)
                {
                    specific_Origin = gripOrigin;
                }
                else if (i % 3 == 0)
                {
                    // Runs only at indices 3, 6, 9 and so on; the indices in between keep the
                    // origin from the last switch.
                    if (switchFlag == 1)
                    {
                        specific_Origin = printOrigin;
                        switchFlag = 0;
                    }
                    else if (switchFlag == 0)
                    {
                        specific_Origin = gripOrigin;
                        switchFlag = 1;
                    }
                }

                // val calc
                Point3d temp_Moves = new Point3d(pts[i].X - specific_Origin.X, pts[i].Y - specific_Origin.Y, pts[i].Z - specific_Origin.Z);
                temp_Moves += moves[i];
                temp_Moves = new Point3d(Math.Round(temp_Moves.X, level), Math.Round(temp_Moves.Y, level), Math.Round(temp_Moves.Z, level));
                absoluteValues.Add(temp_Moves);
            }
            return absoluteValues;
        }

        /// <summary>
        /// Turns absolute angles into a first rounded absolute value followed by rounded
        /// differences. It also returns the indices whose step is above 300 degrees.
        /// </summary>
        public Tuple<List<double>, List<int>> ComputeIncrementalValueRots(List<double> rots)
        {
            List<double> relativeRots = new List<double>();
            List<int> overRotIndices = new List<int>();

            // max_index is the count, so max_index - 1 is the last position.
            int max_index = rots.Count;
            int index = 0;

            // index tracks rot's position so that the previous value rots[index - 1] can be read
            // inside the foreach.
            foreach (double rot in rots)
            {
                if (index == 0)
                {
                    double temp = Math.Round(rots[index], level);
                    relativeRots.Add(temp);
                }
                if (index > 0 && index < max_index - 1)
                {
                    // Differences use the raw angles, not the earlier rounded ones: 10.004
                    // followed by 20.008 gives 10.0 and 10.0.
                    double temp = Math.Round(rot - rots[index - 1], level);
                    relativeRots.Add(temp);
                    // Only positive steps over 300 are recorded here, so a step of -350 is not.
                    // The last position takes the next branch, which adds its step without this
                    // test.
                    if (temp > 300) overRotIndices.Add(index);
                }
                if (index > 0 && index == max_index - 1)
                {
                    double temp = Math.Round(rot - rots[index - 1], level);
                    relativeRots.Add(temp);
                }
                index++;
            }
            return Tuple.Create(relativeRots, overRotIndices);
        }

        /// <summary>
        /// Groups curves into branches by the height of the point at parameter 0, walking the array
        /// in its given order. A curve lower than the one before it therefore opens a new branch,
        /// so the input is expected sorted by height, for example by SortCurvesByHeight.
        /// </summary>
        public DataTree<Curve> GroupCurvesByHeight(Curve[] curves, Point3d basePt, double layerHt)
        {
            DataTree<Curve> tree = new DataTree<Curve>();
            // originHeight is the height expected for the current layer. It begins at basePt.Z and
            // grows by layerHt each time a new branch opens.
            double originHeight = basePt.Z;
            int tp = 0;
            for (int i = 0; i < curves.Length; i++)
            {
                // A curve belongs to the current branch when its height is within 0.01 of the
                // expected height, exclusive at both ends.
                if (curves[i].PointAt(0).Z < originHeight + 0.01 && curves[i].PointAt(0).Z > originHeight - 0.01)
                {
                    tree.Add(curves[i], new GH_Path(tp));
                }
                else
                {
                    // Any other height opens the next branch, and the expected height moves up by
                    // one layerHt rather than to the curve's own height. With base 0 and layerHt
                    // 2, curves at 0, 0, 2 and 4 go to branches 0, 0, 1 and 2. Curves at 0, 2, 6
                    // and 6 go to branches 0, 1, 2 and 3, because the expectation only reaches 4
                    // and then 6.
                    tp++;
                    tree.Add(curves[i], new GH_Path(tp));
                    originHeight += layerHt;
                }
            }
            return tree;
        }

        /// <summary>
        /// Groups curves the same way as the three-argument overload, then orders each branch by
        /// the distance from each curve's start point to guide_pt, nearest first.
        /// </summary>
        public DataTree<Curve> GroupCurvesByHeight(Curve[] curves, Point3d basePt, double layerHt, Point3d guide_pt)
        {
            DataTree<Curve> tree = new DataTree<Curve>();
            double originHeight = basePt.Z;
            int tp = 0;
            for (int i = 0; i < curves.Length; i++)
            {
                if (curves[i].PointAt(0).Z < originHeight + 0.01 && curves[i].PointAt(0).Z > originHeight - 0.01)
                {
                    tree.Add(curves[i], new GH_Path(tp));
                }
                else
                {
                    tp++;
                    tree.Add(curves[i], new GH_Path(tp));
                    originHeight += layerHt;
                }
            }

            DataTree<Curve> resTree = new DataTree<Curve>();

            // Branches are visited by index, and the output paths are numbered 0, 1, 2 in that
            // order. The result's paths are therefore consecutive even if the grouping began at
            // path 1.
            for (int i = 0; i < tree.BranchCount; i++)
            {

                Curve[] branchItems = tree.Branch(i).ToArray();
                double[] distances = new double[tree.Branch(i).Count];

                for (int j = 0; j < tree.Branch(i).Count; j++)
                {
                    double dis = tree.Branch(i)[j].PointAtStart.DistanceTo(guide_pt);
                    distances[j] = dis;
                }

                // Array.Sort reorders branchItems together with their distance keys. The sort is
                // not stable, so curves at equal distances may come out in either order.
                Array.Sort(distances, branchItems);

                for (int j = 0; j < tree.Branch(i).Count; j++)
                {
                    resTree.Add(branchItems[j], new GH_Path(i));
                }
            }

            return resTree;
        }

        /// <summary>
        /// Sorts the given array in place by start height, lowest first, and returns that same
        /// array; ties have no guaranteed order.
        /// </summary>
        public Curve[] SortCurvesByHeight(Curve[] curves)
        {
            double[] heights = new double[curves.Length];
                for (int i = 0; i < curves.Length; i++)
            {
                double height = curves[i].PointAtStart.Z;
                heights[i] = height;
            }

            Array.Sort(heights, curves);
            return curves;
        }

        #region C2
        /// <summary>
        /// This method computes the c2-axis rotation angle of a given point on a given curve at a given parameter
        /// </summary>
        /// <param name="point">point to be rotated</param>
        /// <param name="curve">curve where the point is located</param>
        /// <param name="parameter">parameter to find tangent</param>
        /// <returns>rotation angle</returns>
        public double ComputeC2Rotation(Point3d point, Curve curve, double parameter)
        {
            // vecB minus vecA is always (0, 50, 0), so the reference direction is world +Y and the
            // point's position does not affect the angle.
            Vector3d vecA = new Vector3d(point);
            Point3d pointB = new Point3d(point.X, point.Y + 50, point.Z);
            Vector3d vecB = new Vector3d(pointB);
            Vector3d normal = Vector3d.Subtract(vecB, vecA);
            Vector3d curveDirection = curve.TangentAt(parameter);
            // VectorAngle with a plane measures from +Y to the tangent projected onto world XY,
            // counter-clockwise about +Z, giving 0 up to 360 in degrees. A tangent along -X gives
            // 90, and one along +X gives 270.
            double angle = RhinoMath.ToDegrees(Vector3d.VectorAngle(normal, curveDirection, Plane.WorldXY));
            return angle;
        }
        #endregion

        #region Change Seam
        /// <summary>
        /// This method changes the seam of closed curve to a given point
        /// </summary>
        /// <param name="curve">curve to change</param>
        /// <param name="seamPt">pt to assign as seam</param>
        /// <returns>a modified curve</returns>
        public Curve ChangeCurveSeam(Curve curve, Point3d seamPt)
        {
            double seamParameter;
            // The seam parameter comes from the closest point on the curve to seamPt, so seamPt
            // need not lie on the curve.
            curve.ClosestPoint(seamPt, out seamParameter);
            // The curve object passed in is changed in place and also returned. The success flag
            // of ChangeClosedCurveSeam is not checked.
            curve.ChangeClosedCurveSeam(seamParameter);
            return curve;
        }
        #endregion

        #region PointWithC2Info
        /// <summary>
        /// This method generates the printing points and its c2-axis rotation with transit option
        /// </summary>
        /// <param name="curve">curve to generate points</param>
        /// <param name="seamPt">a point to be set as seam</param>
        /// <param name="transiLength">transit section length</param>
        /// <param name="resolution">printing length resolution</param>
        /// <returns>points and the corresponded c2-axis rotation</returns>
        public Tuple<List<GH_Point>, List<double>> GetPointC2Transit(Curve curve, Point3d seamPt, double transiLength, double resolution, double layerHeight, int total_layers, int current_layer, double tol)
        {
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C2s = new List<double>();

            double seamParameter = double.NaN;
            curve.ClosestPoint(seamPt, out seamParameter);
            // This reseams the caller's curve in place, so any later use of that curve sees the
            // new start.
            curve.ChangeClosedCurveSeam(seamParameter);

            double length = curve.GetLength();

            // Floor keeps each division at least resolution long: length 105 with resolution 10
            // gives 10 divisions of 10.5.
            int divNum = (int)Math.Floor(length / resolution);

            // The transit is the final transiLength of the curve: with length 100 and transiLength
            // 20 it begins at length 80.
            double transiEndLength = length - transiLength;

            Point3d transiEndPt = curve.PointAtLength(transiEndLength);

            double transiEndParam;
            // The transit start is converted back to a curve parameter because the samples below
            // are compared by parameter.
            curve.ClosestPoint(transiEndPt, out transiEndParam);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            // sortedParameters holds the division and joint parameters in ascending order, with
            // near-duplicates around joints removed.
            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            double transitCount = 0;

            foreach (double p in sortedParameters)
            {
                // transitCount counts the samples inside the transit. It is the divisor for the
                // per-point rise.
                if (p > transiEndParam) transitCount++;
            }

            // The step is rounded to one decimal: layerHeight 2 with 6 transit samples gives
            // 0.333, stored as 0.3. With no sample past the transit start the division gives
            // infinity, but no point then uses it.
            double perLayerHeight = Math.Round((layerHeight / transitCount), 1);

            double dt = 0;


            foreach (double p in sortedParameters)
            {
                Point3d ptAt = curve.PointAt(p);
                // Coordinates are rounded to one decimal before the lift and before C2 is taken.
                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));

                // The last layer gets no transit rise. Elsewhere the rise runs 0, h/n, 2h/n, …, with
                // n = transitCount, so the final point reaches (n−1)·h/n, not h.
                if (current_layer < total_layers - 1 && p > transiEndParam)
                {
                    Point3d moveConst = new Point3d(0, 0, dt);
                    ptAt = Point3d.Add(ptAt, moveConst);
                    // With the 0.3 step from the example above and six transit points, the last
                    // rise is 1.5 rather than 1.667.
                    dt += perLayerHeight;
                }

                // C2 uses the tangent at p on the unlifted curve. ComputeC2Rotation ignores the
                // point, so the lift does not change the angle.
                double c2 = ComputeC2Rotation(ptAt, curve, p);
                GH_Point Ghpt = new GH_Point(ptAt);
                ghPts.Add(Ghpt);
                C2s.Add(c2);
            }
            return Tuple.Create(ghPts, C2s);
        }


        /// <summary>
        /// This method generates the printing points and its c2-axis rotation with transit option
        /// </summary>
        /// <param name="curve">curve to generate points</param>
        /// <param name="transiLength">transit section length</param>
        /// <param name="resolution">printing length resolution</param>
        /// <returns>points and the corresponded c2-axis rotation</returns>
        public Tuple<List<GH_Point>, List<double>> GetPointC2Transit(Curve curve, double transiLength, double resolution, double layerHeight, int total_layers, int current_layer, double tol)
        {
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C2s = new List<double>();

            // Works like the seam overload, but keeps the curve's existing start and does not
            // reseam it.
            double length = curve.GetLength();

            int divNum = (int)Math.Floor(length / resolution);

            double transiEndLength = length - transiLength;

            Point3d transiEndPt = curve.PointAtLength(transiEndLength);

            double transiEndParam;
            curve.ClosestPoint(transiEndPt, out transiEndParam);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            double transitCount = 0;

            foreach (double p in sortedParameters)
            {
                if (p > transiEndParam) transitCount++;
            }

            // Uses the same rounded step as the seam overload, so the top of the transit can fall
            // short of layerHeight.
            double perLayerHeight = Math.Round((layerHeight / transitCount), 1);

            double dt = 0;

            

            foreach (double p in sortedParameters)
            {
                Point3d ptAt = curve.PointAt(p);
                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));

                if (current_layer < total_layers - 1 && p > transiEndParam)
                {
                    Point3d moveConst = new Point3d(0, 0, dt);
                    ptAt = Point3d.Add(ptAt, moveConst);
                    dt += perLayerHeight;
                }

                double c2 = ComputeC2Rotation(ptAt, curve, p);
                GH_Point Ghpt = new GH_Point(ptAt);
                ghPts.Add(Ghpt);
                C2s.Add(c2);
            }
            return Tuple.Create(ghPts, C2s);
        }


        /// <summary>
        /// This method generates the printing points and its c2-axis rotation with transit option
        /// </summary>
        /// <param name="curve">curve to generate points</param>
        /// <param name="transiLength">transit section length</param>
        /// <param name="resolution">printing length resolution</param>
        /// <returns>points and the corresponded c2-axis rotation</returns>
        public Tuple<List<GH_Point>, List<double>> GetPointC2Transit(Curve curve, double transiLength, double resolution, Vector3d layerVec, int total_layers, int current_layer, double tol)
        {
           
            // Lifts the transit along layerVec instead of straight up in Z, and the step is not
            // rounded.
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C2s = new List<double>();

            

            double length = curve.GetLength();

            int divNum = (int)Math.Floor(length / resolution);

            double transiEndLength = length - transiLength;

            Point3d transiEndPt = curve.PointAtLength(transiEndLength);

            double transiEndParam;
            curve.ClosestPoint(transiEndPt, out transiEndParam);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            double transitCount = 0;

            foreach (double p in sortedParameters)
            {
                if (p > transiEndParam) transitCount++;
            }

            // Each transit point moves a further layerVec / transitCount. With layerVec (0, 0, 3)
            // and 6 transit samples the step is (0, 0, 0.5) and the last offset is (0, 0, 2.5).
            Vector3d perLayerVec = layerVec / transitCount;

            Vector3d moveConst = Vector3d.Zero;



            foreach (double p in sortedParameters)
            {
                Point3d ptAt = curve.PointAt(p);
                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));

                if (current_layer < total_layers - 1 && p > transiEndParam)
                {
                    // The offset is applied before it grows, so the first transit point gets none.
                    ptAt += moveConst;
                    moveConst += perLayerVec;
                }

                double c2 = ComputeC2Rotation(ptAt, curve, p);
                GH_Point Ghpt = new GH_Point(ptAt);
                ghPts.Add(Ghpt);
                C2s.Add(c2);
            }
            return Tuple.Create(ghPts, C2s);
        }

        /// <summary>
        /// This method generates the printing points and its c2-axis rotation without transit option
        /// </summary>
        /// <param name="curve">curve to generate points</param>
        /// <param name="seamPt">a point to be set as seam</param>
        /// <param name="resolution">printing length resolution</param>
        /// <returns>points and the corresponded c2-axis rotation</returns>
        public Tuple<List<GH_Point>, List<double>> GetPointC2NoTransit(Curve curve, Point3d seamPt, int resolution, double layerHeight, double hoppingHeight, int total_layers, int current_layer, double tol)
        {
            // Produces the curve samples with their C2 angles, plus a hop point hoppingHeight
            // above the first sample and another above the last. Each hop repeats its neighbour's
            // C2, so both lists are two entries longer than the samples.
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C2s = new List<double>();

            double seamParameter = double.NaN;
            curve.ClosestPoint(seamPt, out seamParameter);
            // As in the transit version, the caller's curve is reseamed in place.
            curve.ChangeClosedCurveSeam(seamParameter);

            double length = curve.GetLength();

            // resolution is an int here, but length is a double, so the division is done in
            // floating point before Floor.
            int divNum = (int)Math.Floor(length / resolution);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            for (int i = 0; i < sortedParameters.Count; i++)
            {
                Point3d ptAt = curve.PointAt(sortedParameters[i]);
                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));
                double c2 = ComputeC2Rotation(ptAt, curve, sortedParameters[i]);
                GH_Point Ghpt = new GH_Point(ptAt);

                if (i == 0)
                {
                    // The start hop sits straight above the first printed point in world Z and is
                    // emitted before that point.
                    Point3d hopStartPt = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + hoppingHeight);
                    ghPts.Add(new GH_Point(hopStartPt));
                    C2s.Add(c2);
                }

                ghPts.Add(Ghpt);
                C2s.Add(c2);

                // This test runs after the point is added, so the end hop follows the last sample;
                // with a single sample both hops surround it.
                if (i == sortedParameters.Count - 1)
                {
                    Point3d hopEndPt = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + hoppingHeight);
                    ghPts.Add(new GH_Point(hopEndPt));
                    C2s.Add(c2);
                }
            }

            return Tuple.Create(ghPts, C2s);
        }


        /// <summary>
        /// This method generates the printing points and its c2-axis rotation without transit option
        /// </summary>
        /// <param name="curve">curve to generate points</param>
        /// <param name="resolution">printing length resolution</param>
        /// <returns>points and the corresponded c2-axis rotation</returns>
        public Tuple<List<GH_Point>, List<double>> GetPointC2NoTransit(Curve curve, int resolution, double hoppingHeight, int total_layers, int current_layer, double tol, double layerHt)
        {
            // Works like the seam overload without reseaming, except that the end hop is raised by
            // layerHt on top of hoppingHeight.
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C2s = new List<double>();

            double length = curve.GetLength();

            int divNum = (int)Math.Floor(length / resolution);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            for (int i = 0; i < sortedParameters.Count; i++)
            {
                Point3d ptAt = curve.PointAt(sortedParameters[i]);
                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));
                double c2 = ComputeC2Rotation(ptAt, curve, sortedParameters[i]);
                GH_Point Ghpt = new GH_Point(ptAt);

                if (i == 0)
                {
                    Point3d hopStartPt = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + hoppingHeight);
                    ghPts.Add(new GH_Point(hopStartPt));
                    C2s.Add(c2);
                }

                ghPts.Add(Ghpt);
                C2s.Add(c2);

                if (i == sortedParameters.Count - 1)
                {
                    // With hoppingHeight 5 and layerHt 2, a last point at Z 10 gets an end hop at
                    // Z 17, while the start hop is only 5 above its point.
                    Point3d hopEndPt = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + hoppingHeight + layerHt);
                    ghPts.Add(new GH_Point(hopEndPt));
                    C2s.Add(c2);
                }
            }

            return Tuple.Create(ghPts, C2s);
        }
        #endregion

        #region PointWithC1AC2Info
        /// <summary>
        /// This method computes the printing point and its c1, a, c2-axis rotation angle with transit option
        /// Only for surface printing
        /// </summary>
        /// <param name="inputSrf">Srf for printing</param>
        /// <param name="curve">targeting curve</param>
        /// <param name="transiLength">transition length</param>
        /// <param name="resolution">printing resolution</param>
        /// <param name="layerHeight">distance between each layer</param>
        /// <returns>list of points, c1, a, c2 rotation</returns>
        public Tuple<List<GH_Point>, List<double>, List<double>, List<double>> GetPointC1AC2Transit(Brep inputSrf, Curve curve, double transiLength, int resolution, double layerHeight, int total_layers, int current_layer, double tol)
        {
            // Samples the curve as GetPointC2Transit does. For each sample it derives C1, A and C2
            // from the normal of the brep's first face at the nearest surface point. The four
            // returned lists are parallel.
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C1s = new List<double>();
            List<double> As = new List<double>();
            List<double> C2s = new List<double>();

            double length = curve.GetLength();

            int divNum = (int)Math.Floor(length / resolution);

            double transiEndLength = length - transiLength;

            Point3d transiEndPt = curve.PointAtLength(transiEndLength);

            double transiEndParam;
            curve.ClosestPoint(transiEndPt, out transiEndParam);

            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            double transitCount = 0;

            foreach (double p in sortedParameters)
            {
                if (p > transiEndParam) transitCount++;
            }

            double perLayerHeight = Math.Round((layerHeight / transitCount), 1);

            double dt = 0;


            foreach (double p in sortedParameters)
            {
                // The face lookup and the tangent use the unrounded curve point; only the stored
                // point is rounded afterwards.
                Point3d ptAt = curve.PointAt(p);

                Vector3d crvTangent = curve.TangentAt(p);

                double calU;
                double calV;
                // Only Faces[0] is used, so for a brep with several faces the normal comes from
                // that face alone.
                inputSrf.Faces[0].ClosestPoint(ptAt, out calU, out calV);
                Plane pl;
                inputSrf.Faces[0].FrameAt(calU, calV, out pl);
                Vector3d faceNormal = pl.Normal;
                // faceNormal is made unit length so that the transit lift dt is a true distance
                // along the normal.
                faceNormal.Unitize();

                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));

                if (current_layer < total_layers - 1 && p > transiEndParam)
                {
                    // Unlike the C2-only versions, this transit lifts along the surface normal,
                    // not along world Z.
                    ptAt = Point3d.Add(ptAt,faceNormal * dt);
                    dt += perLayerHeight;
                }

                // These Configs values are fetched again for every sample.
                Plane printBaseC1Plane = Configs.GetPrintC1();
                Plane printBaseAPlane = Configs.GetPrintA();
                Point3d TCP = Configs.GetPrintNozzleTCP();

                // Projection =================

                Point3d ptAbove = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + 50);

                // v is world +Z with length 50, so horizontalPlane is the level plane through the
                // point.
                Vector3d v = ptAbove - ptAt;

                Plane horizontalPlane = new Plane(ptAt, v);


                Transform AngleTransform = Transform.PlanarProjection(horizontalPlane);

                Vector3d faceNormalOnCPlane = new Vector3d(pl.Normal);

                faceNormalOnCPlane.Unitize();

                // The projection flattens the normal onto that level plane, leaving its horizontal
                // part. The length of that part is the sine of the normal's tilt from vertical.
                faceNormalOnCPlane.Transform(AngleTransform);

                // tiltPlane's X axis is world +Z, so A is the tilt of the surface normal away from
                // vertical, measured in the vertical plane that contains it.
                Plane tiltPlane = new Plane(ptAt, v, faceNormalOnCPlane);




                // The normal lies in tiltPlane on the side of its Y axis, so A comes out between 0
                // and 180 degrees; a normal tilted 30 degrees from vertical gives 30.
                double projectAngleA = Vector3d.VectorAngle(tiltPlane.XAxis, pl.Normal, tiltPlane);

                // C1 is the heading of the normal's horizontal part, measured about +Z from
                // horizontalPlane's negative Y axis. It lies between 0 and 360 degrees before the
                // limit test below.
                double projectAngleC1 = Vector3d.VectorAngle(-horizontalPlane.YAxis, faceNormalOnCPlane, horizontalPlane);

                // When the surface is flat, the projected normal vanishes and its heading is
                // undefined, so C1 is forced to 0, and tiltPlane has no second axis, so A is the
                // normal's angle from vertical.
                if (faceNormalOnCPlane.Length < 0.001)
                {
                    projectAngleC1 = 0;
                    // In the flat case an upward normal gives A = 0 and a downward one gives A =
                    // 180.
                    projectAngleA = Vector3d.VectorAngle(v, pl.Normal);
                }



                // The angles are still in radians here. The rotation turns about the A axis first
                // and then about the C1 axis, as in ComputePrintTransformation.
                Transform aRotTran = Transform.Rotation(projectAngleA, printBaseAPlane.ZAxis, printBaseAPlane.Origin);
                Transform c1RotTran = Transform.Rotation(projectAngleC1, printBaseC1Plane.ZAxis, printBaseC1Plane.Origin);

                Transform calRotTran = c1RotTran * aRotTran;

                // Offset to TCP
                Plane calOffsetPlane = new Plane(TCP, Vector3d.ZAxis);
                // Rotating the level plane at the tool point gives the plane's X axis after the A
                // and C1 turns. The translation that follows only moves the plane's origin onto
                // the sample point.
                calOffsetPlane.Transform(calRotTran);
                Vector3d ptAtVec = new Vector3d(ptAt);
                Vector3d calOffsetPlaneVec = new Vector3d(calOffsetPlane.Origin);
                Transform calOffsetTran = Transform.Translation(ptAtVec - calOffsetPlaneVec);
                calOffsetPlane.Transform(calOffsetTran);

                // orientPlane spans the curve tangent and that rotated X axis, so C2 below is
                // measured between the two within this plane.
                Plane orientPlane = new Plane(calOffsetPlane.Origin, crvTangent, calOffsetPlane.XAxis);


                projectAngleA = Math.Round(RhinoMath.ToDegrees(projectAngleA), level);

                As.Add(projectAngleA);



                projectAngleC1 = Math.Round(RhinoMath.ToDegrees(projectAngleC1), level);


                // C1 is moved down one turn when it is above the configured maximum; with a
                // maximum of 180, a C1 of 270 becomes -90.
                if (projectAngleC1 > Configs.GetPrintC1Limit().Max) projectAngleC1 -= 360;

                C1s.Add(projectAngleC1);

                double projectAngleC2 = Vector3d.VectorAngle(calOffsetPlane.XAxis, crvTangent, orientPlane);

                projectAngleC2 = Math.Round(RhinoMath.ToDegrees(projectAngleC2), level);

                C2s.Add(projectAngleC2);



                GH_Point Ghpt = new GH_Point(ptAt);
                ghPts.Add(Ghpt);

            }
            return Tuple.Create(ghPts, C1s, As, C2s);
        }


        /// <summary>
        /// This method computes the printing point and its c1, a, c2-axis rotation angle without transit option
        /// Only for surface printing
        /// </summary>
        /// <param name="inputSrf">Srf for printing</param>
        /// <param name="curve">targeting curve</param>
        /// <param name="resolution">printing resolution</param>
        /// <returns>list of points, c1, a, c2 rotation</returns>
        public Tuple<List<GH_Point>, List<double>, List<double>, List<double>> GetPointC1AC2NoTransit(Brep inputSrf, Curve curve, int resolution, double hoppingHeight, double tol)
        {
            // Computes the same per-sample angles as the transit version, without any lift. It
            // adds a hop point before the first sample and after the last, each repeating that
            // sample's three angles.
            List<GH_Point> ghPts = new List<GH_Point>();
            List<double> C1s = new List<double>();
            List<double> As = new List<double>();
            List<double> C2s = new List<double>();

            double length = curve.GetLength();

            int divNum = (int)Math.Floor(length / resolution);


            // Adaptivity
            // Parameters at segments
            double[] parameters_seg = FindParameterAtCorner(curve);

            // Parameters from dividing count
            double[] parameters_div = curve.DivideByCount(divNum, true);

            List<double> sortedParameters = SortParameter(parameters_seg, parameters_div, curve, tol);

            for (int i = 0; i < sortedParameters.Count; i++)
            {
                Point3d ptAt = curve.PointAt(sortedParameters[i]);

                Vector3d crvTangent = curve.TangentAt(sortedParameters[i]);

                double calU;
                double calV;
                inputSrf.Faces[0].ClosestPoint(ptAt, out calU, out calV);
                Plane pl;
                inputSrf.Faces[0].FrameAt(calU, calV, out pl);
                Vector3d faceNormal = pl.Normal;
                faceNormal.Unitize();

                ptAt = new Point3d(Math.Round(ptAt.X, 1), Math.Round(ptAt.Y, 1), Math.Round(ptAt.Z, 1));

                Plane printBaseC1Plane = Configs.GetPrintC1();
                Plane printBaseAPlane = Configs.GetPrintA();
                Point3d TCP = Configs.GetPrintNozzleTCP();

                // Projection =================

                Point3d ptAbove = new Point3d(ptAt.X, ptAt.Y, ptAt.Z + 50);

                Vector3d v = ptAbove - ptAt;

                Plane horizontalPlane = new Plane(ptAt, v);


                Transform AngleTransform = Transform.PlanarProjection(horizontalPlane);

                Vector3d faceNormalOnCPlane = new Vector3d(pl.Normal);

                faceNormalOnCPlane.Unitize();

                faceNormalOnCPlane.Transform(AngleTransform);

                Plane tiltPlane = new Plane(ptAt, v, faceNormalOnCPlane);




                double projectAngleA = Vector3d.VectorAngle(tiltPlane.XAxis, pl.Normal, tiltPlane);

                double projectAngleC1 = Vector3d.VectorAngle(-horizontalPlane.YAxis, faceNormalOnCPlane, horizontalPlane);

                if (faceNormalOnCPlane.Length < 0.001)
                {
                    projectAngleC1 = 0;
                    projectAngleA = Vector3d.VectorAngle(v, pl.Normal);
                }



                Transform aRotTran = Transform.Rotation(projectAngleA, printBaseAPlane.ZAxis, printBaseAPlane.Origin);
                Transform c1RotTran = Transform.Rotation(projectAngleC1, printBaseC1Plane.ZAxis, printBaseC1Plane.Origin);

                Transform calRotTran = c1RotTran * aRotTran;

                

                // Offset to TCP
                Plane calOffsetPlane = new Plane(TCP, Vector3d.ZAxis);
                calOffsetPlane.Transform(calRotTran);
                Vector3d ptAtVec = new Vector3d(ptAt);
                Vector3d calOffsetPlaneVec = new Vector3d(calOffsetPlane.Origin);
                Transform calOffsetTran = Transform.Translation(ptAtVec - calOffsetPlaneVec);
                calOffsetPlane.Transform(calOffsetTran);


                Plane orientPlane = new Plane(calOffsetPlane.Origin, crvTangent, calOffsetPlane.XAxis);

                projectAngleA = Math.Round(RhinoMath.ToDegrees(projectAngleA), level);
                projectAngleC1 = Math.Round(RhinoMath.ToDegrees(projectAngleC1), level);

                if (projectAngleC1 > Configs.GetPrintC1Limit().Max) projectAngleC1 -= 360;

                double projectAngleC2 = Vector3d.VectorAngle(calOffsetPlane.XAxis, crvTangent, orientPlane);

                projectAngleC2 = Math.Round(RhinoMath.ToDegrees(projectAngleC2), level);

                GH_Point Ghpt = new GH_Point(ptAt);

                if (i == 0)
                {
                    // The hop is offset along the unit face normal at the first sample, not along
                    // world Z, so on a tilted surface it also moves sideways from the point.
                    Point3d hopStartPt = ptAt + faceNormal * hoppingHeight;
                    ghPts.Add(new GH_Point(hopStartPt));
                    C1s.Add(projectAngleC1);
                    As.Add(projectAngleA);
                    C2s.Add(projectAngleC2);
                }

                ghPts.Add(Ghpt);
                C1s.Add(projectAngleC1);
                As.Add(projectAngleA);
                C2s.Add(projectAngleC2);

                if (i == sortedParameters.Count - 1)
                {
                    // The end hop uses the normal at the last sample, which can point in a
                    // different direction from the start hop's.
                    Point3d hopEndPt = ptAt + faceNormal * hoppingHeight;
                    ghPts.Add(new GH_Point(hopEndPt));
                    C1s.Add(projectAngleC1);
                    As.Add(projectAngleA);
                    C2s.Add(projectAngleC2);
                }
                
            }
            return Tuple.Create(ghPts, C1s, As, C2s);
        }

        /// <summary>
        /// This method is for dividing a curve with corners as start point independently 
        /// </summary>
        /// <param name="curve">targeting curve</param>
        /// <returns>points at the parameters</returns>
        public double[] FindParameterAtCorner(Curve curve)
        {
            // Returns the parameters on curve where its second and later segments start, which are
            // the joints between segments; a polyline square with four segments gives three
            // values.
            List<double> ParameterList = new List<double>();

            Curve[] crvSegments = curve.DuplicateSegments();

            // With no segments the result is empty. One segment also gives an empty array, since
            // the array has Length - 1 slots.
            if (crvSegments.Length != 0)
            {
                double[] parameterArray = new double[crvSegments.Length - 1];

                for (int i = 0; i < crvSegments.Length; i++)
                {
                    // The first segment starts at the curve's own start, which the division with
                    // ends included already supplies, so it is left out.
                    if (i == 0)
                    {

                    }
                    else
                    {
                        double temp_param;
                        // The joint is located by closest point on the original curve, so the
                        // value is in the curve's own parameter space, not the segment's.
                        curve.ClosestPoint(crvSegments[i].PointAtStart, out temp_param);

                        parameterArray[i - 1] = temp_param;
                    }
                }

                ParameterList.AddRange(parameterArray.ToList<double>());
            }
            double[] parameters = ParameterList.ToArray();
            return parameters;
        }


        /// <summary>
        /// Merges joint and division parameters into one ascending list and drops samples that land
        /// within tol of a joint. The distance is measured between points on the curve, not as a
        /// difference of parameters.
        /// </summary>
        public List<double> SortParameter(double[] parameters_seg, double[] parameters_div, Curve crv, double tol)
        {
            List<double> sortedParameterList = new List<double>();

            // Concat keeps duplicates, so a division parameter exactly equal to a joint appears
            // twice.
            double[] totalParameters = parameters_seg.Concat(parameters_div).ToArray();

            Array.Sort(totalParameters);

            //转成原始数, 并检查是否是线段点.
            int[] originalNumbers = totalParameters.Select(n => Array.IndexOf(parameters_seg, n)).ToArray();

            List<Point3d> sortedPtList = new List<Point3d>();

            // originalNumbers[k] is the position of totalParameters[k] in parameters_seg, or -1
            // for a division sample, found by exact equality. The loop stops before the last
            // entry, which is appended after it without any test.
            for (int i = 0; i < totalParameters.Length - 1; i++)
            {
                // A sample right after a joint is skipped when its curve point lies within tol of
                // the joint's point.
                if (i > 0 && originalNumbers[i - 1] != -1)
                {
                    double dis = crv.PointAt(totalParameters[i]).DistanceTo(crv.PointAt(totalParameters[i - 1]));

                    if (dis < tol) continue;

                }

                Point3d pt = crv.PointAt(totalParameters[i]);

                sortedParameterList.Add(totalParameters[i]);
                sortedPtList.Add(pt);

                // When the current entry is a joint within tol of the sample before it, the entry
                // added just before the joint is removed. For example, take tol 0.1, division
                // parameters 0, 1, 2, 3 and 4, a joint at 2.05 whose point is 0.05 from the point
                // at 2, and a point at 3 farther than tol from the joint. The list builds 0, 1, 2,
                // 2.05, drops 2 to give 0, 1, 2.05, then adds 3 and finally 4.
                if (i != 0 && originalNumbers[i] != -1)
                {
                    double dis = crv.PointAt(totalParameters[i]).DistanceTo(crv.PointAt(totalParameters[i - 1]));
                    if (dis < tol) sortedParameterList.RemoveAt(sortedParameterList.Count - 2);
                }
            }

            // 最后一位单独处理
            int totalLength = totalParameters.Length;
            // The largest parameter is always appended. If both inputs are empty, this index is -1
            // and the access throws.
            sortedParameterList.Add(totalParameters[totalLength - 1]);

            return sortedParameterList;
        }
        #endregion

        #region NoWire
        /// <summary>
        /// This method finds the index where no wire layer has been specified
        /// </summary>
        /// <param name="searchedPts">a list of curves where the hopping points are sampled from</param>
        /// <param name="hopPts">hopping points</param>
        /// <returns></returns>
        public List<int> SearchPtIndices(List<GH_Point> searchedPts, List<Point3d> hopPts)
        {
            List<Point3d> searchedPtLoc = new List<Point3d>();

            // The GH_Point wrappers are unwrapped so that IndexOf compares Point3d values.
            foreach (GH_Point pt in searchedPts) searchedPtLoc.Add(pt.Value);

            List<int> res = new List<int>();

            foreach (Point3d hopPt in hopPts)
            {
                // IndexOf uses exact coordinate equality and returns the first match, or -1 when a
                // hop point is absent; 1.0 and 1.0000001 do not match.
                int index = searchedPtLoc.IndexOf(hopPt);
                res.Add(index);
            }
            return res;
        }

        public List<int> SearchPtIndices(List<Point3d> searchedPts, List<Point3d> hopPts)
        {
            List<int> res = new List<int>();

            foreach (Point3d hopPt in hopPts)
            {
                // Same exact-match search on plain points; the result has one entry per hop point,
                // in hop order.
                int index = searchedPts.IndexOf(hopPt);
                res.Add(index);
            }
            return res;
        }

        /// <summary>
        /// Returns entries of inserted_Hopindices for hop points whose height minus hoppingHt
        /// equals the height of a listed layer. inserted_Hopindices must run parallel to
        /// hoppingPts.
        /// </summary>
        public List<int> SearchNoWireIndices(List<int> noWireLayers, double layerHeight, List<Point3d> hoppingPts, List<int> inserted_Hopindices, double hoppingHt, double baseHt)
        {
            List<string> noWireHeights = new List<string>();

            for (int i = 0; i < noWireLayers.Count; i++)
            {
                // A listed layer's height is baseHt plus its number times layerHeight: layer 3
                // with layerHeight 2 and base 10 gives 16.
                double temp = noWireLayers[i] * layerHeight + baseHt;
                noWireHeights.Add(temp.ToString());
            }

            List<int> res = new List<int>();
            for (int i = 0; i < hoppingPts.Count; i++)
            {
                double temp = hoppingPts[i].Z - hoppingHt;
                // Heights are compared through their default string form, with no tolerance. A hop
                // at Z 21 with hoppingHt 5 matches "16" only if 21 - 5 formats to the same text.
                if (noWireHeights.Contains(temp.ToString()))
                {
                    res.Add(inserted_Hopindices[i]);
                }
            }
            return res;
        }

        /// <summary>
        /// Walks the tree's points in branch order with a running flat index. For each point in a
        /// branch whose index is listed in noWireLayers, it adds one entry per hop point within
        /// 0.01 of that point.
        /// </summary>
        public List<int> SearchNoWireIndices(DataTree<Point3d> ptsDT, List<int> noWireLayers, List<Point3d> hoppingPts)
        {
            List<int> res = new List<int>();

            int index = 0;

            for (int i = 0; i < ptsDT.BranchCount; i++)
            {
                for (int j = 0; j < ptsDT.Branch(i).Count; j++)
                {
                    // noWireLayers is matched against the branch index, not the branch path.
                    if (noWireLayers.Contains(i))
                    {
                        foreach (Point3d hopPt in hoppingPts)
                        {
                            double dis = hopPt.DistanceTo(ptsDT.Branch(i)[j]);
                            // This overload records index - 1, the position before the matching
                            // point, so a match at the tree's very first point gives -1. The
                            // GH_Point overload records the match position itself.
                            if (dis < 0.01) res.Add(index -1);
                        }
                    }

                    // The counter advances for every point in every branch, so the indices refer
                    // to the flattened tree.
                    index++;
                }
            }
            return res;
        }

        public List<int> SearchNoWireIndices(DataTree<GH_Point> ptsDT, List<int> noWireLayers, List<Point3d> hoppingPts)
        {
            List<int> res = new List<int>();

            int index = 0;

            for (int i = 0; i < ptsDT.BranchCount; i++)
            {
                for (int j = 0; j < ptsDT.Branch(i).Count; j++)
                {
                    if (noWireLayers.Contains(i))
                    {
                        foreach (Point3d hopPt in hoppingPts)
                        {
                            double dis = hopPt.DistanceTo(ptsDT.Branch(i)[j].Value);
                            // Records the matching point's own flat index; two hop points near the
                            // same point add it twice.
                            if (dis < 0.01) res.Add(index);
                        }
                    }
                    index++;
                }
            }
            return res;
        }


        /// <summary>
        /// Works like the layerHeight overload, but builds layer heights from per-layer distances
        /// and keeps only even positions of hoppingPts.
        /// </summary>
        public List<int> SearchNoWireIndices(List<int> noWireLayers, List<double> layerDists, List<Point3d> hoppingPts, List<int> inserted_indices, double hoppingHt, double baseHt)
        {
            List<double> layerHeights = new List<double>();
            double height = baseHt;

            for (int i = 0; i < layerDists.Count; i++)
            {
                // Layer 0 sits at baseHt and layerDists[0] is ignored. Later heights add up: base
                // 5 with dists x, 2, 3 gives 5, 7, 10.
                if (i == 0)
                {
                    layerHeights.Add(baseHt);
                }
                else {
                    height += layerDists[i];
                    layerHeights.Add(height);
                }
            }

            List<string> noWireHeights = new List<string>();

            for (int i = 0; i < noWireLayers.Count; i++)
            {
                // Each listed layer number indexes layerHeights directly, so it must be below
                // layerDists.Count.
                noWireHeights.Add(layerHeights[noWireLayers[i]].ToString());
            }

            List<int> res = new List<int>();
            for (int i = 0; i < hoppingPts.Count; i++)
            {
                // The hop's Z is rounded to five decimals before hoppingHt is subtracted, and the
                // result is then compared as text with the listed heights.
                double temp = Math.Round(hoppingPts[i].Z, 5) - hoppingHt;
                if (noWireHeights.Contains(temp.ToString()))
                {
                    // Only positions 0, 2, 4 and so on are kept. When hop points come as start and
                    // end pairs, this records the start of each pair.
                    if (i % 2 == 0)
                    {
                        res.Add(inserted_indices[i]);
                    }
                    
                }
            }
            return res;
        }


        /// <summary>
        /// Converts 1-based layer numbers to 0-based ones by subtracting one, so 2 and 5 become 1
        /// and 4. A single 0 means no layers and gives an empty list. A 0 among other numbers is
        /// not treated this way: 0 and 3 give -1 and 2.
        /// </summary>
        public List<int> CheckWireOffLayerInput(List<int> noWireLayers)
        {
            List<int> new_layers = new List<int>();

            if (noWireLayers.Count == 1 && noWireLayers[0] == 0)
            {
                new_layers = new List<int>();
            }
            else {
                new_layers = new List<int>();
                foreach (int noLayer in noWireLayers)
                {
                    new_layers.Add(noLayer - 1);
                }
            } 
            return new_layers;
        }
        #endregion

        #region Others
        /// <summary>
        /// Returns a degree-3 curve interpolated through the corners of a 10 by 10 square in the XY
        /// plane, starting and ending at the origin.
        /// </summary>
        public Curve GuideCurve()
        {
            List<Point3d> pts = new List<Point3d>();

            pts.Add(new Point3d(0, 0, 0));
            pts.Add(new Point3d(10, 0, 0));
            pts.Add(new Point3d(10, 10, 0));
            pts.Add(new Point3d(0, 10, 0));
            pts.Add(new Point3d(0, 0, 0));

            Curve crv = Curve.CreateInterpolatedCurve(pts, 3);
            return crv;
        }

        /// <summary>
        /// Tests the brep against a vertical sheet: the line from the origin along -Y for 100000
        /// units, extruded 10000 up in Z. That is the X = 0 plane for Y at or below 0 and Z from 0
        /// to 10000.
        /// </summary>
        public bool CheckAxisIntersection(Brep brep)
        {
            Line line = new Line(new Point3d(0, 0, 0), new Point3d(0, -100000, 0));
            Surface srf = Surface.CreateExtrusion(line.ToNurbsCurve(), new Vector3d(0,0,10000));
            Curve[] crvs;
            Point3d[] pts;
            Intersection.BrepSurface(brep, srf, 0.01, out crvs, out pts);
            // Only intersection curves count; a brep touching the sheet at isolated points returns
            // false, since pts is not read.
            if (crvs.Length != 0) return true;
            else return false;
        }

        public bool CheckAxisIntersection(Curve curve)
        {
            Line line = new Line(new Point3d(0, 0, 0), new Point3d(0, -100000, 0));
            Surface srf = Surface.CreateExtrusion(line.ToNurbsCurve(), new Vector3d(0, 0, 10000));
            // Any curve-surface event counts, whether a crossing point or an overlap, with 0.01
            // used for both tolerances.
            CurveIntersections crvs = Intersection.CurveSurface(curve, srf, 0.01, 0.01);
            if (crvs.Count > 0) return true;
            else return false;
        }

        /// <summary>
        /// this method limits the digits before doing there things
        /// </summary>
        /// <param name="level">decimal level</param>
        /// <returns></returns>
        public static List<Point3d> ControlDigits(List<Point3d> points, int level)
        {
            // Rounds each coordinate to the given places and returns new points, leaving the input
            // list unchanged. The parameter, not the field level, sets the places.
            List<Point3d> newPts = new List<Point3d>();

            for (int i = 0; i < points.Count; i++)
            {
                Point3d pt = new Point3d(Math.Round(points[i].X, level), Math.Round(points[i].Y, level), Math.Round(points[i].Z, level));
                newPts.Add(pt);
            }

            return newPts;
        }

        /// <summary>
        /// this method limits the digits before doing there things
        /// </summary>
        /// <param name="level">decimal level</param>
        /// <returns></returns>
        public List<double> ControlRotDigits(List<double> rots, int level)
        {
            // The level parameter hides the class field, so the field's 2 is used only if the
            // caller passes it.
            List<double> newPts = new List<double>();

            for (int i = 0; i < rots.Count; i++)
                newPts.Add(Math.Round(rots[i], level));

            return newPts;
        }

        /// <summary>
        /// This method finds the surface normal of a a targeting point on surface
        /// </summary>
        /// <param name="srf"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static Vector3d GetSrfNormal(Brep srf, Point3d pt)
        {
            double calU;
            double calV;
            // Uses only the first face and the closest point on it, so pt need not lie on the
            // surface.
            srf.Faces[0].ClosestPoint(pt, out calU, out calV);
            Plane pl;
            srf.Faces[0].FrameAt(calU, calV, out pl);
            Vector3d faceNormal = pl.Normal;
            // The frame normal is returned without the Unitize call that the sampling methods
            // apply.
            return faceNormal;
        }



        /// <summary>
        /// This method checks the rotation speed for each axis
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="pts"></param>
        /// <param name="C1s"></param>
        /// <param name="As"></param>
        /// <param name="C2s"></param>
        /// <returns></returns>
        public List<String> CheckRotSpeedLimit(int speed, List<Point3d> pts, List<double> C1s, List<double> As, List<double> C2s)
        {
            // The feed in mm/min becomes mm/s; a speed of 90 becomes 1.5.
            double speedPerSecond = speed / 60.0;
            // Treats C1s, As and C2s as per-segment rotations, such as the differences from
            // ComputeIncrementalValueRots. It divides each by the time needed to travel from the
            // previous point.
            List<String> res = new List<String>();
            // The indices checked run from 1 to pts.Count - 2: index 0 is skipped below, and the
            // last index lies outside the loop.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (i == 0)
                {
                    continue;
                }
                else
                {
                    double dist = pts[i].DistanceTo(pts[i - 1]);
                    // segmentTime is the time to travel the segment in seconds, for example 30 / 2 =
                    // 15. A zero distance makes it 0, and the rate is then infinite or NaN.
                    double segmentTime = dist / speedPerSecond;
                    // The rate is in angle units per second: 30 over a 45 mm segment at 1.5 mm/s
                    // takes 30 s, which gives 1. Each axis above Configs.GetRotSpeedLimit adds its
                    // own message naming the index.
                    double rotSpeedC1 = Math.Abs(C1s[i] / segmentTime);
                    if (rotSpeedC1 > Configs.GetRotSpeedLimit()) res.Add(String.Format("C1-axis over rotation limit at index: ({0})", i));
                    double rotSpeedA = Math.Abs(As[i] / segmentTime);
                    if (rotSpeedA > Configs.GetRotSpeedLimit()) res.Add(String.Format("A-axis over rotation limit at index: ({0})", i));
                    double rotSpeedC2 = Math.Abs(C2s[i] / segmentTime);
                    if (rotSpeedC2 > Configs.GetRotSpeedLimit()) res.Add(String.Format("C2-axis over rotation limit at index: ({0})", i));
                }
            }

            return res;
        }

        /// <summary>
        /// Runs the same checks as CheckRotSpeedLimit, but for absolute angles, so each rate uses
        /// the difference from the previous angle.
        /// </summary>
        public List<String> CheckRotSpeedLimitAbs(int speed, List<Point3d> pts, List<double> C1s, List<double> As, List<double> C2s)
        {
            // 60.0 keeps the division in floating point; integer division would turn a speed of 90
            // into 1.
            double speedPerSecond = speed / 60.0;
            List<String> res = new List<String>();
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (i == 0)
                {
                    continue;
                }
                else
                {
                    double dist = pts[i].DistanceTo(pts[i - 1]);
                    double segmentTime = dist / speedPerSecond;

                    // C1 going from 100 to 130 over a 15 s segment gives a rate of 2 per second.
                    double rawC1 = C1s[i] - C1s[i - 1];
                    double rawA = As[i] - As[i - 1];
                    double rawC2 = C2s[i] - C2s[i - 1];

                    double rotSpeedC1 = Math.Abs(rawC1 / segmentTime);
                    if (rotSpeedC1 > Configs.GetRotSpeedLimit()) res.Add(String.Format("C1-axis over rotation limit at index: ({0})", i));
                    double rotSpeedA = Math.Abs(rawA / segmentTime);
                    if (rotSpeedA > Configs.GetRotSpeedLimit()) res.Add(String.Format("A-axis over rotation limit at index: ({0})", i));
                    double rotSpeedC2 = Math.Abs(rawC2 / segmentTime);
                    if (rotSpeedC2 > Configs.GetRotSpeedLimit()) res.Add(String.Format("C2-axis over rotation limit at index: ({0})", i));
                }
            }

            return res;
        }
        #endregion
    }
}
