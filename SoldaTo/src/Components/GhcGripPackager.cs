/*
 * Grasshopper component that reads a layer number, the flattened target points, matching C1, A and
 * C2 angle lists, and gripper close and open indices, then wraps them into one Gripper object on
 * its single output. The points are range-checked before the other lists are read, and no list
 * lengths are compared here.
 */
using Grasshopper.Kernel;
using SoldaTo.Classes;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace SoldaTo.Components
{
    public class GhcGripPackager : GH_Component
    {
        public GhcGripPackager()
          : base("GripPackager", "GripPackager",
              "Package Grip movement",
              "JALNORIO", "4-Collaborative")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Layer", "Layer", "Layer to insert Grip Action", GH_ParamAccess.item);
            // Lists are read flat, so the planner outputs should be flattened before they reach
            // this component.
            pManager.AddPointParameter("Target points", "TargetPts", "All of the target points. Please flatten the input", GH_ParamAccess.list);
            // C1, A and C2 line up with the target points, one value each per point, in degrees as
            // the grip planner outputs them.
            pManager.AddNumberParameter("C1", "C1", "All C1 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All A values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All C2 values. Please flatten the input", GH_ParamAccess.list);
            // These are positions in the flattened target point list, as emitted by the grip
            // planner's GripClose and GripOpen outputs.
            pManager.AddIntegerParameter("GripCloseIndices", "GripClose", "Indices to insert GRIPPER_CLOSE command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripOpenIndices", "GripOpen", "Indices to insert GRIPPER_O", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gripper", "Gripper", "Gripper", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The return values of GetData and GetDataList are ignored, so a missing input keeps
            // these defaults: layer 0 and empty lists.
            var layer = 0;
            var pts = new List<Point3d>();
            var c1s = new List<double>();
            var aValues = new List<double>();
            var c2s = new List<double>();
            var gripCloseIndices = new List<int>();
            var gripOpenIndices = new List<int>();

            DA.GetData(0, ref layer);
            DA.GetDataList(1, pts);
            // Only the points are checked against the collaborative range; the angle and index
            // lists are passed through unchecked.
            Configs.CheckCollaborativeRange(pts);
            DA.GetDataList(2, c1s);
            DA.GetDataList(3, aValues);
            DA.GetDataList(4, c2s);
            DA.GetDataList(5, gripCloseIndices);
            DA.GetDataList(6, gripOpenIndices);

            // The layer is passed one higher than the input, so a Layer input of 0 arrives as 1.
            var gripper = new Gripper(layer + 1, pts, c1s, aValues, c2s, gripCloseIndices, gripOpenIndices);
            DA.SetData(0, gripper);
        }

        protected override System.Drawing.Bitmap Icon => SoldaTo.Properties.Resources.package;

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed GUID to find the component in saved definitions, so
            // changing it breaks existing files.
            get { return new Guid("E813CDC0-3E0F-48AC-9482-31DA778783CA"); }
        }
    }
}
