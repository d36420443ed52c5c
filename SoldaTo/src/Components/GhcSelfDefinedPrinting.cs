/*
 * Grasshopper component that turns user-supplied target points, normals and tangents into flat
 * lists of print points and three axis angles (C1, A and C2 in degrees), plus insertion indices
 * for hop, wire-feeder and new-layer commands. SolveInstance first copies the three input trees
 * into Rhino DataTrees, giving their branches the sequential paths 0, 1, 2 so that one branch is
 * one layer. It then walks every point once, in layer order, and derives the angles from the
 * normal, the tangent and the machine planes read from Configs. Along the way it collects the
 * first and last points of wire-on layers and the cumulative last index of each layer. Finally it
 * checks the print range and uses SimpleMath.SearchPtIndices to turn the hop and wire points into
 * positions in the flat target list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using VelleNor;
using SoldaTo.Classes;

namespace SoldaTo.Components
{
    /// <summary>
    /// Outputs are indexed by position in the flattened target list, so all nine outputs describe
    /// the same point sequence.
    /// </summary>
    public class GhcSelfDefinedPrinting : GH_Component
    {
        public GhcSelfDefinedPrinting()
          : base("Self-Defined Printing", "SelfPrint",
            "Conduct the strategy of self-defined printing",
            "JALNORIO", "2-Print Strategy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The three trees are read by the same branch number m and item number n, so they must
            // have the same branch count and matching branch lengths.
            pManager.AddPointParameter("Target points", "TargetPts", "Target points. Please use data tree input", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Normal Vectors", "NorVecs", "Normal vectors. Please use data tree input",GH_ParamAccess.tree);
            pManager.AddVectorParameter("Tangents Vectors", "Tangents", "Tangent vectors. Please use data tree input", GH_ParamAccess.tree);
            
            // Both hop inputs default to Point3d.Unset, so an unconnected input still gives a
            // one-item list to SearchPtIndices.
            pManager.AddPointParameter("HopStart Points", "HopStartPts", "HopStart Points. Please use flatten data input", GH_ParamAccess.list,Point3d.Unset);
            pManager.AddPointParameter("HopEnd Points", "HopEndPts", "HopEnd Points. Please use flatten data input", GH_ParamAccess.list, Point3d.Unset);
            // Layer numbers here are 1-based; 0 never matches a layer in the 1..branchCount range
            // below, so it leaves every layer wire-off.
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
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Solving stops with an exception before any input is read when LicenseInfo reports no
            // licence.
            if (!LicenseInfo.HasLicense)
                throw new Exception("License not found.");

            #region Input parameters
            GH_Structure<GH_Point> targetPt_inputTree = new GH_Structure<GH_Point>();
            GH_Structure<GH_Vector> norVec_inputTree = new GH_Structure<GH_Vector>();
            GH_Structure<GH_Vector> dirVec_inputTree = new GH_Structure<GH_Vector>();

            List<Point3d> hopStartPt_inputList = new List<Point3d>();
            List<Point3d> hopEndPt_inputList = new List<Point3d>();

            List<int> wireOnAtLayers = new List<int>();

            DA.GetDataTree(0, out targetPt_inputTree);
            DA.GetDataTree(1, out norVec_inputTree);
            DA.GetDataTree(2, out dirVec_inputTree);

            DA.GetDataList(3, hopStartPt_inputList);
            DA.GetDataList(4, hopEndPt_inputList);
            DA.GetDataList(5, wireOnAtLayers);
            #endregion Input parameters

            DataTree<Point3d> targetPt_RHTree = new DataTree<Point3d>();
            int i = 0;
            // Convert GH structure type to RH structure type
            foreach (GH_Path path in targetPt_inputTree.Paths)
            {
                List<GH_Point> ghpts = targetPt_inputTree.get_Branch(path) as List<GH_Point>;
                foreach (GH_Point ghpt in ghpts)
                {
                    Point3d pt = ghpt.Value;
                    targetPt_RHTree.Add(pt, new GH_Path(i));
                }
                i += 1;
            }

            DataTree<Vector3d> norVec_RHTree = new DataTree<Vector3d>();
            int j = 0;
            // Convert GH structure type to RH structure type
            foreach (GH_Path path in norVec_inputTree.Paths)
            {
                List<GH_Vector> ghNors = norVec_inputTree.get_Branch(path) as List<GH_Vector>;
                foreach (GH_Vector ghNor in ghNors)
                {
                    Vector3d nor = ghNor.Value;
                    norVec_RHTree.Add(nor, new GH_Path(j));
                }
                j += 1;
            }

            DataTree<Vector3d> dirVec_RHTree = new DataTree<Vector3d>();
            int k = 0;
            // Convert GH structure type to RH structure type
            foreach (GH_Path path in dirVec_inputTree.Paths)
            {
                List<GH_Vector> ghDirs = dirVec_inputTree.get_Branch(path) as List<GH_Vector>;
                foreach (GH_Vector ghDir in ghDirs)
                {
                    Vector3d dir = ghDir.Value;
                    dirVec_RHTree.Add(dir, new GH_Path(k));
                }
                k += 1;
            }

            #region Other Paramters

            SimpleMath sm = new SimpleMath();

            Plane c1_coordinate = Configs.GetPrintC1();
            Plane a_coordinate = Configs.GetPrintA();
            Plane c2_coordinate = Configs.GetPrintC2();
            Point3d endEffector = Configs.GetPrintNozzleTCP();
            #endregion Other Paramters

            #region Variables
            List<Point3d> targetPts = new List<Point3d>();
            List<double> c1 = new List<double>();
            List<double> a = new List<double>();
            List<double> c2 = new List<double>();
            List<Plane> pointCoordinates_c2 = new List<Plane>();

            List<int> indexListLayers = new List<int>();
            int numPts = 0;
            #endregion Variables

            // Generate targetPt, c1, a, and c2
            List<int> wireOffLayers = new List<int>();
            // Collects the 1-based layers not listed as wire-on. For example, 4 branches with
            // wire-on input [2, 3] give wire-off layers [1, 4].
            for (int k1 = 1; k1 < targetPt_RHTree.Branches.Count + 1; k1++)
            {
                if (wireOnAtLayers.Contains(k1) == true) continue;
                wireOffLayers.Add(k1);
            } 
            List<int> indexWireOffLayer = sm.CheckWireOffLayerInput(wireOffLayers);

            // Check HopStart and HopEnd
            List<Point3d> wireOnPts = new List<Point3d>();
            List<Point3d> wireOffPts = new List<Point3d>();
            // Points are appended to targetPts in branch-then-item order, and c1, a and c2 each
            // gain exactly one entry per point, so all four lists stay index-aligned.
            for (int m = 0; m < targetPt_RHTree.BranchCount; m++)
            {
                for (int n = 0; n < targetPt_RHTree.Branch(m).Count; n++)
                {
                    Point3d tpt = targetPt_RHTree.Branch(m)[n];
                    targetPts.Add(tpt);

                    #region Find c1
                    // Solve C1 plane
                    Point3d ptPlusC1 = new Point3d(tpt.X, tpt.Y, tpt.Z + 50.0);
                    // A vertical vector of length 50; only its direction is used, as the normal of
                    // the horizontal C1 plane at the point.
                    Vector3d normalVec_layer = ptPlusC1 - tpt;
                    norVec_RHTree.Branch(m)[n].Unitize();
                    Plane c1Plane = new Plane(tpt, normalVec_layer);
                    // Projecting onto the horizontal plane leaves only the horizontal part of the
                    // normal, which is the direction C1 must turn to.
                    Transform c1Proj = Transform.PlanarProjection(c1Plane);

                    Vector3d norc1 = new Vector3d(norVec_RHTree.Branch(m)[n]);
                    norc1.Unitize();
                    norc1.Transform( c1Proj);
                    // In this plane the X axis is vertical and the Y axis follows the projected
                    // normal, so the normal lies in it and A can be measured as a rotation within
                    // it.
                    Plane c1Plane_projected = new Plane(tpt, normalVec_layer, norc1);
                    // The tilt of the normal out of the horizontal, emitted as A further down.
                    double aAngle = Vector3d.VectorAngle(c1Plane_projected.XAxis, norVec_RHTree.Branch(m)[n], c1Plane_projected);
                    // With a plane argument, VectorAngle returns a signed angle in the range 0 to
                    // 2π, measured from the negative Y axis of the horizontal plane.
                    double c1Angle = Vector3d.VectorAngle(-c1Plane.YAxis, norc1, c1Plane) ;

                    // Main axis
                    if (norc1.Length < 0.001)
                    {
                        // A normal that is nearly vertical projects to almost zero length, so it
                        // has no usable horizontal direction; C1 is forced to 0.
                        c1Angle = 0;
                        // c1Plane_projected has no second axis then, so the tilt is the angle
                        // from vertical.
                        aAngle = Vector3d.VectorAngle(normalVec_layer, norVec_RHTree.Branch(m)[n]);
                    }
                    
                    #endregion Find c1

                    #region A and C2
                    
                    // Solve A plane
                    Transform transa = Transform.Rotation(aAngle, a_coordinate.ZAxis, a_coordinate.Origin);

                    // Solve C1 plane
                    Transform transc1 = Transform.Rotation(c1Angle, c1_coordinate.ZAxis, c1_coordinate.Origin);

                    // Rhino applies the right-hand factor first, so the A rotation happens before
                    // the C1 rotation, which matches the order of the axes from the nozzle up.
                    Transform composite = transc1 * transa;

                    // Set endEffector TCP
                    Plane tempPlane = new Plane(endEffector, Vector3d.ZAxis);
                    // The nozzle TCP plane, made with a world-Z normal, is carried through both
                    // rotations to find where the tilted nozzle ends up.
                    tempPlane.Transform(composite);

                    Vector3d vectorValue1 = new Vector3d(tpt);
                    Vector3d vectorValue2 = new Vector3d(tempPlane.Origin);
                    // Translating by target minus rotated origin moves the rotated plane onto the
                    // target point while keeping its orientation.
                    Transform move = Transform.Translation(vectorValue1 - vectorValue2);

                    tempPlane.Transform(move);
                    // The tangent becomes the X axis and the rotated plane's X axis supplies the
                    // second axis, which sets the orientation used to measure C2.
                    Plane c2Plane = new Plane(tempPlane.Origin, dirVec_RHTree.Branch(m)[n], tempPlane.XAxis);
                    pointCoordinates_c2.Add(c2Plane);

                    // Solve A
                    int digit = 2;
                    // Angles are converted to degrees and rounded to two decimals before output.
                    aAngle = Math.Round(RhinoMath.ToDegrees(aAngle), digit);
                    a.Add(aAngle);

                    // Solve C1
                    c1Angle = Math.Round(RhinoMath.ToDegrees(c1Angle), digit);
                    // This brings C1 inside the configured maximum. For example, with a maximum of
                    // 180, a computed 300 becomes -60.
                    if (c1Angle > Configs.GetPrintC1Limit().Max) c1Angle -= 360;
                    c1.Add(c1Angle);

                    // C2 is the signed angle from the rotated plane's X axis to the tangent,
                    // converted and rounded like A and C1.
                    double c2Angle = Vector3d.VectorAngle(tempPlane.XAxis, dirVec_RHTree.Branch(m)[n], c2Plane);
                    c2Angle = Math.Round(RhinoMath.ToDegrees(c2Angle), digit);
                    c2.Add(c2Angle);
                    #endregion A and C2

                    #region Solve WireOn & WireOff
                    // Wire-on layers record their first point as a wire-on and their last as a
                    // wire-off; a one-point branch gives only a wire-on because of the else-if.
                    if (!indexWireOffLayer.Contains(m))
                    {
                        // The test uses the 0-based branch index m against the list returned by
                        // CheckWireOffLayerInput.
                        if(n == 0)
                        {
                            wireOnPts.Add(tpt);
                        } else if(n == targetPt_RHTree.Branch(m).Count -1)
                        {
                            wireOffPts.Add(tpt);
                        }
                    } 
                    #endregion Solve WireOn & WireOff
                }

                // Each layer records the flat index of its last point. For example, branch sizes 3
                // and 4 give 2 and 6.
                numPts += targetPt_RHTree.Branch(m).Count;
                indexListLayers.Add(numPts - 1);
            }

            #region Check whether it is out of range
            // Configs.CheckPrintRange receives the whole flat point list, after all points are
            // generated and before any index lookup.
            List<GH_Point> targetPtCheck = DataStructure.PtsToGHPts(targetPts);
            Configs.CheckPrintRange(targetPtCheck);
            #endregion Check whether it is out of range

            // Find index to insert hopStart and hopEnd commands
            List<int> idxHopStart = sm.SearchPtIndices(targetPts, hopStartPt_inputList);
            // Hop and wire points are matched against the flat target list, so the indices they
            // return refer to the outputs above.
            List<int> idxHopEnd = sm.SearchPtIndices(targetPts, hopEndPt_inputList);

            List<int> idxWireOn = sm.SearchPtIndices(targetPts, wireOnPts);
            List<int> idxWireOff = sm.SearchPtIndices(targetPts, wireOffPts);

            DA.SetDataList(0, targetPts);
            DA.SetDataList(1, c1);
            DA.SetDataList(2, a);
            DA.SetDataList(3, c2);
            DA.SetDataList(4, idxHopStart);
            DA.SetDataList(5, idxHopEnd);
            DA.SetDataList(6, idxWireOn);
            DA.SetDataList(7, idxWireOff);
            // This Select overload passes the element first and its position second, so layer is
            // the 0-based layer number and index is that layer's last flat point index.
            DA.SetDataList(8, indexListLayers.Select((index, layer) => new LayerInfo(layer, index, true)));             
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.letter_d;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("2E26A733-6FFA-481F-BA31-E00E9362AEE1"); }
        }
    }
}
