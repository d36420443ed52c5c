using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;

using SoldaTo.Classes;


// In order to load the result of this wizard, you will also need to
// add the output bin/ folder of this project to the list of loaded
// folder in Grasshopper.
// You can use the _GrasshopperDeveloperSettings Rhino command for that.

namespace SoldaTo.Components
{
    /// <summary>
    /// Grasshopper component that turns target points and C1, A and C2 angles into an incremental
    /// program, with hop, wire and layer commands inserted by index and a duration estimate.
    /// </summary>
    public class GhcPrintWriterInc : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcPrintWriterInc()
          : base("Print Writer Incremental",
            "PrintWriter",
            "Write a functional g-code to operate the 6-axis gantry robot in incremental programming",
            "JALNORIO", "6-Writer")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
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
            // Dynamic speeds only apply when more than two values are supplied and the count
            // equals the target point count.
            pManager.AddIntegerParameter("Dynamic Print Speeds", "DynamicSpeeds", "Optional to apply dynamic print speed per target point", GH_ParamAccess.list);


            // Indices 16 (header lines) and 17 (dynamic speeds) are the only optional inputs, so
            // these indices must follow the registration order above if inputs are added or moved.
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
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //----------------input declaration starts here----------------------------//
            List<Point3d> targetPts = new List<Point3d>();
            List<double> C1 = new List<double>();
            List<double> A = new List<double>();
            List<double> C2 = new List<double>();


            List<int> indicesOfHopStart = new List<int>();
            List<int> indicesOfHopEnd = new List<int>();
            List<int> indicesOfWireON = new List<int>();
            List<int> indicesOfWireOFF = new List<int>();
            List<LayerInfo> newLayerList = new List<LayerInfo>();

            //initialise the input for unit conversion
            Point3d workOrigin = new Point3d(0, 0, 0);
            int robotSpeed = 10;
            int travelSpeed = 10;
            double tolerance = 10;
            // NaN is kept when nothing is connected, and it is then written into the header as
            // text through ToString.
            double m_pumpSpeed = double.NaN;
            double a_pumpSpeed = double.NaN;
            int endOption = 0;
            double c2Mode = 0;
            // Nothing assigns this, so the header is always built with mode 0, and the range check
            // below always passes.
            int MAIPumpModeSelector = 0;
            List<string> parameterDeclaration = new List<string>();
            List<int> dynamicSpeeds = new List<int>();

            DA.GetDataList(0, targetPts);
            DA.GetDataList(1, C1);
            DA.GetDataList(2, A);
            DA.GetDataList(3, C2);

            DA.GetDataList(4, indicesOfHopStart);
            DA.GetDataList(5, indicesOfHopEnd);
            DA.GetDataList(6, indicesOfWireON);
            DA.GetDataList(7, indicesOfWireOFF);
            DA.GetDataList(8, newLayerList);

            DA.GetData(9, ref robotSpeed);
            DA.GetData(10, ref travelSpeed);
            DA.GetData(11, ref m_pumpSpeed);
            DA.GetData(12, ref a_pumpSpeed);
            // No input sets the tolerance, so the header's CTOL is always 10.
            DA.GetData(13, ref c2Mode);

            DA.GetData(14, ref workOrigin);
            DA.GetData(15, ref endOption);
            DA.GetDataList(16, parameterDeclaration);
            DA.GetDataList(17, dynamicSpeeds);




            //----------------input declaration ends here----------------------------//

            //initialise all the classes
            TextReader reader = new TextReader();
            SimpleMath math = new SimpleMath();

            // Each mode is checked against a small tolerance around its range, so values just
            // outside the range, such as -0.0005, are still accepted.
            if (MAIPumpModeSelector < -0.001 || MAIPumpModeSelector > 2.001)
                throw new Exception("MAI pump mode selectors must be 0, 1 or 2");
            if (c2Mode < -0.001 || c2Mode > 1.001)
                throw new Exception("C2 mode must be either 0 or 1");


            var headerText = reader.PrintHeaderInc(robotSpeed.ToString(), travelSpeed.ToString(), tolerance.ToString(CultureInfo.InvariantCulture), m_pumpSpeed.ToString(CultureInfo.InvariantCulture), a_pumpSpeed.ToString(CultureInfo.InvariantCulture), MAIPumpModeSelector);
            // The transformation is computed from the absolute angles, before they are turned into
            // increments below.
            var transformation = math.ComputePrintTransformation(targetPts, C1, A);
            //the following steps convert them in a incremental matrix
            List<Point3d> xyzPts = math.ComputeIncrementalValuePts(targetPts, transformation, workOrigin);

            // Only the first item of each tuple, the incremental values, is used here.
            List<double> c1Rots = math.ComputeIncrementalValueRots(C1).Item1;
            List<double> aRots = math.ComputeIncrementalValueRots(A).Item1;
            List<double> c2Rots = math.ComputeIncrementalValueRots(C2).Item1;

            // The speed check uses the incremental rotations, so it has to run after the
            // conversion.
            List<string> rotationSpeedLimitWarning = math.CheckRotSpeedLimit(robotSpeed, targetPts, c1Rots, aRots, c2Rots);


            //convert the mxyzabc matrix to g-code
            List<string> targetG = new List<string>();

            // If c2Mode is between 0 and 1 but neither value, for example 0.5, neither branch
            // runs, and targetG stays empty.
            if (c2Mode == 0)
                targetG = reader.CompositeNoC2(xyzPts, c1Rots, aRots);
            else if (c2Mode == 1)
                targetG = reader.Composite(xyzPts, c1Rots, aRots, c2Rots);

            //incremental
            if (dynamicSpeeds.Count > 2)
            {
                // A length mismatch only raises an error on the component, and the code is still
                // produced without dynamic speeds.
                if (dynamicSpeeds.Count != targetPts.Count)
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                           "Data lengths are required to be the same for dynamic speeds and target points");
                else
                {
                    targetG = reader.CompositeDynamicSpeed(targetG, dynamicSpeeds);
                }
            }

            // Hop, wire and layer commands are inserted by index into the per-point lines, so no
            // line may be added or removed before this step or the indices shift.
            targetG = reader.InsertHopper(targetG, indicesOfHopStart, indicesOfHopEnd, indicesOfWireON, indicesOfWireOFF, newLayerList, robotSpeed);
            targetG = reader.InsertEndOption(targetG, endOption);
            List<string> gStrings = reader.InsertPrintBody(headerText, targetG);
            // Custom header lines go in ahead of the generated header, at the very start of the output.
            gStrings.InsertRange(0, parameterDeclaration);


            // The cubic interpolated curve through the points only approximates the length of the
            // path the machine actually travels.
            Curve printPathCurve = Curve.CreateInterpolatedCurve(targetPts, 3);
            double printPathLength = printPathCurve == null ? 0 : printPathCurve.GetLength(); //in mm; one target gives no curve
            // The feed rate is in mm/min, so mm / (mm/min) gives minutes, for example a 3000 mm
            // path at 1500 mm/min takes 2 min. Travel moves and hops are not counted.
            double printDuration = printPathLength / robotSpeed; //in mins


            DA.SetDataList(0, gStrings);
            // The Warnings output carries only the rotation speed warnings.
            DA.SetDataList(1, rotationSpeedLimitWarning);
            DA.SetData(2, printDuration);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.writer;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved component instances by this GUID.
            get { return new Guid("13A6B07D-2CC7-4C32-83E6-3492EF0B938B"); }
        }
    }
}
