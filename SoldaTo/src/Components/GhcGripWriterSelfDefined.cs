/*
 * Builds a G-code program for a gantry robot with a gripper from flattened target points and three
 * angle lists, and also outputs rotation-speed warnings and an estimated duration. SolveInstance
 * reads the inputs, gets a header template from TextReader, and gets grip offsets, corrected
 * points and warnings from SimpleMath. TextReader then composes the motion lines and adds gripper
 * commands at the given indices. The motion block is spliced into the header, the custom header
 * lines are put at the front, and the whole list passes through SplitAtC1 before output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SoldaTo.Classes;
using System.IO;

// <Custom using> 
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
// </Custom using> 

namespace SoldaTo.Components
{
    public class GhcGripWriterSelfDefined : GH_Component

    {
        /// <summary>
        /// Initializes a new instance of the GhcGripWriterSelfDefined class.
        /// </summary>
        public GhcGripWriterSelfDefined()
          : base("Grip Writer SelfDefined", "GripWriterSelf",
              "DeWrite a functional g-code to operate the 6-axis gantry robot in in absolute programming",
              "JALNORIO", "6-Writer")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddPointParameter("Target points", "TargetPts", "All of the target points. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "All C1 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All A values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All C2 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripCloseIndices", "GripClose", "Indices to insert GRIPPER_CLOSE command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripOpenIndices", "GripOpen", "Indices to insert GRIPPER_OPEN command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("DelayTime", "DelayTime", "Input an integer to delay gripper to open/close. unit:sec", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Travel Speed", "TravelSpeed", "The feedrate of the gantry robot in traveling. unit:mm/min", GH_ParamAccess.item);
            pManager.AddTextParameter("Header Customisation", "Header Customisation", "Header Customisation", GH_ParamAccess.list);
            // Index 7 is Travel Speed. When it is left empty, GetData leaves speedSetting at its
            // initial 10.
            pManager[7].Optional = true;

        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "GCode", "Please save the g-code information to your local PC with the extension (mpf)", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "Warnings", "Warnings", GH_ParamAccess.list);
            pManager.AddNumberParameter("Duration", "Duration", "The program duration in minutes", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> target = new List<Point3d>();
            List<double> c1 = new List<double>();
            List<double> a = new List<double>();
            List<double> c2 = new List<double>();
            List<int> gripOpen = new List<int>();
            List<int> gripClose = new List<int>();
            int gripperDelayTime = 0;
            Point3d workOrigin = new Point3d(0, 0, 0);
            int speedSetting = 10;
            List<string> headerCustom = new List<string>();


            DA.GetDataList(0, target);
            DA.GetDataList(1, c1);
            DA.GetDataList(2, a);
            DA.GetDataList(3, c2);
            DA.GetDataList(4, gripClose);
            DA.GetDataList(5, gripOpen);
            DA.GetData(6, ref gripperDelayTime);
            DA.GetData(7, ref speedSetting);
            DA.GetDataList(8, headerCustom);

            // Only a negative delay is rejected. Zero is accepted and passed to InsertGrip
            // unchanged.
            if (gripperDelayTime < 0) throw new Exception("Delay time cannot be negative numbers");

            Classes.TextReader txt = new Classes.TextReader();

            SimpleMath sp = new SimpleMath();

            // Computing instructions
            double tolerance = 10;
            // The tolerance is fixed at 10. It goes to the header template as text, together with
            // the feedrate.
            List<string> header = txt.GripProgramAbs(speedSetting.ToString(), tolerance.ToString());
            // The grip offsets are computed from C1 and A only; C2 is not passed here.
            List<Vector3d> gripMoves = sp.ComputeGripTransformation(c1, a);

            // Correct the target points - current points result in (x = 0, y =0, z = 0) and will move to 4 axies positions (C1 = 0, A = 0, C2 = 0) 
            List<Point3d> correctedPoints = sp.ComputeAbsoluteValuePtsWithWorkOrigin(target, gripMoves, workOrigin);

            // Check rotation limition
            List<string> warnings = sp.CheckRotSpeedLimitAbs(speedSetting, target, c1, a, c2); 


            // The motion lines are composed from the corrected points, not the raw targets, paired
            // by index with the three angle lists.
            List<string> program = txt.CompositeAbs(correctedPoints, c1, a, c2);
            
            // Insert close gripper closed/open command at certain positions. NOTE that this new list does not have the main control commands anymore.
            program = txt.InsertGrip(program, gripClose, gripOpen, gripperDelayTime);

            // Insert the closing/open gripper command into  the main program.
            header.InsertRange(10, program);
            // The custom lines are inserted after the motion block is spliced in at position 10,
            // so that position counts from the template's own start. Doing these two steps the
            // other way round would shift the splice by the number of custom lines. InsertRange
            // throws if the template has fewer than 10 lines.
            header.InsertRange(0,headerCustom);

            // Duration time (minutes) calculation - bulit for each M code.
            Curve c = Curve.CreateInterpolatedCurve(target, 1);
            double length = c == null ? 0 : c.GetLength(); // one target gives no curve
            header = txt.SplitAtC1(header);
            // Length in mm divided by feedrate in mm/min gives minutes: 3000 mm at 1500 mm/min is
            // 2.0. The length comes from the uncorrected targets joined by straight segments
            // (degree 1), not from the corrected points.
            double duration = length / speedSetting;

            // Output 0 is the spliced header after SplitAtC1, not the header template alone.
            DA.SetDataList(0, header); 
            DA.SetDataList(1, warnings);
            DA.SetData(2, duration);

        }
        // All custom codes below
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.writerAbs_S;
            }
        }


        public override Guid ComponentGuid
        {
            get { return new Guid("146D8EA1-0554-47F7-8FA0-38F5AA3C9177"); }
        }
    }
}
