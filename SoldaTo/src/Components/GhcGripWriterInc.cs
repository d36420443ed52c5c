/*
 * Turns target points and three rotation lists into a g-code program for the gantry robot using
 * incremental moves. SolveInstance reads the inputs, and SimpleMath converts them to incremental
 * values: the points relative to the work origin, with a transformation built from the C1 and A
 * values, and each rotation list on its own. TextReader then composes the motion lines, inserts
 * grip commands at the given indices and splices the result into a header template. Custom header
 * lines are placed first and the result goes through SplitAtC1. A duration estimate divides the
 * path length by the feedrate.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using SoldaTo.Classes;

namespace SoldaTo.Components
{
    public class GhcGripWriterInc : GH_Component
    {
        public GhcGripWriterInc() : base("Grip Writer Incremental", "GripWriter", "Write a functional g-code to operate the 6-axis gantry robot in incremental programming", "JALNORIO", "6-PrintWriter") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Target points", "TargetPts", "All of the target points. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "All C1 values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All A values. Please flatten the input", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All C2 values. Please flatten the input", GH_ParamAccess.list);
            // These are list indices passed to InsertGrip together with the composed lines; the
            // GripOff indices on the next input go the same way.
            pManager.AddIntegerParameter("Indices of GripOn", "IndicesOfGripOn", "Indices to insert GRIP_ON command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices of GripOff", "IndicesOfGripOff", "Indices to insert GRIP_FF command", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Travel Speed", "TravelSpeed", "The feedrate of the gantry robot in traveling. unit:mm/min", GH_ParamAccess.item);
            pManager.AddPointParameter("Work Origin", "WorkOrigin", "Work Origin", GH_ParamAccess.item);
            pManager.AddTextParameter("Header Customisation", "Header Customisation", "Header Customisation", GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "GCode", "Please save the g-code information to your local PC with the extension (mpf)", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "Warnings", "Warnings", GH_ParamAccess.list);
            pManager.AddNumberParameter("Duration", "Duration", "The program duration in minutes", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pts = new List<Point3d>();
            List<double> C1s = new List<double>();
            List<double> As = new List<double>();
            List<double> C2s = new List<double>();
            List<int> onIndex = new List<int>();
            List<int> offIndex = new List<int>();
            Point3d origin = new Point3d(0, 0, 0);
            // This default and the zero origin below are kept only when the matching input
            // supplies nothing.
            int robotSpeed = 10;
            List<string> headerCustomization = new List<string>();
            List<string> warnings = new List<string>();


            DA.GetDataList(0, pts);
            DA.GetDataList(1, C1s);
            DA.GetDataList(2, As);
            DA.GetDataList(3, C2s);
            DA.GetDataList(4, onIndex);
            DA.GetDataList(5, offIndex);
            DA.GetData(6, ref robotSpeed);
            DA.GetData(7, ref origin);
            DA.GetDataList(8, headerCustomization);



            TextReader textR = new TextReader();
            SimpleMath mathUtil = new SimpleMath();
            // The tolerance goes into the header template as text, next to the feedrate.
            double tolerance = 10;

            List<string> header = textR.GripProgramInc(robotSpeed.ToString(), tolerance.ToString());

            // The transformation is built from the absolute C1 and A values, not the incremental
            // ones computed below.
            List<Point3d> incPts = mathUtil.ComputeIncrementalValuePts(pts, mathUtil.ComputeGripTransformation(C1s, As), origin);

            // Only Item1 of the returned tuple is used, and each axis is converted on its own.
            List<double> rotationsC1 = mathUtil.ComputeIncrementalValueRots(C1s).Item1;
            List<double> rotationsA = mathUtil.ComputeIncrementalValueRots(As).Item1;
            List<double> rotationsC2 = mathUtil.ComputeIncrementalValueRots(C2s).Item1;
            // The speed check gets the absolute points but the incremental rotations.
            warnings = mathUtil.CheckRotSpeedLimit(robotSpeed,pts, rotationsC1, rotationsA, rotationsC2);



            List<string> codes = textR.Composite(incPts, rotationsC1, rotationsA, rotationsC2);
            codes = textR.InsertGrip(codes, onIndex, offIndex, 0);

            // The first composed line goes to template index 7 and the rest to index 10. Positions
            // 8 and 9 are counted after this insert, so their template lines stay between the two
            // parts.
            header.Insert(7, codes[0]);
            codes.RemoveAt(0);

            header.InsertRange(10, codes);
            // The custom lines are inserted last so they end up ahead of the whole template
            // without moving the indices 7 and 10 used above.
            header.InsertRange(0, headerCustomization);

            // length of the printing path

            Curve curve = Curve.CreateInterpolatedCurve(pts,1);
            // A degree-1 interpolated curve is the polyline through the absolute targets, so the
            // length is the sum of its straight segments.
            double length = curve == null ? 0 : curve.GetLength(); // one target gives no curve

            header = textR.SplitAtC1(header);


            // Dividing millimetres by mm/min gives minutes: a 3000 mm path at 1500 gives 2. A
            // feedrate of 0 gives infinity, or NaN when the length is also 0.
            double duration = length / robotSpeed;

            DA.SetDataList(0, header);
            DA.SetDataList(1, warnings);
            DA.SetData(2, duration);





        }    
        protected override System.Drawing.Bitmap Icon => Properties.Resources.writer;
        public override Guid ComponentGuid => new Guid("E665E893-9192-4177-80DD-07191205ACCE");
    }
}
