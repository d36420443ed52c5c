/*
 * Grasshopper component that slices several Breps into horizontal layers and turns each contour
 * into print points with C2 angles, for printing with the nozzle held vertical. Each Brep is
 * contoured upward from the base point, grouped into height layers and ordered by seam distance
 * within each layer. The contours are then merged by layer number into one tree, so that objects
 * are printed together layer by layer. SimpleMath.GetPointC2NoTransit then samples every curve,
 * and its first and last points feed the hop and wire-feeder index searches. C1 and A are emitted
 * as all zeros. The three fields hold points from the latest solve for viewport preview:
 * BeforeSolveInstance clears them, SolveInstance fills them, and DrawViewportWires reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

using VelleNor;
using SoldaTo.Classes;

using System.Drawing;

namespace SoldaTo.Components
{
    public class GhcVerticalMultiPrinting : GH_Component
    {
        #region full properties
        /// <summary>
        /// Every generated target point plus the final end point, drawn in blue.
        /// </summary>
        List<GH_Point> normal_pt = new List<GH_Point>();
        /// <summary>
        /// The last point of each contour, where the hop away from that path starts.
        /// </summary>
        List<Point3d> hopStart_pt = new List<Point3d>();
        /// <summary>
        /// The first point of each contour, where the hop onto that path ends.
        /// </summary>
        List<Point3d> hopEnd_pt = new List<Point3d>();
        #endregion full properties
        public GhcVerticalMultiPrinting()
          : base("Vertical Multi-Printing", "VMPrinting",
            "Conduct vertical printing strategy for printing multiple objects together",
            "JALNORIO", "2-Print Strategy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Geometry inputs are read into a Brep list, so each item must convert to a Brep.
            pManager.AddGeometryParameter("Geometries", "Geometries", "Input multiple geometries to be printed.", GH_ParamAccess.list);
            pManager.AddPointParameter("Base Point", "BasePoint", "The base point for slicing an input geometry", GH_ParamAccess.item, Point3d.Origin);
            pManager.AddPointParameter("Seam Location", "SeamLocation", "Input a point as a desired seam location", GH_ParamAccess.item);

            pManager.AddNumberParameter("Layer Height", "LayerHeight", "The height of each layer", GH_ParamAccess.item);
            pManager.AddNumberParameter("Hopping Height", "HoppingHeight", "The trasit height between separath paths in the same layer", GH_ParamAccess.item);
            // Resolution is an integer in millimetres and must be at least 5, as enforced below.
            pManager.AddIntegerParameter("Resolution", "Resolution", "The distance between each target point. unit:mm", GH_ParamAccess.item);

            pManager.AddNumberParameter("Tolerance To Corner", "ToleranceToCorner", "Remove the target point within the range of tolerance to the corners", GH_ParamAccess.item);
            pManager.AddNumberParameter("Transition Length", "Transition Length", "The length of transition to gently move to next layer.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Remove First Layer", "Remove First Layer", "Remove first layer to compensate the height difference.", GH_ParamAccess.item);

            pManager.AddPointParameter("End Position", "EndPosition", "End position", GH_ParamAccess.item);
            pManager.AddIntegerParameter("WiresOn At Layers", "WiresOnAtLayers", "Specify the layers that you DO want the wire-feeder being activated. Input 0 means the wire-feeder is OFF every layer.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("TargetPts", "TargetPts", "The division points on each print path", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "C1 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "A values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "C2 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("HopStart Indices", "HopStartIndices", "Indices to insert hop start commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("HopEnd Indices", "HopEndIndices", "Indices to insert hop end commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("WiresON Indices", "WiresONIndices", "Indices to activate wire-feeder commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("WiresOFF Indices", "WiresOFFIndices", "Indices to disactivate wire-feeder commands", GH_ParamAccess.list);
            pManager.AddGenericParameter("NewLayer Indices", "NewLayerIndices", "Indices to insert new layer text", GH_ParamAccess.list);
           pManager.AddCurveParameter("LayerPath", "LayerPath", "LayerPath", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Solving stops with an exception when LicenseInfo reports no licence.
            if (!LicenseInfo.HasLicense)
            {
                throw new Exception("License not found.");
            }
            #region Input parameters
            List<Brep> input_brep = new List<Brep>();
 
            Point3d basePt, seamLocation; basePt = new Point3d(); seamLocation = new Point3d();
            double layerHeight = Double.NaN, hopHeight = Double.NaN;
            int res = 10;
            double toleranceCorner = 10.0, transLength = Double.NaN;
            bool removeFirstLayer = false;
            Point3d endPoint = new Point3d();
            List<int> wireOnAtLayers = new List<int>();

            DA.GetDataList(0, input_brep);
            DA.GetData(1, ref basePt);
            DA.GetData(2, ref seamLocation);

            DA.GetData(3, ref layerHeight);
            DA.GetData(4, ref hopHeight);
            DA.GetData(5, ref res);

            DA.GetData(6, ref toleranceCorner);
            DA.GetData(7, ref transLength);
            DA.GetData(8, ref removeFirstLayer);

            DA.GetData(9, ref endPoint);
            DA.GetDataList(10, wireOnAtLayers);
            #endregion Input parameters

            #region Check input
            // Values below the minimums abort the solve with an exception, not a runtime warning.
            if (res < 5) throw new Exception("Minimum resolution value is 5 mm");

            if (layerHeight < 1.0) throw new Exception("Minimum layerHeight value is 1 mm");
            #endregion Check input

            #region Full Property
            DataTree<GH_Point> targetPt_RHTree = new DataTree<GH_Point>();
            List<double> c2_deg = new List<double>();
            #endregion Full Property

            // SimpleMath provides the sorting, grouping, sampling and index search steps.
            SimpleMath sm = new SimpleMath();

            // Change the starting point as (x,y, 25000) for intersecting curve
            Point3d changeBasePt = new Point3d(basePt.X, basePt.Y, 25000);

            #region  Slicing each geometry into contour curves from basePt
            List<Curve> toolPath = new List<Curve>();
            DataTree<Curve> layer_toolPath = new DataTree<Curve>();

            for (int i = 0; i < input_brep.Count; i++)
            {
                // Contours run from the base point toward a point at the same X and Y but Z 25000,
                // which gives horizontal sections spaced layerHeight apart, upward.
                Curve[] curves = Brep.CreateContourCurves(input_brep[i], basePt, changeBasePt, layerHeight);
                // The later first-layer filter treats curves[0] as the lowest curve, so sorting
                // must come first.
                curves = sm.SortCurvesByHeight(curves);

                if (removeFirstLayer)
                {
                    // Drops every curve at the height of the lowest one.
                    curves = (from w in curves where w.PointAtStart.Z > curves[0].PointAtStart.Z + 0.01 select w).ToArray();
                }


                // Sorted curves by height
                // Contours of all Breps share branch index j, so the same layer of different
                // objects merges into one branch of layer_toolPath.
                var sortedCurve = sm.GroupCurvesByHeight(curves, basePt, layerHeight);

                #region sorted by distance from the seem location
                // Branch j of sortedCurve is one height layer of this Brep.
                for (int j = 0; j < sortedCurve.BranchCount; j++)
                {
                    if (sortedCurve.Branch(j).Count > 1)
                    {
                        List<double> layer_contour_Dist = new List<double>();

                        // Check the distance between start points of each path and seam location
                        for (int k = 0; k < sortedCurve.Branch(j).Count; k++)
                        {
                            // Only the distance from each contour's start point to the seam point
                            // is used as the sort key.
                            layer_contour_Dist.Add(sortedCurve.Branch(j)[k].PointAtStart.DistanceTo(seamLocation));
                        }

                        // Sort the list
                        List<KeyValuePair<double, int>> distIndexInLayer =
                                    (
                                        from x in layer_contour_Dist.Select((x, l) => new KeyValuePair<double, int>(x, l))
                                        orderby x.Key ascending
                                        select x
                                    ).ToList();

                        // Enlist the list
                        List<int> sortedIndex = (from x in distIndexInLayer select x.Value).ToList();

                        // Update the sorted curves
                        List<Curve> updatedPaths = new List<Curve>();
                        // sortedIndex lists original positions in order of increasing distance.
                        // For example, distances [40, 10, 25] give [1, 2, 0]. LINQ orderby is
                        // stable, so tied distances keep their original order.
                        for (int l = 0; l < sortedCurve.Branch(j).Count; l++)
                        {
                            updatedPaths.Add(sortedCurve.Branch(j)[sortedIndex[l]]);
                        }

                        // The branch is cleared and refilled in place, because updatedPaths was
                        // built from its old contents.
                        sortedCurve.Branch(j).Clear();
                        sortedCurve.Branch(j).AddRange(updatedPaths);
                    }

                    for (int l = 0; l < sortedCurve.Branch(j).Count; l++)
                    {
                        // Within a merged layer, curves keep Brep input order first, then seam
                        // order inside each Brep.
                        layer_toolPath.Add(sortedCurve.Branch(j)[l], new GH_Path(j));
                    }
                } 
                #endregion sorted by distance from the seem location

            }

            #endregion  Slicing each geometry into contour curves from basePt

            #region Check indices to insert hopStart and hopEnd commands
            List<int> wireOffLayers = new List<int>();
            // Same 1-based wire-off layer computation as for points, applied here to the merged
            // layer count. A 0 in wireOnAtLayers matches no layer, so every layer ends up
            // wire-off.
            for (int l = 1; l < layer_toolPath.Branches.Count + 1; l++)
            {
                if (wireOnAtLayers.Contains(l) == true) continue;
                wireOffLayers.Add(l);
            }
            List<int> indexWireOffLayer = sm.CheckWireOffLayerInput(wireOffLayers);
            #endregion Check indices to insert hopStart and hopEnd commands

            List<int> indexListLayers = new List<int>();
            int numPts = 0;

            #region Set the point coordinate
            List<Point3d> wireOnPts = new List<Point3d>();
            List<Point3d> wireOffPts = new List<Point3d>();

            for (int l = 0; l < layer_toolPath.BranchCount; l++)
            {
                #region Wire on layers
                // Wire-on and wire-off layers sample curves the same way; only wire-on layers also
                // record wire-on and wire-off points.
                if (!indexWireOffLayer.Contains(l))
                {
                    for (int m = 0; m < layer_toolPath.Branch(l).Count; m++)
                    {
                        // Each call samples one curve. The returned tuple holds the points and
                        // their C2 values, which are kept in parallel in targetPt_RHTree and
                        // c2_deg.
                        Tuple<List<GH_Point>, List<double>> pts_c2 = sm.GetPointC2NoTransit(layer_toolPath.Branch(l)[m], seamLocation, res, layerHeight, hopHeight, layer_toolPath.BranchCount, l, toleranceCorner);
                        targetPt_RHTree.AddRange(pts_c2.Item1, new GH_Path(l));
                        c2_deg.AddRange(pts_c2.Item2);

                        normal_pt.AddRange(pts_c2.Item1);
                        // Indexing the first and last items requires each curve to yield at least
                        // one point.
                        hopEnd_pt.Add(pts_c2.Item1[0].Value);
                        int count_c2 = pts_c2.Item1.Count;
                        hopStart_pt.Add(pts_c2.Item1[count_c2 - 1].Value);

                        // On wire-on layers the feeder is switched on at each contour's first
                        // point and off at its last, so it is off during hops between contours.
                        wireOnPts.Add(pts_c2.Item1[0].Value);
                        wireOffPts.Add(pts_c2.Item1[count_c2 - 1].Value);

                    }
                }
                else
                {
                    for (int m = 0; m < layer_toolPath.Branch(l).Count; m++)
                    {
                        Tuple<List<GH_Point>, List<double>> pts_c2 = sm.GetPointC2NoTransit(layer_toolPath.Branch(l)[m], seamLocation, res, layerHeight, hopHeight, layer_toolPath.BranchCount, l, toleranceCorner);
                        targetPt_RHTree.AddRange(pts_c2.Item1, new GH_Path(l));
                        c2_deg.AddRange(pts_c2.Item2);

                        normal_pt.AddRange(pts_c2.Item1);
                        hopEnd_pt.Add(pts_c2.Item1[0].Value);
                        int count_c2 = pts_c2.Item1.Count;
                        hopStart_pt.Add(pts_c2.Item1[count_c2 - 1].Value);

                    }
                }
                #endregion Wire on layers

                // Records the cumulative flat index of the layer's last point. The end point added
                // after this loop is not part of any layer entry.
                numPts += targetPt_RHTree.Branch(l).Count;
                indexListLayers.Add(numPts - 1);

            }

            // The end point gets its own branch, one past the last layer, so it comes last when
            // the tree is flattened.
            targetPt_RHTree.Add(new GH_Point(endPoint), new GH_Path(layer_toolPath.BranchCount));
            
            normal_pt.Add(new GH_Point(endPoint));

            int targetCount = c2_deg.Count;
            // The end point repeats the last C2 value so c2_deg stays the same length as the point
            // list; an empty c2_deg would make this index -1.
            c2_deg.Add(c2_deg[targetCount - 1]);

            #endregion Set the point coordinate

            #region Check whether it is out of range
            // The flattened list is used both for the range check and as the reference list for
            // every index search below.
            List<GH_Point> targetPtCheck = DataStructure.TreeToListPt(targetPt_RHTree);
            Configs.CheckPrintRange(targetPtCheck);
            #endregion Check whether it is out of range

            // Find index to insert hopStart and hopEnd commands
            List<int> idxHopStart = sm.SearchPtIndices(targetPtCheck, hopStart_pt);
            List<int> idxHopEnd = sm.SearchPtIndices(targetPtCheck, hopEnd_pt);

            // Wire indices are searched in the same flat list as the hop indices, so all index
            // outputs share one numbering.
            List<int> idxWireOn = sm.SearchPtIndices(targetPtCheck, wireOnPts);
            List<int> idxWireOff = sm.SearchPtIndices(targetPtCheck, wireOffPts);

            // Default value
            List<double> c1_values = new List<double>();
            List<double> a_values = new List<double>();
            // One zero per flattened point, end point included, so C1 and A line up with C2 and
            // the target points.
            for (int i = 0; i < targetPtCheck.Count; i++)
            {
                c1_values.Add(0.0);
                a_values.Add(0.0);
            }

            DA.SetDataList(0, targetPtCheck);
            DA.SetDataList(1, c1_values);
            DA.SetDataList(2, a_values);
            DA.SetDataList(3, c2_deg);
            DA.SetDataList(4, idxHopStart);
            DA.SetDataList(5, idxHopEnd);
            DA.SetDataList(6, idxWireOn);
            DA.SetDataList(7, idxWireOff);
            // Select passes each element and then its position, so layer is the 0-based layer
            // number and index is that layer's last flat point index.
            DA.SetDataList(8, indexListLayers.Select((index, layer) => new LayerInfo(layer, index, true)));
            // The merged, seam-ordered contour tree is output as-is, one branch per layer.
            DA.SetDataTree(9, layer_toolPath);
        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.up_arrow2;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("F83535C2-5880-42CA-AE10-B1B3C5694377"); }
        }

        #region drawing
        /// <summary>
        /// Only the preview fields are drawn, so the display shows the latest solve's points until
        /// BeforeSolveInstance clears them.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (normal_pt != null)
            {
                for (int i = 0; i < normal_pt.Count; i++)
                    args.Display.DrawPoint(normal_pt[i].Value, System.Drawing.Color.Blue);
            }
            if (hopStart_pt != null)
            {
                for (int i = 0; i < hopStart_pt.Count; i++)
                    args.Display.DrawPoint(hopStart_pt[i], System.Drawing.Color.DarkOrange);
            }
            if (hopEnd_pt != null)
            {
                for (int i = 0; i < hopEnd_pt.Count; i++)
                    args.Display.DrawPoint(hopEnd_pt[i], System.Drawing.Color.DarkOrange);
            }
        }

        /// <summary>
        /// Runs before each solution so the fields do not build up points across repeated solves.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            normal_pt.Clear();
            hopStart_pt.Clear();
            hopEnd_pt.Clear();
        }
        #endregion
    }
}
