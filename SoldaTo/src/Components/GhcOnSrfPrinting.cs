using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SoldaTo.Classes;
using System.Linq;

// <Custom using> 
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
// </Custom using> 

namespace SoldaTo.Components
{
    /// <summary>
    /// Print strategy component that divides surface paths into target points with C1/A/C2 angles
    /// and emits index lists for hop, wire-feeder and new-layer commands.
    /// </summary>
    public class GhcOnSrfPrinting : GH_Component

    {
        /// <summary>
        /// These lists are instance fields; BeforeSolveInstance clears them so each solve
        /// searches only its own points.
        /// </summary>
        private List<GH_Point> normal_pt = new List<GH_Point>();
        private List<Point3d> hopStart_pt = new List<Point3d>();
        private List<Point3d> hopEnd_pt = new List<Point3d>();

        /// <summary>
        /// Initializes a new instance of the GhcOnSrfPrinting class.
        /// </summary>
        public GhcOnSrfPrinting()
          : base("OnSurface Printing", "SPrint",
              "Conduct the strategy of printing on a surface",
              "JALNORIO", "2-Print Strategy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Target Surface", "TargetSurface", "input a surface to be printed on top", GH_ParamAccess.item);
            pManager.AddCurveParameter("Print Paths", "PrintPaths", "input curves on the target surface", GH_ParamAccess.tree);

            pManager.AddNumberParameter("Hopping Height", "HoppingHeight", "The trasit height between separath paths in the same layer", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Resolution", "Resolution", "The distance between each target point. unit:mm", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance To Corner", "ToleranceToCorner", "Remove the target point within the range of tolerance to the corners", GH_ParamAccess.item);

            pManager.AddNumberParameter("Transition Length", "TransitionLength", "Length to create smooth transition, 100mm will be enough", GH_ParamAccess.item);

            pManager.AddPointParameter("End Position", "EndPosition", "End position", GH_ParamAccess.item);


            // Layers are numbered from 1. Every layer not listed here is passed to
            // CheckWireOffLayerInput as a candidate.
            pManager.AddIntegerParameter("WiresOn At Layers", "WiresOnAtLayers", "Specify the layers that you Do want the wire-feeder being activated. Input 0 means the wire-feeder is OFF every layer.", GH_ParamAccess.list);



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
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a licence the solve aborts before any input is read.
            if (!VelleNor.LicenseInfo.HasLicense) throw new Exception("License not found.");

            Brep targetSrf = new Brep();
            GH_Structure<GH_Curve> printPaths;
            double hop_length = double.NaN;
            int resolute_distance = 10; // units: mm
            double transition_length = double.NaN;
            double tol = 10; // unit: mm
            Point3d endPosi = new Point3d(0, 0, 0);
            List<int> wiresOnLayers = new List<int>();

            DA.GetData<Brep>(0, ref targetSrf);
            DA.GetDataTree<GH_Curve>(1, out printPaths);

            DA.GetData<double>(2, ref hop_length);
            DA.GetData<int>(3, ref resolute_distance);
            DA.GetData<double>(4, ref tol);
            DA.GetData<double>(5, ref transition_length);
            DA.GetData<Point3d>(6, ref endPosi);
            DA.GetDataList<int>(7, wiresOnLayers);

            SimpleMath sp = new SimpleMath();

            // Resolutions below 5 mm are rejected before any point division takes place.
            if (resolute_distance < 5) throw new Exception("Minimum resolution value is 5 mm");

            // Get the indices of HOP_START_COMMANDS (aka hopping) or NEW_Layer_Comamnds
            List<int> wireOffLayers = new List<int>();

            int num = 1;


            // Get the indices of WIRE_FEEDER_ON and WIRE_FEEEDER_OFF command
            while (num < printPaths.Branches.Count + 1)
            {
                if (wiresOnLayers.Contains(num))
                {

                }
                else wireOffLayers.Add(num);
                num++;
            }
            List<int> indices_wires_OFF = sp.CheckWireOffLayerInput(wireOffLayers);

            List<int> new_LayerText_indices = new List<int>(); // In this List, the new layer text commands will be inserted in the list
                                                               //Only at the indices of this List.
            int ix = 0; // This is an average index that is useful in keeping the program continous. Easier to work without having to modify each and every indices.
            DataTree<GH_Point> point_Gm = new DataTree<GH_Point>();
            DataTree<double> getRobotC1 = new DataTree<double>();
            DataTree<double> getRobotA = new DataTree<double>();
            DataTree<double> getRobotC2 = new DataTree<double>();

            List<Curve> firstCurves = new List<Curve>();
            DataTree<Curve> listcs = new DataTree<Curve>();

            int j = 0;
            foreach (GH_Path path in printPaths.Paths)
            {
                var list = printPaths.get_DataList(path);
                // The first curve of each branch is also kept; its start point stands in for the
                // layer position.
                firstCurves.Add(list[0].Value);

                for (int i = 0; i < list.Count; i++)
                {

                    Curve curve = list[i].Value;

                    listcs.Add(curve, new GH_Path(j));
                }
                j++;
            }
            List<double> layerHeights = new List<double>();
            for (int i = 0; i < firstCurves.Count - 1; i++)
            {
                // The layer height is the distance between the start points of consecutive layers'
                // first curves, so it is only an approximation when starts drift sideways.
                double currentLayerHeight = Math.Abs(firstCurves[i].PointAtStart.DistanceTo(firstCurves[i + 1].PointAtStart));
                layerHeights.Add(currentLayerHeight);
                // A trailing 0 is appended so layerHeights has one entry per layer and
                // layerHeights[i] is valid for the last layer.
                if (i == firstCurves.Count - 2) { layerHeights.Add(0); }
            }
            // With a single layer the loop above adds nothing, so the trailing 0 is added here
            // instead.
            if (firstCurves.Count == 1) layerHeights.Add(0);
            List<Point3d> wiresOn_pts = new List<Point3d>();
            List<Point3d> wiresOff_pts = new List<Point3d>();

            // Processing
            for (int i = 0; i < listcs.BranchCount; i++)
            {

                // The layer number i here is 0-based; CheckWireOffLayerInput has turned the
                // 1-based numbers of wireOffLayers into 0-based ones.
                if (!(indices_wires_OFF.Contains(i)))
                {
                    for (int k = 0; k < listcs.Branch(i).Count; k++)
                    {

                        // Each curve is sampled separately; its first point becomes a hop end and
                        // its last point a hop start.
                        Tuple<List<GH_Point>, List<double>, List<double>, List<double>> local_info = sp.GetPointC1AC2NoTransit(targetSrf, listcs.Branch(i)[k], resolute_distance, hop_length, tol);


                        point_Gm.AddRange(local_info.Item1, new GH_Path(i));
                        getRobotC1.AddRange(local_info.Item2, new GH_Path(i));
                        getRobotA.AddRange(local_info.Item3, new GH_Path(i));
                        getRobotC2.AddRange(local_info.Item4, new GH_Path(i));

                        normal_pt.AddRange(local_info.Item1);

                        hopEnd_pt.Add(local_info.Item1[0].Value);
                        int c = local_info.Item1.Count;
                        hopStart_pt.Add(local_info.Item1[c - 1].Value);

                        wiresOn_pts.Add(local_info.Item1[0].Value);
                        wiresOff_pts.Add(local_info.Item1[c - 1].Value);



                    }
                }

                else
                {
                    for (int k = 0; k < listcs.Branch(i).Count; k++)
                    {

                        // The transit variant runs only for a single closed curve in a layer. It
                        // records hop points only where a layer next to it hops.
                        if (listcs.Branch(i).Count == 1 && listcs.Branch(i)[0].IsClosed == true)
                        {
                            // This if statement aims at resolving the bug of the algorithm with an indivudal closd curve. A closed curve
                            // Will never have pure transition move- only smooth transition. You will need to treat closed curve differently.

                            Tuple<List<GH_Point>, List<double>, List<double>, List<double>> local_info = sp.GetPointC1AC2Transit(targetSrf, listcs.Branch(i)[k], transition_length, resolute_distance, layerHeights[i], listcs.BranchCount, i, tol);

                            point_Gm.AddRange(local_info.Item1, new GH_Path(i));
                            getRobotC1.AddRange(local_info.Item2, new GH_Path(i));
                            getRobotA.AddRange(local_info.Item3, new GH_Path(i));
                            getRobotC2.AddRange(local_info.Item4, new GH_Path(i));

                            normal_pt.AddRange(local_info.Item1);

                            // Every layer but a wire-off ring hops with print off, so after one print
                            // resumes at this ring's first point, and before one a hop starts at its last.
                            bool hopsBelow = i > 0 && !(indices_wires_OFF.Contains(i - 1) && listcs.Branch(i - 1).Count == 1 && listcs.Branch(i - 1)[0].IsClosed);
                            bool hopsAbove = i < listcs.BranchCount - 1 && !(indices_wires_OFF.Contains(i + 1) && listcs.Branch(i + 1).Count == 1 && listcs.Branch(i + 1)[0].IsClosed);
                            if (hopsBelow) hopEnd_pt.Add(local_info.Item1[0].Value);
                            if (hopsAbove) hopStart_pt.Add(local_info.Item1[local_info.Item1.Count - 1].Value);
                        }
                        else
                        {
                            Tuple<List<GH_Point>, List<double>, List<double>, List<double>> local_info = sp.GetPointC1AC2NoTransit(targetSrf, listcs.Branch(i)[k], resolute_distance, hop_length, tol);

                            point_Gm.AddRange(local_info.Item1, new GH_Path(i));
                            getRobotC1.AddRange(local_info.Item2, new GH_Path(i));
                            getRobotA.AddRange(local_info.Item3, new GH_Path(i));
                            getRobotC2.AddRange(local_info.Item4, new GH_Path(i));

                            normal_pt.AddRange(local_info.Item1);

                            hopEnd_pt.Add(local_info.Item1[0].Value);
                            int c = local_info.Item1.Count;
                            hopStart_pt.Add(local_info.Item1[c - 1].Value);
                        }

                    }
                }
                // ix accumulates point counts, so ix - 1 is the flat index of the last point in
                // layer i. Example: layers of 40 and 35 points give 39 and 74.
                ix += point_Gm.Branch(i).Count;
                new_LayerText_indices.Add(ix - 1); // After finishing computing a list of pts in a branch, we know the total number of pts that is presented in the branch. 
                                                   // Thus, we know an additional bug will occurs if a negative syntax value (bcz the total number of pts value should be 0)
                                                   // Hence, the minus 1 can help the indices to be correct.





            }

            // Convert data tree to List

            List<GH_Point> target = SoldaTo.Classes.DataStructure.TreeToListPt(point_Gm);
            List<double> c1 = SoldaTo.Classes.DataStructure.TreeToListAngle(getRobotC1);
            List<double> A = SoldaTo.Classes.DataStructure.TreeToListAngle(getRobotA);
            List<double> c2 = SoldaTo.Classes.DataStructure.TreeToListAngle(getRobotC2);

            // The range check runs on the print points before the end position is appended, so the
            // end position is not checked.
            Configs.CheckPrintRange(target);

            // The end position is added as one extra target, and the last angles are repeated
            // below, so all four lists keep equal length.
            target.Add(new GH_Point(endPosi));
            normal_pt.Add(new GH_Point(endPosi));

            // If no points were produced, count is 0 and the lookups below throw.
            int count = c2.Count;

            // Geometric Configuration of the robot indices when approaching/travelling towards the next print location.
            c1.Add(c1[count - 1]);
            A.Add(A[count - 1]);
            c2.Add(c2[count - 1]);

            // Hop indices are recovered by matching positions in the final list, so coincident
            // points on different paths can return the same index.
            List<int> commandsHopStart_indices = sp.SearchPtIndices(target, hopStart_pt);
            List<int> commandsHopEnd_indices = sp.SearchPtIndices(target, hopEnd_pt);

            List<int> wiresOn_indices = sp.SearchPtIndices(target, wiresOn_pts);
            List<int> wiresOff_indices = sp.SearchPtIndices(target, wiresOff_pts);



            DA.SetDataList(0, target);
            DA.SetDataList(1, c1);
            DA.SetDataList(2, A);
            DA.SetDataList(3, c2);
            DA.SetDataList(4, commandsHopStart_indices);
            DA.SetDataList(5, commandsHopEnd_indices);
            DA.SetDataList(6, wiresOn_indices);
            DA.SetDataList(7, wiresOff_indices);
            DA.SetDataList(8, new_LayerText_indices.Select((index, layer) => new LayerInfo(layer, index, true)));







        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.mesh;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("E639B4C7-43D8-4EB4-9E2F-44686552DAA2"); }
        }

        protected override void BeforeSolveInstance()
        {
            normal_pt.Clear();
            hopStart_pt.Clear();
            hopEnd_pt.Clear();
        }
    }
}
