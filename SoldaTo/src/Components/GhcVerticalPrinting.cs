using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SoldaTo.Classes;
using Rhino.Geometry;
using System.Linq;
using VelleNor;

namespace SoldaTo.Components
{
    public class GhcVerticalPrinting : GH_Component
    {

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcVerticalPrinting()
          : base("Vertical Printing", "VPrint",
              "Conduct vertical printing strategy for printing one object",
              "JALNORIO", "2-Print Strategy")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            pManager.AddGeometryParameter("Geometry", "Geometry", "Input a geometry to be printed.", GH_ParamAccess.item);
            pManager.AddPointParameter("Base Point", "BasePoint", "The base point for slicing an input geometry", GH_ParamAccess.item, Point3d.Origin);
            pManager.AddPointParameter("Seam Location", "SeamLocation", "Input a point as a desired seam location", GH_ParamAccess.item);
            pManager.AddNumberParameter("Layer Height", "LayerHeight", "The height of each layer", GH_ParamAccess.item);
            pManager.AddNumberParameter("Hopping Height", "HoppingHeight", "The trasit height between separath paths in the same layer", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Resolution", "Resolution", "The distance between each target point. unit:mm", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance To Corner", "ToleranceToCorner", "Remove the target point within the range of tolerance to the corners", GH_ParamAccess.item);
            pManager.AddNumberParameter("Transition Length", "Transition Length", "The length of transition to gently move to next layer.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Remove First Layer", "Remove First Layer", "Remove first layer to compensate the height difference.", GH_ParamAccess.item);
            pManager.AddPointParameter("End Position", "EndPosition", "End position", GH_ParamAccess.item);
            pManager.AddIntegerParameter("WiresOn At Layers", "WiresOnAtLayers", "Specify the layers to have wire-feeder. Layer starts from 1", GH_ParamAccess.list);

            pManager[10].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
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

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Rejects the whole solve when no license is present, so no outputs are set and
            // Grasshopper shows the exception message on the component.
            if (!LicenseInfo.HasLicense)
                throw new Exception("License not found.");
            //Initialize Input Variables
            Brep input = new Brep();
            Point3d basePt = new Point3d();
            Point3d seamPt = new Point3d();
            double layerHeight = double.NaN;
            double hopHeight = double.NaN;
            int resolution = 10;
            double tolerance_m = 10;
            double transitionLength = double.NaN;
            bool removefirstLayer = false;
            Point3d endPt = new Point3d();
            List<int> WiresONInput = new List<int>();

            //Access Input Variables 
            DA.GetData<Brep>(0, ref input);//Geometry
            DA.GetData<Point3d>(1, ref basePt);//BasePoint
            DA.GetData<Point3d>(2, ref seamPt);//SeamPoint
            DA.GetData<double>(3, ref layerHeight);//Layer height
            DA.GetData<double>(4, ref hopHeight);//Hopping height
            DA.GetData<int>(5, ref resolution);//Resolution
            DA.GetData<double>(6, ref tolerance_m);//Tolerance
            DA.GetData<double>(7, ref transitionLength);//Transition length
            DA.GetData<bool>(8, ref removefirstLayer);//Whether to remove first layer
            DA.GetData<Point3d>(9, ref endPt);//End position input
            DA.GetDataList<int>(10, WiresONInput);//Wire On Layer:Optional Input

            //Add Class Instances
            SimpleMath simpleMath = new SimpleMath();

            if (resolution < 5) throw new Exception("Minimum resolution value is 5 mm");
            if (layerHeight < 1) throw new Exception("Minimum layerHeight value is 1 mm");

            //Intialize Output and Storage Variables
            DataTree<GH_Point> targetPts = new DataTree<GH_Point>(); //Target Pts
            List<double> valuesC2 = new List<double>(); //C2 values

            //Create slicing plane
            Point3d contourEndPt = new Point3d(basePt.X, basePt.Y, 25000);
            // Contours run from the base point up to a fixed Z of 25000, so geometry above that
            // height is never sliced. Planes sit every layerHeight along that line.
            Curve[] curves = Brep.CreateContourCurves(input, basePt, contourEndPt, layerHeight);
            // Later steps assume curves go from lowest to highest Z. Grouping, transit vectors and
            // the layer numbering all depend on this order.
            curves = simpleMath.SortCurvesByHeight(curves);

            //Remove first layer if necessary: every curve at the lowest height
            if (removefirstLayer)
                curves = curves.Where(w => w.PointAtStart.Z > curves[0].PointAtStart.Z + 0.01).ToArray();

            //Group separated curves with the same Z YCoordinate for Hopping
            for (int l = 0; l < curves.Length; l++)
                curves[l] = simpleMath.ChangeCurveSeam(curves[l], seamPt); //Set Curve seam at desired location


            // Each branch of this tree is one height level. Its branch index is the layer index i
            // used below, and it also becomes the GH_Path of the target points.
            var curvesByHeightTransit = simpleMath.GroupCurvesByHeight(curves, basePt, layerHeight, seamPt);//Group Curves

            //Find Resultant Direction
            List<Vector3d> transitVector = new List<Vector3d>();
            // Each vector runs from the start point of the first curve in one layer to the same
            // point in the next layer. For N branches there are N-1 vectors plus a trailing zero
            // vector, so transitVector[i] is valid for every i.
            for (int v = 0; v < curvesByHeightTransit.BranchCount - 1; v++)
            {
                Vector3d dir = curvesByHeightTransit.Branch(v + 1)[0].PointAtStart - curvesByHeightTransit.Branch(v)[0].PointAtStart;
                transitVector.Add(dir);

                if (v == curvesByHeightTransit.BranchCount - 2)// Add last direction as zero
                    transitVector.Add(new Vector3d(0, 0, 0));
            }
            if (curvesByHeightTransit.BranchCount == 1) transitVector.Add(new Vector3d(0, 0, 0));

            //Check Inputs for WiresON
            List<int> WiresOffLayers = new List<int>();

            // Layer numbers given by the user start at 1, so w runs from 1 to BranchCount. The
            // list built here holds the layers the user did not name, and it is passed on to
            // CheckWireOffLayerInput.
            for (int w = 1; w < curvesByHeightTransit.Branches.Count + 1; w++)
            {
                if (WiresONInput.Contains(w))
                    continue;
                else
                    WiresOffLayers.Add(w);
            }
            // The result is compared against the zero-based branch index i below. Whether it is
            // shifted to zero-based is decided inside CheckWireOffLayerInput.
            List<int> WiresOffAtLayer = simpleMath.CheckWireOffLayerInput(WiresOffLayers);

            //Initialize variables: storage for data management/gcodes information
            // This is a running total of target points across all branches. It turns per-layer
            // counts into flat list indices, so it must be updated in branch order.
            int counter = 0;

            //Initialize yielding values
            Curve guideCurve = simpleMath.GuideCurve();//refrenece curve to find orientation
            List<LayerInfo> layerinfoList = new List<LayerInfo>();

            List<Point3d> wiresOnPts = new List<Point3d>();
            List<Point3d> wiresOffPts = new List<Point3d>();
            for (int i = 0; i < curvesByHeightTransit.BranchCount; i++)
            {
                bool wireOn = false;
                if (!WiresOffAtLayer.Contains(i))
                {
                    wireOn = true;

                    // Only a layer made of exactly one closed curve gets the transit path toward
                    // the next layer. Any other layer is handled as separate open paths with hops
                    // between them.
                    if (curvesByHeightTransit.Branch(i).Count == 1 && curvesByHeightTransit.Branch(i)[0].IsClosed) //When it is one closed curve
                    {
                        bool coincideDir = Curve.DoDirectionsMatch(guideCurve, curvesByHeightTransit.Branch(i)[0]);
                        // Reverse() changes the curve stored in the tree in place, so the
                        // LayerPath output also shows the flipped direction.
                        if (!coincideDir) curvesByHeightTransit.Branch(i)[0].Reverse();//Flip the path if it is upwards

                        Tuple<List<GH_Point>, List<double>> result = simpleMath.GetPointC2Transit(curvesByHeightTransit.Branch(i)[0], transitionLength, resolution, transitVector[i], curvesByHeightTransit.BranchCount, i, tolerance_m);

                        //Add start and end position 
                        if (i == 0) wiresOnPts.Add(result.Item1[0].Value);
                        // A wire-on segment starts on the first layer, or when the layer below had
                        // the wire off or was open paths, which end on a hop with print and wire off.
                        bool hopsFromBelow = i > 0 && (curvesByHeightTransit.Branch(i - 1).Count > 1 || !curvesByHeightTransit.Branch(i - 1)[0].IsClosed);
                        if (i > 0 && (WiresOffAtLayer.Contains(i - 1) || hopsFromBelow))
                        {
                            wiresOnPts.Add(result.Item1[0].Value);
                        }
                        if (hopsFromBelow) hopEnd_pt.Add(result.Item1[0].Value);

                        //Append data to storage variables
                        targetPts.AddRange(result.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                        valuesC2.AddRange(result.Item2);
                        normal_pt.AddRange(result.Item1);

                        //Add hopping targets if there is any other paths in the same layer
                        if (i < curvesByHeightTransit.BranchCount - 1)
                        {
                            // The next layer holds several curves or an open one. The head is
                            // lifted by hopHeight + layerHeight above the last point, clearing the
                            // layer about to be printed. The C2 value of the last point is reused
                            // so valuesC2 stays the same length as the points. A wire-off next
                            // layer gets that point from the block below. The wire is cut there,
                            // as at every hop start of a wire-on layer.
                            if (((curvesByHeightTransit.Branch(i + 1).Count > 1) || (!curvesByHeightTransit.Branch(i + 1)[0].IsClosed)) && !WiresOffAtLayer.Contains(i + 1)) //There is other path left
                            {
                                int pointCount = result.Item1.Count;
                                // Example: with hopHeight 20 and layerHeight 10, the hop target
                                // sits 30 above the last printed point.
                                Point3d endpt = result.Item1[pointCount - 1].Value + new Vector3d(0, 0, hopHeight + layerHeight);
                                targetPts.Add(new GH_Point(endpt), new Grasshopper.Kernel.Data.GH_Path(i));
                                valuesC2.Add(result.Item2[pointCount - 1]);

                                hopStart_pt.Add(endpt);
                                wiresOffPts.Add(endpt);
                            }
                        }

                        //Add a hopping target when the next layer is wire-off
                        if (i < curvesByHeightTransit.BranchCount - 1 && WiresOffAtLayer.Contains(i + 1))
                        {
                            int pointCount = result.Item1.Count;
                            Point3d endpt = result.Item1[pointCount - 1].Value + new Vector3d(0, 0, hopHeight + layerHeight);
                            targetPts.Add(new GH_Point(endpt), new Grasshopper.Kernel.Data.GH_Path(i));
                            valuesC2.Add(result.Item2[pointCount - 1]);

                            hopStart_pt.Add(endpt);
                            wiresOffPts.Add(endpt);
                        }

                        //Cut the wire at the end of the last layer
                        if (i == curvesByHeightTransit.BranchCount - 1)
                        {
                            int pointCount = result.Item1.Count;
                            wiresOffPts.Add(result.Item1[pointCount - 1].Value);
                        }

                    }
                    else //Normal open curves
                    {

                        for (int j = 0; j < curvesByHeightTransit.Branch(i).Count; j++)
                        {
                            //Add Path Direction Code
                            bool coincideDir = Curve.DoDirectionsMatch(guideCurve, curvesByHeightTransit.Branch(i)[j]);
                            if (!coincideDir) curvesByHeightTransit.Branch(i)[j].Reverse();//Flip the path if it starts from the end instead of start

                            // Each open path gets its own hop end at its first point and its own
                            // hop start at its last point. In wire-on layers each path also opens
                            // and closes its own wire segment.
                            Tuple<List<GH_Point>, List<double>> result = simpleMath.GetPointC2NoTransit(curvesByHeightTransit.Branch(i)[j], resolution, hopHeight, curvesByHeightTransit.BranchCount, i, tolerance_m, layerHeight);

                            targetPts.AddRange(result.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            valuesC2.AddRange(result.Item2);
                            normal_pt.AddRange(result.Item1);
                            int pointCount = result.Item1.Count;
                            hopEnd_pt.Add(result.Item1[0].Value);
                            hopStart_pt.Add(result.Item1[pointCount - 1].Value);

                            wiresOnPts.Add(result.Item1[0].Value);
                            wiresOffPts.Add(result.Item1[pointCount - 1].Value);

                        }
                    }
                }
                else // Do not modify the curves
                {

                    // In wire-off layers, wireOn ends up as set by the last curve handled, which
                    // is true if any curve is open.
                    for (int j = 0; j < curvesByHeightTransit.Branch(i).Count; j++)
                    {
                        if (curvesByHeightTransit.Branch(i).Count == 1 && curvesByHeightTransit.Branch(i)[0].IsClosed) //When it is one closed curve
                        {
                            wireOn = false; // by default, wire on status as false
                            bool coincideDir = Curve.DoDirectionsMatch(guideCurve, curvesByHeightTransit.Branch(i)[j]);
                            if (!coincideDir) curvesByHeightTransit.Branch(i)[j].Reverse();//Flip the path if it is upwards

                            // This always reads Branch(i)[0]. That matches [j] only because this
                            // branch runs when the layer has exactly one curve.
                            Tuple<List<GH_Point>, List<double>> result = simpleMath.GetPointC2Transit(curvesByHeightTransit.Branch(i)[0], transitionLength, resolution, transitVector[i], curvesByHeightTransit.BranchCount, i, tolerance_m);

                            //Add Hopping Target only when there is lower layer to hop
                            if (i > 0)
                            {
                                // The approach hop is added unless the layer below was a single
                                // closed curve and was also wire-off. Branch(i - 1)[0] assumes the
                                // lower layer is not empty.
                                if (!(curvesByHeightTransit.Branch(i - 1).Count <= 1 && curvesByHeightTransit.Branch(i - 1)[0].IsClosed) || !WiresOffAtLayer.Contains(i - 1))
                                {

                                    //Add start hopping target
                                    Point3d start_ptHopping = result.Item1[0].Value + new Vector3d(0, 0, hopHeight);
                                    targetPts.Add(new GH_Point(start_ptHopping), new Grasshopper.Kernel.Data.GH_Path(i));
                                    valuesC2.Add(result.Item2[0]);

                                    hopEnd_pt.Add(start_ptHopping);
                                }
                            }
                            //Append data to storage variables
                            targetPts.AddRange(result.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            valuesC2.AddRange(result.Item2);
                            normal_pt.AddRange(result.Item1);

                            //Add hopping targets if there is any other paths in the same layer
                            if (i < curvesByHeightTransit.BranchCount - 1)
                            {
                                if ((curvesByHeightTransit.Branch(i + 1).Count > 1) || (!curvesByHeightTransit.Branch(i + 1)[0].IsClosed)) //There is other path left
                                {
                                    int pointCount = result.Item1.Count;
                                    Point3d endpt = result.Item1[pointCount - 1].Value + new Vector3d(0, 0, hopHeight + layerHeight);
                                    targetPts.Add(new GH_Point(endpt), new Grasshopper.Kernel.Data.GH_Path(i));
                                    valuesC2.Add(result.Item2[pointCount - 1]);

                                    hopStart_pt.Add(endpt);
                                }
                            }


                        }
                        else //Normal open curves
                        {
                            wireOn = true;
                            //Add Path Direction Code
                            bool coincideDir = Curve.DoDirectionsMatch(guideCurve, curvesByHeightTransit.Branch(i)[j]);
                            if (!coincideDir) curvesByHeightTransit.Branch(i)[j].Reverse();//Flip the path if it is upwards

                            Tuple<List<GH_Point>, List<double>> result = simpleMath.GetPointC2NoTransit(curvesByHeightTransit.Branch(i)[j], resolution, hopHeight, curvesByHeightTransit.BranchCount, i, tolerance_m, layerHeight);

                            targetPts.AddRange(result.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            valuesC2.AddRange(result.Item2);
                            normal_pt.AddRange(result.Item1);
                            hopEnd_pt.Add(result.Item1[0].Value);

                            int pointCount = result.Item1.Count;
                            hopStart_pt.Add(result.Item1[pointCount - 1].Value);
                        }
                    }
                }

                // Branch i must exist in targetPts by now. A layer that produced no points would
                // leave no branch, and this call would fail.
                counter = counter + targetPts.Branch(i).Count;
                // This is the flat index of this layer's last target, including its hop points.
                // For example, layers of 50 and 40 points give 49 and 89.
                int indexLayerEnd = counter - 1;

                var currentInfo = new LayerInfo(i, indexLayerEnd, wireOn);

                layerinfoList.Add(currentInfo);
            }

            //Add end position and duplicated Target at the end of layer;
            valuesC2.Add(valuesC2[valuesC2.Count - 1]);

            // The end position gets its own branch after the last layer, so it is always the final
            // flattened point.
            targetPts.Add(new GH_Point(endPt), new Grasshopper.Kernel.Data.GH_Path(curvesByHeightTransit.BranchCount));
            normal_pt.Add(new GH_Point(endPt));



            //Convert datatree into list of points
            var targetPts_list = DataStructure.TreeToListPt(targetPts);
            //Check print range
            Configs.CheckPrintRange(targetPts_list);


            //Search Desired Indices for WiresOn and WiresOff for future iterations
            var searchHopStartIndices = simpleMath.SearchPtIndices(targetPts_list, hopStart_pt);
            var searchHopEndIndices = simpleMath.SearchPtIndices(targetPts_list, hopEnd_pt);
            var searchWiresOnIndices = simpleMath.SearchPtIndices(targetPts_list, wiresOnPts);
            var searchWiresOffIndices = simpleMath.SearchPtIndices(targetPts_list, wiresOffPts);



            //Assign 0 for Zero A and Zero C for Collision Detection
            List<double> valuesC1 = new List<double>();
            List<double> valuesA = new List<double>();


            //Add 0,0 for graphic visualization
            int pts_count = targetPts_list.Count;
            // C1 and A are filled with zeros, one per target point, for preview and collision
            // checks. The computed C2 values leave through output 3.
            for (int i = 0; i < pts_count; i++)
            {
                valuesC1.Add(0);
                valuesA.Add(0);
            }


            DA.SetDataList(0, targetPts_list);
            DA.SetDataList(1, valuesC1);
            DA.SetDataList(2, valuesA);
            DA.SetDataList(3, valuesC2);
            DA.SetDataList(4, searchHopStartIndices);
            DA.SetDataList(5, searchHopEndIndices);
            DA.SetDataList(6, searchWiresOnIndices);
            DA.SetDataList(7, searchWiresOffIndices);
            // The NewLayer output carries LayerInfo objects rather than bare indices.
            DA.SetDataList(8, layerinfoList);
            DA.SetDataTree(9, curvesByHeightTransit);


        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.up_arrow;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("F6187C39-0E2D-4DD7-AB89-B511665B9A5B"); }
        }


        /// <summary>
        /// Preview points kept between solves. BeforeSolveInstance clears them so the viewport
        /// shows only the latest run.
        /// </summary>
        List<GH_Point> normal_pt = new List<GH_Point>();
        List<Point3d> hopStart_pt = new List<Point3d>();
        List<Point3d> hopEnd_pt = new List<Point3d>();
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (normal_pt != null)
            {
                for (int n = 0; n < normal_pt.Count; n++)
                    args.Display.DrawPoint(normal_pt[n].Value, Color.Blue);
            }

            if (hopStart_pt != null)
            {
                for (int s = 0; s < hopStart_pt.Count; s++)
                    args.Display.DrawPoint(hopStart_pt[s], Color.DarkOrange);
            }
            if (hopEnd_pt != null)
            {
                for (int v = 0; v < hopEnd_pt.Count; v++)
                    args.Display.DrawPoint(hopEnd_pt[v], Color.DarkOrange);
            }
        }
        protected override void BeforeSolveInstance()
        {
            normal_pt.Clear();
            hopStart_pt.Clear();
            hopEnd_pt.Clear();
        }

    }

}
