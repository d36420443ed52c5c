/*
 * A Grasshopper component that turns a tree of print curves, one branch per layer, into one flat
 * list of robot targets with C2 angles. It also produces index lists that mark where hops start
 * and end, where the wire feeder switches on and off, and where each layer's last target sits.
 * SolveInstance renumbers the input branches as layers 0, 1, 2 and works out the step between the
 * first-curve starts of consecutive layers. Each layer is then sampled in one of two ways: with a
 * transition when the layer is a single closed curve, or without one when it has open or several
 * curves. Along the way it collects special points, such as lifts, hop ends and wire on/off
 * positions, which are located in the flattened target list at the end. The fields normal_pt,
 * hopStart_pt and hopEnd_pt are filled during a solve, emptied in BeforeSolveInstance and drawn by
 * DrawViewportWires.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using VelleNor;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace SoldaTo.Components
{
    /// <summary>
    /// Grasshopper component whose outputs are index-aligned lists: output 0 holds the targets, and
    /// outputs 4 to 7 hold positions in that list.
    /// </summary>
    public class GhcSelfDefinedPaths : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcSelfDefinedPaths()
          : base("Self-Defined Paths", "SD Path",
              "Description",
              "JALNORIO", "2-Print Strategy")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Print Paths", "PrintPath", "Print path", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Hopping Height", "HoppingHeight", "The trasit height between separath paths in the same layer", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Resolution", "Resolution", "The distance between each target point. unit:mm", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance To Corner", "ToleranceToCorner", "Remove the target point within the range of tolerance to the corners", GH_ParamAccess.item);
            pManager.AddNumberParameter("Transition Length", "TransitionLength", "Length to create smooth transition, 100mm will be enough", GH_ParamAccess.item);
            pManager.AddPointParameter("End Position", "EndPosition", "End position", GH_ParamAccess.item);
            pManager.AddIntegerParameter("WiresOn At Layers", "WiresOnAtLayers", "Specify the layers to have wire-feeder. Layer starts from 1", GH_ParamAccess.list);
            // Index 6 is the wire-on layer list; making it optional lets the component solve with
            // nothing connected, in which case every layer number counts as wire-off below.
            pManager[6].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output order here must match the SetDataList indices 0 to 8 at the end of
            // SolveInstance.
            pManager.AddPointParameter("TargetPts", "TargetPts", "The division points on each print path", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "C1 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "A values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "C2 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("HopStart Indices", "HopStartIndices", "Indices to insert hop start commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("HopEnd Indices", "HopEndIndices", "Indices to insert hop end commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("WiresON Indices", "WiresONIndices", "Indices to activate wire-feeder commands", GH_ParamAccess.list);
            pManager.AddNumberParameter("WiresOFF Indices", "WiresOFFIndices", "Indices to disactivate wire-feeder commands", GH_ParamAccess.list);
            // Generic because this output carries LayerInfo objects, not numbers.
            pManager.AddGenericParameter("NewLayer Indices", "NewLayerIndices", "Indices to insert new layer text. Layer starts from 1 not 0!", GH_ParamAccess.list);
        }

        /// <summary>
        /// Shared between SolveInstance, which only appends to them, and DrawViewportWires, which
        /// reads them; BeforeSolveInstance empties them before each solve.
        /// </summary>
        List<GH_Point> normal_pt = new List<GH_Point>();
        List<Point3d> hopStart_pt = new List<Point3d>();
        List<Point3d> hopEnd_pt = new List<Point3d>();
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Throwing here stops the solve before any input is read, so no outputs are set.
            if (!LicenseInfo.HasLicense)
            {
                throw new Exception("License not found.");
            }

            GH_Structure<GH_Curve> ghPaths;
            // These initial values remain when an input supplies no data, because GetData leaves
            // the ref argument unchanged on failure.
            double hoppingHeight = double.NaN;
            int divisions = 10;
            double Tol_to_Corner = 10.0;
            double transitionLen = double.NaN;
            Point3d end_position = new Point3d(0, 0, 0);
            List<int> wireOnAtLayers = new List<int> { };
            DA.GetDataTree(0, out ghPaths);
            DA.GetData(1, ref hoppingHeight);
            DA.GetData(2, ref divisions);
            DA.GetData(3, ref Tol_to_Corner);
            DA.GetData(4, ref transitionLen);
            DA.GetData(5, ref end_position);
            DA.GetDataList(6, wireOnAtLayers);

            Classes.SimpleMath SM = new Classes.SimpleMath();
            // The integer resolution is compared against 5, so any value of 4 or less stops the
            // solve.
            if (divisions < 5.0) throw new Exception("Minimum resolution value is 5 mm");

            List<int> wireOffAtLayers = new List<int>();

            // process the "wireOnOffInputs"
            for (int i = 1; i < ghPaths.Branches.Count + 1; i++)
            {
                // Layer numbers here are 1-based (1 to the branch count); every number not listed
                // as wire-on becomes wire-off. For example, 3 branches with wire-on {2} give {1,
                // 3}.
                if (wireOnAtLayers.Contains(i)) continue;
                else wireOffAtLayers.Add(i);
            }
            // The returned list is tested against 0-based branch indices in the layer loop below.
            List<int> wireOffLayers = SM.CheckWireOffLayerInput(wireOffAtLayers);


            Grasshopper.DataTree<GH_Point> targetPt_all_List = new Grasshopper.DataTree<GH_Point>();
            List<double> C2_all_List = new List<double>();
            int curr_layer_count = 0;

            List<Curve> comp_curve = new List<Curve>();
            Grasshopper.DataTree<Curve> selfDefinedCurves = new Grasshopper.DataTree<Curve>();
            int count_numPath = 0;

            // Each input path, in input order, becomes branch count_numPath, so any path structure
            // is renumbered 0, 1, 2, and so on; comp_curve keeps the first curve of each layer.
            foreach (Grasshopper.Kernel.Data.GH_Path newPath in ghPaths.Paths)
            {
                List<GH_Curve> curveBranches = ghPaths.get_DataList(newPath);
                comp_curve.Add(curveBranches[0].Value);

                for (int i = 0; i < curveBranches.Count; i++)
                {
                    Curve curveToAdd = curveBranches[i].Value;
                    selfDefinedCurves.Add(curveToAdd, new Grasshopper.Kernel.Data.GH_Path(count_numPath));
                }
                count_numPath++;
            }


            // moveDir[i] is the vector from layer i's first-curve start to layer i+1's, with a
            // zero vector for the last layer. This gives one entry per layer so moveDir[i] is
            // valid in the loop below. For example, starts at z = 0, 5 and 10 give (0,0,5),
            // (0,0,5) and zero.
            List<Vector3d> moveDir = new List<Vector3d>();
            for (int i = 0; i < comp_curve.Count() - 1; i++)
            {
                Vector3d curr = comp_curve[i + 1].PointAtStart - comp_curve[i].PointAtStart;

                moveDir.Add(curr);
                if (i == comp_curve.Count() - 2)
                {
                    moveDir.Add(Vector3d.Zero);
                }
            }
            // With a single layer the loop above does not run, so the zero entry is added here.
            if (comp_curve.Count() == 1) moveDir.Add(Vector3d.Zero);
            List<Classes.LayerInfo> layers = new List<Classes.LayerInfo>();
            List<Point3d> wiresOn_pt = new List<Point3d>();
            List<Point3d> wiresOff_pt = new List<Point3d>();

            for (int i = 0; i < selfDefinedCurves.BranchCount; i++)
            {
                // Recorded in this layer's LayerInfo after the branch below has run.
                bool wireOn = false;
                if (!(wireOffLayers.Contains(i)))
                {
                    wireOn = true;

                    // A layer that is exactly one closed curve is sampled with a transition toward
                    // the next layer's start via moveDir[i]; Item1 holds the targets and Item2 the
                    // C2 values. Later code reads Item2 at Item1's last index, so it depends on
                    // the two lists having the same length.
                    if (selfDefinedCurves.Branch(i).Count == 1 && selfDefinedCurves.Branch(i)[0].IsClosed)
                    {
                        Tuple<List<GH_Point>, List<double>> targetPt_twoBranches = SM.GetPointC2Transit(selfDefinedCurves.Branch(i)[0], transitionLen, divisions, moveDir[i],selfDefinedCurves.BranchCount, i, Tol_to_Corner);
                        // The feeder switches on at the first point of the first layer, and at the
                        // first point of any layer that follows a wire-off layer or a layer of
                        // open or several curves, which ends on a hop with print and wire off.
                        bool hopsFromBelow = i > 0 && (selfDefinedCurves.Branch(i - 1).Count > 1 || !selfDefinedCurves.Branch(i - 1)[0].IsClosed);
                        if (i == 0) wiresOn_pt.Add(targetPt_twoBranches.Item1[0].Value);
                        if (i > 0 && (wireOffLayers.Contains(i - 1) || hopsFromBelow))
                        {
                            wiresOn_pt.Add(targetPt_twoBranches.Item1[0].Value);
                        }
                        // The previous layer ended on a lift point, so this layer's first target
                        // is where that hop lands.
                        if (hopsFromBelow) hopEnd_pt.Add(targetPt_twoBranches.Item1[0].Value);

                        targetPt_all_List.AddRange(targetPt_twoBranches.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                        C2_all_List.AddRange(targetPt_twoBranches.Item2);
                        normal_pt.AddRange(targetPt_twoBranches.Item1);

                        if (i < selfDefinedCurves.BranchCount - 1)
                        {
                            // If the next layer is not a single closed curve, lift off the last
                            // point so the machine can hop to it, and cut the wire there; a
                            // wire-off next layer gets that point from the block below.
                            if ((selfDefinedCurves.Branch(i + 1).Count > 1 || !(selfDefinedCurves.Branch(i + 1)[0].IsClosed)) && !wireOffLayers.Contains(i + 1))
                            {
                                
                                int pointCount = targetPt_twoBranches.Item1.Count;
                                // The lift keeps hoppingHeight above the next layer's start level:
                                // for example, a current start z of 10, a next start z of 15 and a
                                // hoppingHeight of 20 raise the last target by 25. If that target
                                // also sits at z 10, the lift ends at 35, which is 20 above 15.
                                double heightDiff = selfDefinedCurves.Branch(i + 1)[0].PointAtStart.Z - selfDefinedCurves.Branch(i)[0].PointAtStart.Z;
                                Point3d liftPt = targetPt_twoBranches.Item1[pointCount - 1].Value + new Vector3d(0, 0, hoppingHeight + heightDiff);
                                targetPt_all_List.Add(new GH_Point(liftPt), new Grasshopper.Kernel.Data.GH_Path(i));
                                // The lift point repeats the last C2 value so C2_all_List stays
                                // one-to-one with the targets.
                                C2_all_List.Add(targetPt_twoBranches.Item2[pointCount - 1]);
                                hopStart_pt.Add(liftPt);
                                wiresOff_pt.Add(liftPt);
                            }
                        }

                        // When the next layer is wire-off, a lifted point is added and used as
                        // both a hop start and a wire-off position.
                        if (i < selfDefinedCurves.BranchCount - 1 && wireOffLayers.Contains(i + 1))
                        {
                            // This block and the one above are mutually exclusive through the
                            // wireOffLayers test, so at most one lift point is added per closed
                            // layer.
                            int pointCount = targetPt_twoBranches.Item1.Count;
                            double heightDiff = selfDefinedCurves.Branch(i + 1)[0].PointAtStart.Z - selfDefinedCurves.Branch(i)[0].PointAtStart.Z;
                            Point3d liftPt = targetPt_twoBranches.Item1[pointCount - 1].Value + new Vector3d(0, 0, hoppingHeight + heightDiff);
                            targetPt_all_List.Add(new GH_Point(liftPt), new Grasshopper.Kernel.Data.GH_Path(i));
                            C2_all_List.Add(targetPt_twoBranches.Item2[pointCount - 1]);
                            hopStart_pt.Add(liftPt);
                            wiresOff_pt.Add(liftPt);
                        }

                        // The last layer gets no lift; its final target is where the feeder
                        // switches off.
                        if (i == selfDefinedCurves.BranchCount - 1)
                        {
                            int pointCount = targetPt_twoBranches.Item1.Count;
                            wiresOff_pt.Add(targetPt_twoBranches.Item1[pointCount - 1].Value);
                        }

                    }

                    else
                    {
                        // Each open curve, or each curve of a multi-curve layer, is sampled on its
                        // own. heightDiff runs from this curve's start to the next layer's first
                        // start and is 0 on the last layer.
                        for (int CB_index = 0; CB_index < selfDefinedCurves.Branch(i).Count; CB_index++)
                        {
                            double heightDiff = 0.0;
                            if (i < selfDefinedCurves.BranchCount - 1)
                                heightDiff = selfDefinedCurves.Branch(i + 1)[0].PointAtStart.Z - selfDefinedCurves.Branch(i)[CB_index].PointAtStart.Z;
                            
                            Tuple<List<GH_Point>, List<double>> targetPt_twoBranches = SM.GetPointC2NoTransit(selfDefinedCurves.Branch(i)[CB_index], divisions, hoppingHeight, selfDefinedCurves.BranchCount, i, Tol_to_Corner, heightDiff);
                            targetPt_all_List.AddRange(targetPt_twoBranches.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            C2_all_List.AddRange(targetPt_twoBranches.Item2);
                            normal_pt.AddRange(targetPt_twoBranches.Item1);

                            int pointCount = targetPt_twoBranches.Item1.Count;

                            // Every curve here begins with a hop end and wire-on and finishes with
                            // a hop start and wire-off, so the feeder cycles once per curve.
                            hopEnd_pt.Add(targetPt_twoBranches.Item1[0].Value);
                            hopStart_pt.Add(targetPt_twoBranches.Item1[pointCount - 1].Value);
                            wiresOn_pt.Add(targetPt_twoBranches.Item1[0].Value);
                            wiresOff_pt.Add(targetPt_twoBranches.Item1[pointCount - 1].Value);
                        }
                    }
                }
                else
                {
                    // For a single closed curve this loop runs once, with CB_index 0.
                    for (int CB_index = 0; CB_index < selfDefinedCurves.Branch(i).Count; CB_index++)
                    {
                        if (selfDefinedCurves.Branch(i).Count == 1 && selfDefinedCurves.Branch(i)[0].IsClosed)
                        {
                            wireOn = false;
                            Tuple<List<GH_Point>, List<double>> targetPt_twoBranches = SM.GetPointC2Transit(selfDefinedCurves.Branch(i)[0], transitionLen, divisions, moveDir[i], selfDefinedCurves.BranchCount, i, Tol_to_Corner);

                            if (i > 0)
                            {
                                // The raised entry point is skipped only when the previous layer
                                // is a wire-off layer made of one closed curve. In every other
                                // case the nozzle arrives from above, and a point hoppingHeight
                                // over the first target is inserted before it as the hop end.
                                if  (!(selfDefinedCurves.Branch(i-1).Count <= 1 && (selfDefinedCurves.Branch(i - 1))[selfDefinedCurves.Branch(i - 1).Count - 1].IsClosed) || !wireOffLayers.Contains(i-1))
                                {
                                    Point3d transit_start_pt = targetPt_twoBranches.Item1[0].Value + new Vector3d(0, 0, hoppingHeight);
                                    targetPt_all_List.Add(new GH_Point(transit_start_pt), new Grasshopper.Kernel.Data.GH_Path(i));
                                    // Reuses the first C2 value for the inserted point so the
                                    // angle list stays aligned with the targets.
                                    C2_all_List.Add(targetPt_twoBranches.Item2[0]);
                                    hopEnd_pt.Add(transit_start_pt);
                                }
                               
                            }
                            targetPt_all_List.AddRange(targetPt_twoBranches.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            C2_all_List.AddRange(targetPt_twoBranches.Item2);
                            normal_pt.AddRange(targetPt_twoBranches.Item1);

                            if (i < selfDefinedCurves.BranchCount - 1)
                            {
                                // The next layer needs a hop, so a lift point is added as a hop
                                // start. Because this layer already runs with the wire off, no
                                // wire-off point is recorded.
                                if (selfDefinedCurves.Branch(i + 1).Count > 1 || !(selfDefinedCurves.Branch(i + 1)[0].IsClosed))
                                {
                                
                                    int pointCount = targetPt_twoBranches.Item1.Count;
                                    double heightDiff = 0.0;
                                    if (i < selfDefinedCurves.BranchCount - 1)
                                        heightDiff = selfDefinedCurves.Branch(i + 1)[0].PointAtStart.Z - selfDefinedCurves.Branch(i)[CB_index].PointAtStart.Z;
                                    Point3d liftPt = targetPt_twoBranches.Item1[pointCount - 1].Value + new Vector3d(0, 0, hoppingHeight + heightDiff);
                                    targetPt_all_List.Add(new GH_Point(liftPt), new Grasshopper.Kernel.Data.GH_Path(i));
                                    C2_all_List.Add(targetPt_twoBranches.Item2[pointCount - 1]);
                                    hopStart_pt.Add(liftPt);
                                }
                            }
                            

                        }
                        else
                        {
                            wireOn = true;
                            double heightDiff = 0.0;
                            if (i < selfDefinedCurves.BranchCount - 1)
                                heightDiff = selfDefinedCurves.Branch(i + 1)[0].PointAtStart.Z - selfDefinedCurves.Branch(i)[CB_index].PointAtStart.Z;

                            Tuple<List<GH_Point>, List<double>> targetPt_twoBranches = SM.GetPointC2NoTransit(selfDefinedCurves.Branch(i)[CB_index], divisions, hoppingHeight, selfDefinedCurves.BranchCount, i, Tol_to_Corner, heightDiff);
                            targetPt_all_List.AddRange(targetPt_twoBranches.Item1, new Grasshopper.Kernel.Data.GH_Path(i));
                            C2_all_List.AddRange(targetPt_twoBranches.Item2);
                            normal_pt.AddRange(targetPt_twoBranches.Item1);

                            // In a wire-off layer each curve still hops in and out, but no wire-on
                            // or wire-off positions are collected.
                            hopEnd_pt.Add(targetPt_twoBranches.Item1[0].Value);
                            int pointCount = targetPt_twoBranches.Item1.Count;
                            hopStart_pt.Add(targetPt_twoBranches.Item1[pointCount - 1].Value);
                        }
                        
                    }
                }
                

                // Running total of targets over all layers so far, so LayerInfo holds the global
                // index of each layer's last target. For example, layers of 40 and 35 points give
                // 39 and 74.
                curr_layer_count += targetPt_all_List.Branch(i).Count;
                // The branch count includes the inserted lift and entry points, so the stored
                // index also covers those points.
                Classes.LayerInfo currLayer = new Classes.LayerInfo(i, curr_layer_count - 1, wireOn);
                layers.Add(currLayer);
                
            }
            // The end position gets its own branch after the last layer, so it is always the final
            // target.
            targetPt_all_List.Add(new GH_Point(end_position), new Grasshopper.Kernel.Data.GH_Path(selfDefinedCurves.BranchCount));
            normal_pt.Add(new GH_Point(end_position));
            C2_all_List.Add(C2_all_List[C2_all_List.Count - 1]);       //add an item to equal to toolpathangle


            // Flattening goes in branch order, so the order matches the per-layer running totals
            // stored in LayerInfo.
            List<GH_Point> targetPt_all = Classes.DataStructure.TreeToListPt(targetPt_all_List);

            // check if any targetpt is outside the X,Y bounds, if so throw error
            Classes.Configs.CheckPrintRange(targetPt_all);

            // The special points were gathered as coordinates, not positions, so they are looked
            // up here in the final list. This list includes the lift points and the end position.
            List<int> hopStart_index = SM.SearchPtIndices(targetPt_all, hopStart_pt);
            List<int> hopEnd_index = SM.SearchPtIndices(targetPt_all, hopEnd_pt);
            List<int> wiresOn_index = SM.SearchPtIndices(targetPt_all, wiresOn_pt);
            List<int> wiresOff_index = SM.SearchPtIndices(targetPt_all, wiresOff_pt);

            // C1 and A are constant zeros, one per target, to match the length of the target and
            // C2 outputs.
            List<double> C1 = new List<double>();
            List<double> A = new List<double>();
            int targetPt_all_count = targetPt_all.Count;
            for (int i = 0; i < targetPt_all_count; i++)
            {
                C1.Add(0.0);
                A.Add(0.0);
            }

            // Each SetDataList index matches the output registered at the same position in
            // RegisterOutputParams.
            DA.SetDataList(0, targetPt_all);
            DA.SetDataList(1, C1);
            DA.SetDataList(2, A);
            DA.SetDataList(3, C2_all_List);
            DA.SetDataList(4, hopStart_index);
            DA.SetDataList(5, hopEnd_index);
            DA.SetDataList(6, wiresOn_index);
            DA.SetDataList(7, wiresOff_index);
            DA.SetDataList(8, layers);


        }





        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Icon taken from the project's embedded resources.
                return SoldaTo.Properties.Resources.transition;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed GUID to identify the component in saved definitions.
            get { return new Guid("AFF35FAA-22DC-404E-B8E1-37568D907834"); }
        }

        /// <summary>
        /// Draws the points from the last solve: sampled targets in blue, and hop starts and ends
        /// in dark orange. The lift and entry points appear only through the hop lists, because
        /// they are never added to normal_pt.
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
        /// Runs before each solve; SolveInstance only appends to these fields, so without this the
        /// preview would pile up points from earlier solves.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            normal_pt.Clear();
            hopEnd_pt.Clear();
            hopStart_pt.Clear();
           
        }

    }
}
