/*
 * Turns a flattened grip toolpath into absolute-coordinate G-code for the 6-axis gantry, and
 * reports warnings and an estimated run time. TextReader builds the program template, while
 * SimpleMath converts the targets to absolute positions using the C1 and A values and the grip and
 * print origins. The motion lines are composed, grip commands and G54/G55 lines are inserted into
 * them, and the block is spliced into the template. The headers are then put at the front and the
 * whole list passes through SplitAtC1. The duration is the length of the path through the targets
 * divided by the travel speed.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Grasshopper;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using SoldaTo.Classes;

namespace SoldaTo.Components
{   
    public class GhcGripWriterAbs : GH_Component
    {   
        public GhcGripWriterAbs()
          : base("Grip Writer Absolute", "GripWriterAbs",
              "Write a functional g-code to operate the 6-axis gantry robot in absolute programming",
              "JALNORIO", "6-Writer")
        {
        }

        /// <summary>
        /// SolveInstance reads these inputs by position, so this order must stay fixed; only the
        /// header list at position 10 is optional.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Target points", "TargetPts", "All target points. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "All C1 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All A values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All C2 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripCloseIndices", "GripClose", "Indices to insert GRIPPER_CLOSE command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripOpenIndices", "GripOpen", "Indices to insert GRIPPER_OPEN command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("DelayTime", "DelayTime", "Input an integer to delay gripper to open/close. unit:sec", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Travel Speed", "TravelSpeed", "The feedrate of the gantry robot in traveling. unit:mm/min",GH_ParamAccess.item);
            pManager.AddPointParameter("GripOrigin", "GripOrigin", "GripOrigin", GH_ParamAccess.item);
            pManager.AddPointParameter("PrintOrigin", "PrintOrigin", "PrintOrigin", GH_ParamAccess.item);
            pManager.AddTextParameter("Header Customisation", "Header Customisation", "Header Customisation", GH_ParamAccess.list);

            pManager[10].Optional = true;

        }

        /// <summary>
        /// Duration is the path length divided by a speed in mm/min, so it comes out in minutes
        /// when the model is in millimetres.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "GCode", "Please save the g-code information to your local PC with the extension (mpf)", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "Warnings", "Warnings", GH_ParamAccess.list);
            pManager.AddNumberParameter("Duration", "Duration", "The program duration in minutes", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {   
            List<Point3d> targetPts = new List<Point3d>() { };
            List<double> C1s = new List<double>() { };
            List<double> As = new List<double>() { };
            List<double> C2s = new List<double>() { };
            List<int> GripClose_Indices = new List<int>() { };
            List<int> GripOpen_Indices = new List<int>() { };
            int delayTime = 0;
            Point3d gripOrigin = new Point3d(0, 0, 0);
            Point3d printOrigin = new Point3d(0, 0, 0);
            int travelSpeed = 10;

            List<string> headers = new List<string>() { };

            DA.GetDataList(0, targetPts);
            DA.GetDataList(1, C1s);
            DA.GetDataList(2, As);
            DA.GetDataList(3, C2s);
            DA.GetDataList(4, GripClose_Indices);
            DA.GetDataList(5, GripOpen_Indices);
            DA.GetData(6, ref delayTime);
            DA.GetData(7, ref travelSpeed);
            DA.GetData(8,ref gripOrigin);
            DA.GetData(9, ref printOrigin);
            DA.GetDataList(10, headers);


            // A negative delay throws and stops the solve before any output is set; a delay of
            // zero is accepted.
            if (delayTime < 0)
                throw new Exception("Delay time cannot be negative numbers");

            var textreader = new TextReader();
            var simpleMath = new SimpleMath();
            // Passed to the template as the string "10", alongside the travel speed.
            double tolerance = 10;
            List<string> g_codes = textreader.GripProgramAbs(travelSpeed.ToString(), tolerance.ToString());
            // The C1 and A values produce the translation that the next call applies together with
            // both origins.
            var translationInfo = simpleMath.ComputeGripTransformation(C1s, As);
            var absolutePts = simpleMath.ComputeAbsoluteValuePtsWithGripPrintOrigin(targetPts, translationInfo, printOrigin, gripOrigin);
            // Warnings are computed from the raw targets and angles, not from the absolute points.
            var outputWarning = simpleMath.CheckRotSpeedLimitAbs(travelSpeed, targetPts, C1s, As, C2s);
            var pts_composite_str = textreader.CompositeAbs(absolutePts, C1s, As, C2s);

           // Each pass returns a new list that replaces the composed lines, so grip commands are
           // placed before the G54/G55 pass runs.
           pts_composite_str = textreader.InsertGrip(pts_composite_str, GripClose_Indices, GripOpen_Indices, delayTime);
           pts_composite_str = textreader.InsertGripG54G55(pts_composite_str);
           // The motion block goes in at template position 10 before the headers are prepended, so
           // that position counts template lines only.
           g_codes.InsertRange(10, pts_composite_str);
           g_codes.InsertRange(0, headers);

            // Degree 1 makes the curve a polyline through the targets, so its length is the
            // straight travel distance; targets at 0, 300 and 700 along X give 700.
            var nurbsCurve = Curve.CreateInterpolatedCurve(targetPts, 1);
            var curveLength = nurbsCurve == null ? 0 : nurbsCurve.GetLength(); // one target gives no curve
            // Splitting runs after the headers are added, so the header lines also pass through
            // SplitAtC1.
            g_codes = textreader.SplitAtC1(g_codes);
            // The integer speed is promoted to double; 1500 mm of path at 750 mm/min gives 2
            // minutes.
            var duration = curveLength / travelSpeed;


            DA.SetDataList(0, g_codes);
            DA.SetDataList(1, outputWarning);
            DA.SetData(2, duration);
        }

        protected override Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.writerAbs_02;
            }
        }
        
        public override Guid ComponentGuid
        {
            get { return new Guid("1FF8CB7C-60E4-45B9-AF82-E215C217A0BC"); }
        }
    }
}
