/*
 * Turns a toolpath of target points with C1, A and optional C2 rotations into an
 * absolute-coordinate g-code listing, plus rotation-speed warnings and an estimated duration.
 * SolveInstance reads every input by position and checks the selectors. It then builds a header
 * and turns the points and rotations into Cartesian positions relative to a work origin. Movement
 * lines are composed with or without C2. They then pass in turn through optional per-point speeds,
 * hop, wire and layer insertion, and the end option. Finally the header is joined to them and any
 * custom lines are put on top.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SoldaTo.Components
{
  public class GhcPrintWriterAbs : GH_Component
  {
    /// <summary>
    /// Each implementation of GH_Component must provide a public 
    /// constructor without any arguments.
    /// Category represents the Tab in which the component will appear, 
    /// Subcategory the panel. If you use non-existing tab or panel names, 
    /// new tabs/panels will automatically be created.
    /// </summary>
    public GhcPrintWriterAbs()
      : base("Print Writer Absolte", "PrintWriter",
        "Write a functional g-code to operate the 6-axis gantry robot in absolute programming",
        "JALNORIO", "6-Writer")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      // SolveInstance reads inputs by index, so this registration order must match those indices.
      pManager.AddPointParameter("Target points", "TargetPts", "All of the target points. Please flatten the input", GH_ParamAccess.list);
      pManager.AddNumberParameter("C1", "C1", "All C1 values. Please flatten the input", GH_ParamAccess.list);
      pManager.AddNumberParameter("A", "A", "All A values. Please flatten the input", GH_ParamAccess.list);
      pManager.AddNumberParameter("C2", "C2", "All C2 values. Please flatten the input", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Indices of HopStart", "IndicesOfHopStart", "Indices to insert hop start commands", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Indices of HopEnd", "IndicesOfHopEnd", "Indices to insert hop end commands", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Indices of WireON", "IndicesOfWireON", "Indices to activate wire-feeder commands", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Indices of WireOFF", "IndicesOfWireOFF", "Indices to disactivate wire-feeder commands", GH_ParamAccess.list);
      pManager.AddGenericParameter("Indices of NewLayer", "IndicesOfNewLayer", "Indices to insert new layer text", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Print Speed", "RobotSpeed", "The feedrate of the gantry robot in printing. unit:mm/min", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Travel Speed", "TravelSpeed", "The feedrate of the gantry robot in traveling. unit:mm/min", GH_ParamAccess.item);
      pManager.AddNumberParameter("MAI Concrete Pump Speed", "m-PumpSpeed", "The MAI concrete pump speed. unit:liter/min", GH_ParamAccess.item);
      pManager.AddNumberParameter("Additive Pump Speed", "a-PumpSpeed", "The additive pump speed. unit:liter/min", GH_ParamAccess.item);
      pManager.AddNumberParameter("C2 Selector", "C2-Selector", "Optional to activate the C2 rotation", GH_ParamAccess.item);
      pManager.AddPointParameter("Work Origin", "WorkOrigin", "Work Origin", GH_ParamAccess.item);
      pManager.AddIntegerParameter("EndOption", "EndOption", "EndOption", GH_ParamAccess.item);
      pManager.AddTextParameter("Header Customisation", "Header Customisation", "Header Customisation", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Dynamic Print Speeds", "DynamicSpeeds", "Optional to apply dynamic print speed per target point", GH_ParamAccess.list);
      // Only the custom header (16) and dynamic speeds (17) may be left empty; with empty lists,
      // both steps below have no effect.
      pManager[16].Optional = true;
      pManager[17].Optional = true;
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("G-Code", "GCode", "Please save the g-code information to your local PC with the extension (mpf)", GH_ParamAccess.list);
      pManager.AddTextParameter("Warnings", "Warnings", "Warnings", GH_ParamAccess.list);
      pManager.AddNumberParameter("Duration", "Duration", "The program duration in minutes", GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {

      List<Point3d> pts = new List<Point3d>();
      List<double> C1 = new List<double>();
      List<double> A = new List<double>();
      List<double> C2 = new List<double>();
      List<int> hopsStart = new List<int>();
      List<int> hopsEnd = new List<int>();
      List<int> wireON = new List<int>();
      List<int> wireOFF = new List<int>();
      List<SoldaTo.Classes.LayerInfo> layerInfos = new List<SoldaTo.Classes.LayerInfo>();
      Point3d workOrigin = new Point3d(0.0,0.0,0.0);
      // Used only when the matching item input gives no value.
      int printSpeed = 10;
      int travelSpeed = 10;
      double tolerance = 10;
      double mPumpSpeed = double.NaN;
      double aPumpSpeed = double.NaN;
      int mPumpMode = 0;
      double C2Activation = 0.0;
      int EndOption = 0;
      List<string> customHeaderComments = new List<string>();
      List<int> dynamicSpeeds = new List<int>();

      DA.GetDataList(0, pts);
      DA.GetDataList(1, C1);
      DA.GetDataList(2, A);
      DA.GetDataList(3, C2);
      DA.GetDataList(4, hopsStart);
      DA.GetDataList(5, hopsEnd);
      DA.GetDataList(6, wireON);
      DA.GetDataList(7, wireOFF);
      DA.GetDataList(8, layerInfos);
      DA.GetData(9, ref printSpeed);
      DA.GetData(10, ref travelSpeed);
      // No input sets the contour tolerance or the pump mode, so they stay 10 and 0.
      DA.GetData(11, ref mPumpSpeed);
      DA.GetData(12, ref aPumpSpeed);
      DA.GetData(13, ref C2Activation);
      DA.GetData(14, ref workOrigin);
      DA.GetData(15, ref EndOption);
      DA.GetDataList(16, customHeaderComments);
      DA.GetDataList(17, dynamicSpeeds);

      var textReader = new SoldaTo.Classes.TextReader();
      var simpleMath = new SoldaTo.Classes.SimpleMath();

      // mPumpMode is an int compared against padded bounds, so the check admits 0, 1 and 2.
      if (mPumpMode < -0.001 || mPumpMode > 2.001)
        throw new Exception("MAI pump mode selectors must be 0, 1 or 2");
      // C2Activation is a double, so the padded range also admits fractions between 0 and 1. Only
      // exactly 0 or 1 selects a composer below; any other value leaves movementData empty.
      if (C2Activation < -0.001 || C2Activation > 1.001)
        throw new Exception("C2 mode must be either 0 or 1");

      // The doubles are formatted with the invariant culture, so the header always uses a dot as
      // the decimal separator. The two speeds use the default ToString.
      List<string> header = textReader.PrintHeaderAbs(printSpeed.ToString(), travelSpeed.ToString(), tolerance.ToString(CultureInfo.InvariantCulture), mPumpSpeed.ToString(CultureInfo.InvariantCulture), aPumpSpeed.ToString(CultureInfo.InvariantCulture), mPumpMode);

      // The vectors come from the raw C1 and A values, while the rounded copies feed the speed
      // check and the movement lines.
      List<Vector3d> vectors = simpleMath.ComputePrintTransformation(pts, C1, A);
      List<double> C1s = simpleMath.ControlRotDigits(C1, 2);
      List<double> As = simpleMath.ControlRotDigits(A, 2);
      List<double> C2s = simpleMath.ControlRotDigits(C2, 2);
      List<Point3d> cartesians = simpleMath.ComputeAbsoluteValuePtsWithWorkOrigin(pts, vectors, workOrigin);
      List<string> warning = simpleMath.CheckRotSpeedLimitAbs(printSpeed, pts, C1s, As, C2s);

      List<string> movementData = new List<string>();
      if (C2Activation == 0)
        movementData = textReader.CompositeNoC2(cartesians, C1s, As);
      else if (C2Activation == 1)
        movementData = textReader.Composite(cartesians, C1s, As, C2s);
      // Per-point speeds apply only when more than two values are given, so one or two are
      // ignored. A count that differs from the target count raises an error message, but the
      // g-code is still built without them.
      if (dynamicSpeeds.Count > 2)
      {
        if (dynamicSpeeds.Count != pts.Count)
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data lengths are required to be the same for dynamic speeds and target points");
        else
        {
          movementData = textReader.CompositeDynamicSpeed(movementData, dynamicSpeeds);
        }
      }

      // Hop, wire and layer commands are inserted into the composed lines after any dynamic
      // speeds, then the end option is added. InsertPrintBody then joins the header with this
      // body.
      movementData = textReader.InsertHopper(movementData, hopsStart, hopsEnd, wireON, wireOFF, layerInfos, printSpeed);
      movementData = textReader.InsertEndOption(movementData, EndOption);

      List<string> gCode = textReader.InsertPrintBody(header,movementData);
      // Custom lines go in at index 0 in their given order, ahead of the generated header.
      gCode.InsertRange(0, customHeaderComments);


      var curve = Curve.CreateInterpolatedCurve(pts, 3);
      var length = curve == null ? 0 : curve.GetLength(); // one target gives no curve
      // Duration in minutes is the length of the degree-3 interpolated curve divided by the print
      // speed; for example, 3000 mm at 1500 mm/min gives 2. Travel speed is not used. A print
      // speed of 0 gives infinity, or NaN when the length is also 0, under double division.
      var printTime = (length / printSpeed);

      DA.SetDataList(0, gCode);
      DA.SetDataList(1, warning);
      DA.SetData(2, printTime);

    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return SoldaTo.Properties.Resources.writerAbs_02;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("E1BC2908-CD64-437B-AD24-339A268C4D3A"); }
    }
  }
}
