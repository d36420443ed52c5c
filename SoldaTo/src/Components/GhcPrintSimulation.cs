/*
 * Previews a print gantry at one chosen step of a toolpath in the Rhino viewport; it registers no
 * outputs. SolveInstance picks a step from the normalized slider, converts the degree inputs to
 * radians, and passes the assembly parts from Configs to ComputeTransformation. That method moves
 * the X, Y and Z parts by the offset between the step's target and the rotated nozzle tip, and
 * chains the C1, A and C2 rotations onto the rotary parts. The moved parts are cast to meshes and
 * kept in two fields with a polyline of the visited targets. BeforeSolveInstance empties those
 * fields before each solution, and DrawViewportWires draws them.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SoldaTo.Components
{
  public class GhcPrintSimulation : GH_Component
  {
    /// <summary>
    /// Filled by SolveInstance, emptied by BeforeSolveInstance once per solution and read by
    /// DrawViewportWires. SolveInstance appends rather than assigns, so several slider values in
    /// one solution leave the parts of every step here.
    /// </summary>
    private List<Mesh> meshs = new List<Mesh>();
    /// <summary>
    /// Holds the targets from the first step up to the current one. Each SolveInstance replaces it,
    /// so only the last step of a solution is drawn.
    /// </summary>
    private Polyline polyLine = new Polyline();

    /// <summary>
    /// Initializes a new instance of the GhcPrintSimulation class.
    /// </summary>
    public GhcPrintSimulation()
      : base("Print Simulation", "PrintSimulation",
        "simulate print movement",
        "JALNORIO", "5-Simulation")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddPointParameter("TargetPoints", "TargetPts", "All target points", GH_ParamAccess.list);
      // The three angle lists are read in degrees and indexed by the same step as the targets, so
      // each needs at least index plus one entries.
      pManager.AddIntegerParameter("C1", "C1", "C1-axis rotation angles", GH_ParamAccess.list);
      pManager.AddIntegerParameter("A", "A", "A-axis rotation angles", GH_ParamAccess.list);
      pManager.AddIntegerParameter("C2", "C2", "C2-axis rotation angles", GH_ParamAccess.list);
      pManager.AddNumberParameter("Simulation Slider", "Simulation", "Input a normalized slider(0~1) to indicate current target point.", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<Point3d> targets = new List<Point3d>();
      List<int> C1s = new List<int>();
      List<int> As = new List<int>();
      List<int> C2s = new List<int>();
      double slider = Double.NaN;
      DA.GetDataList("TargetPoints", targets);
      DA.GetDataList("C1", C1s);
      DA.GetDataList("A", As);
      DA.GetDataList("C2", C2s);
      DA.GetData("Simulation Slider", ref slider);

      SoldaTo.Classes.Configs configs = new SoldaTo.Classes.Configs();
      // Parts are looked up below by fixed keys, so all eight keys must be present or the
      // dictionary indexer throws KeyNotFoundException.
      Dictionary<string, List<GeometryBase>> assemblyDict = configs.GetRobotAssembly();

      // Maps the slider from 0..1 onto 0..last index and rounds down. With 11 targets, a slider of
      // 0.5 gives 5, 0.99 gives 9.9 and so 9, and only exactly 1 reaches 10. The value is not
      // clamped, so a slider outside 0..1 yields an index outside the list.
      double lastIndex = targets.Count-1;
      double x = map(slider, 0.0, 1.0, 0.0, lastIndex);
      x = Math.Floor(x);
      int index = Convert.ToInt32(x);
      // The nozzle tip in its home pose; ComputeTransformation rotates it before any offset is
      // taken.
      Point3d nozzleTip = SoldaTo.Classes.Configs.GetPrintNozzleTCP();
      Plane C1plane = SoldaTo.Classes.Configs.GetPrintC1();
      Plane Aplane = SoldaTo.Classes.Configs.GetPrintA();
      Plane C2plane = SoldaTo.Classes.Configs.GetPrintC2();
      List <double> C1radians = AngleToRadian(C1s);
      List<double> Aradians = AngleToRadian(As);
      List<double> C2radians = AngleToRadian(C2s);


      // Each part list is transformed in place and returned in the tuple order X, Y, Z, C1, A, C2.
      var movedParts = ComputeTransformation(assemblyDict["Print::X"], assemblyDict["Print::Y"], assemblyDict["Print::Z::Upper"], assemblyDict["Print::Z::Lower"], assemblyDict["Print::C1"], assemblyDict["Print::A"], assemblyDict["Print::C2"], assemblyDict["Print::Nozzle"], index, targets, nozzleTip, C1radians, Aradians, C2radians, C1plane, Aplane, C2plane);
      // The hard cast in convertToMeshs requires every assembly part to be a Mesh.
      List<Mesh> Xgeo = convertToMeshs(movedParts.Item1);
      List<Mesh> Ygeo = convertToMeshs(movedParts.Item2);
      // The Z item holds both the upper and the lower part; the C2 item holds the C2 body and
      // the nozzle.
      List<Mesh> Z = convertToMeshs(movedParts.Item3);
      List<Mesh> C1 = convertToMeshs(movedParts.Item4);
      List<Mesh> A = convertToMeshs(movedParts.Item5);
      List<Mesh> C2 = convertToMeshs(movedParts.Item6);

      meshs.AddRange(Xgeo);
      meshs.AddRange(Ygeo);
      meshs.AddRange(Z);
      meshs.AddRange(C1);
      meshs.AddRange(A);
      meshs.AddRange(C2);

      // GetRange(0, index+1) includes the current target, so index 0 gives a one-point polyline.
      polyLine = new Polyline(targets.GetRange(0, index+1));
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return SoldaTo.Properties.Resources.industrial_robot;
      }
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("401040A8-AD8F-4BF9-86B1-786971EF24EA"); }
    }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      // Each part is shaded in white, and the visited path is drawn after them in green.
      foreach (Mesh mesh in meshs) args.Display.DrawMeshShaded(mesh, new Rhino.Display.DisplayMaterial(System.Drawing.Color.FromArgb(255, 255, 255)));
      args.Display.DrawPolyline(polyLine, System.Drawing.Color.Green);
    }

    protected override void BeforeSolveInstance()
    {
      // Runs once before the solution's SolveInstance calls, so parts from an earlier solution are
      // not drawn again.
      meshs.Clear();
      polyLine.Clear();
    }

    private List<Mesh> convertToMeshs(List<GeometryBase> geos)
    {
      List<Mesh> meshs = new List<Mesh>();
      // Throws InvalidCastException if any item is not a Mesh.
      foreach (GeometryBase mesh in geos) meshs.Add((Mesh)mesh);
      return meshs;
    }

    private List<Brep> convertToBreps(List<GeometryBase> geos)
    {
      List<Brep> breps = new List<Brep>();
      List<Extrusion> extrusions = new List<Extrusion>();
      foreach (GeometryBase geo in geos)
      {
        // Extrusions are collected separately and converted with ToBrep after the loop, so plain
        // Breps come before converted extrusions whatever the input order. Any other type must be
        // a Brep or the cast throws.
        if (geo is Extrusion) extrusions.Add((Extrusion)geo);
        else breps.Add((Brep)geo);
      }
      if (extrusions.Count > 0)
      {
        foreach (Extrusion extru in extrusions) breps.Add(extru.ToBrep());
      }
      return breps;
    }
    private List<double> AngleToRadian(List<int> angles)
    {
      List<double> radians = new List<double>();
      foreach (int angle in angles)
      {
        // Degrees to radians; for example, 90 gives about 1.5708.
        double radian = Rhino.RhinoMath.ToRadians(angle);
        radians.Add(radian);
      }
      return radians;
    }

    public Tuple<List<GeometryBase>, List<GeometryBase>, List<GeometryBase>, List<GeometryBase>, List<GeometryBase>, List<GeometryBase>> ComputeTransformation(List<GeometryBase> x, List<GeometryBase> y, List<GeometryBase> zUpper, List<GeometryBase> zLower, List<GeometryBase> C1, List<GeometryBase> A, List<GeometryBase> C2, List<GeometryBase> nozzle, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> C1radians, List<double> Aradians, List<double> C2radians, Plane C1plane, Plane Aplane, Plane C2plane)
    {
      // Rotates the nozzle tip by A first and then by C1, since the right-hand factor of a Rhino
      // transform product applies first. Each rotation uses its plane's Z axis. The offset from
      // this rotated tip to targets[index] is what moves every part.
      Transform AxisA_t = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
      Transform AxisC1_t = Transform.Rotation(C1radians[index], C1plane.ZAxis, C1plane.Origin);
      Transform tmpComposite = AxisC1_t * AxisA_t;
      // Point3d is a struct, so this changes only this method's copy, which is then passed to each
      // Transform call below.
      nozzleTip.Transform(tmpComposite);
      var Xx = TransformX(x, index, targetPts, nozzleTip);
      var Yy = TransformY(y, index, targetPts, nozzleTip);
      var Z = TransformZ(zUpper,zLower, index, targetPts, nozzleTip);
      var axisC1 = TransformC1(C1, index, targetPts, nozzleTip, C1radians, C1plane);
      var axisA = TransformA(A, index, targetPts, nozzleTip, Aradians, Aplane, C1radians, C1plane);
      var axisC2 = TransformC2(C2, nozzle, index, targetPts, nozzleTip, C2radians, C2plane, Aradians, Aplane, C1radians, C1plane);
      return Tuple.Create(Xx, Yy, Z, axisC1, axisA, axisC2);
    }

    public List<GeometryBase> TransformX(List<GeometryBase> x, int index, List<Point3d> targetPts, Point3d nozzleTip)
    {
      List<GeometryBase> XX = new List<GeometryBase>();
      // Only the X component of the offset moves these parts. For example, target (500,200,100)
      // and rotated tip (100,50,300) give (400,0,0).
      Vector3d xMove = new Vector3d((targetPts[index] - nozzleTip).X, 0.0, 0.0);
      foreach (GeometryBase geo in x)
      {
        Transform xTranslation = Transform.Translation(xMove);
        geo.Transform(xTranslation);
        XX.Add(geo);
      }
      return XX;
    }

    public List<GeometryBase> TransformY(List<GeometryBase> y, int index, List<Point3d> targetPts, Point3d nozzleTip)
    {
      List<GeometryBase> YY = new List<GeometryBase>();
      // The same example gives (400,150,0): these parts follow X and Y but not height.
      Vector3d yMove = new Vector3d((targetPts[index] - nozzleTip).X, (targetPts[index] - nozzleTip).Y, 0.0);
      foreach (GeometryBase geo in y)
      {
        Transform yTranslation = Transform.Translation(yMove);
        geo.Transform(yTranslation);
        YY.Add(geo);
      }
      return YY;
    }

    public List<GeometryBase> TransformZ(List<GeometryBase> zUpper, List<GeometryBase> zLower,int index, List<Point3d> targetPts, Point3d nozzleTip)
    {
      List<GeometryBase> ZZ = new List<GeometryBase>();
      // The upper part gets half the Z offset and the lower part all of it. With offset
      // (400,150,-200), upper moves (400,150,-100) and lower (400,150,-200). Only the first
      // geometry of each list is moved and returned.
      Vector3d zMoveHalf = new Vector3d((targetPts[index] - nozzleTip).X, (targetPts[index] - nozzleTip).Y, (targetPts[index] - nozzleTip).Z / 2.0);
      Vector3d zMove = new Vector3d((targetPts[index] - nozzleTip).X, (targetPts[index] - nozzleTip).Y, (targetPts[index] - nozzleTip).Z);


      Transform zTranslationHalf = Transform.Translation(zMoveHalf);
      Transform zTranslation = Transform.Translation(zMove);

      zUpper[0].Transform(zTranslationHalf);
      zLower[0].Transform(zTranslation);

      ZZ.Add(zUpper[0]);
      ZZ.Add(zLower[0]);

      return ZZ;
    }

    public List<GeometryBase> TransformC1(List<GeometryBase> c1, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> C1radians, Plane C1plane)
    {
      List<GeometryBase> C1 = new List<GeometryBase>();
      // Full offset vector; each part is first rotated by C1 and then translated.
      Vector3d c1Move = targetPts[index] - nozzleTip;
      foreach (GeometryBase geo in c1)
      {
        Transform c1Translation = Transform.Translation(c1Move);
        // This overload turns about the world Z axis through C1plane.Origin, while
        // ComputeTransformation turns the tip about C1plane.ZAxis. The two agree when that axis is
        // world Z.
        Transform axisT = Transform.Rotation(C1radians[index], C1plane.Origin);
        Transform tmpComposite = c1Translation * axisT;
        geo.Transform(tmpComposite);
        C1.Add(geo);
      }
      return C1;
    }

    public List<GeometryBase> TransformA(List<GeometryBase> A, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> Aradians, Plane Aplane, List<double> C1radians, Plane C1plane)
    {
      List<GeometryBase> AA = new List<GeometryBase>();
      Vector3d aMove = targetPts[index] - nozzleTip;
      foreach (GeometryBase geo in A)
      {
        Transform aTranslation = Transform.Translation(aMove);
        Transform axisT1 = Transform.Rotation(C1radians[index], C1plane.Origin);
        Transform axisT2 = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
        // Applied right to left: rotate by A about Aplane's Z axis, then by C1 about world Z
        // through C1plane.Origin, then translate.
        Transform tmpComposite = aTranslation * axisT1 * axisT2;
        geo.Transform(tmpComposite);
        AA.Add(geo);
      }
      return AA;
    }

    public List<GeometryBase> TransformC2(List<GeometryBase> c2, List<GeometryBase> nozzle, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> C2radians, Plane C2plane, List<double> Aradians, Plane Aplane, List<double> C1radians, Plane C1plane)
    {
      List<GeometryBase> C2 = new List<GeometryBase>();
      Vector3d c2Move = targetPts[index] - nozzleTip;
      foreach (GeometryBase geo in c2)
      {
        Transform c2Translation = Transform.Translation(c2Move);
        Transform axisT1 = Transform.Rotation(C1radians[index], C1plane.Origin);
        Transform axisT2 = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
        // C2 turns about world Z through C2plane.Origin and applies to the nozzle only, before A
        // and C1. The body therefore follows A and C1, while the nozzle also turns by C2.
        Transform axisT3 = Transform.Rotation(C2radians[index], C2plane.Origin);
        Transform tmpComposite = c2Translation * axisT1 * axisT2;
        Transform nozzleComposite = c2Translation * axisT1 * axisT2 * axisT3;
        geo.Transform(tmpComposite);
        // The first nozzle geometry is transformed and added inside the loop, once per C2 part.
        // With a single C2 part, the result is the body followed by the nozzle.
        nozzle[0].Transform(nozzleComposite);
        C2.Add(geo);
        C2.Add(nozzle[0]);
      }
      return C2;
    }

    public double map(double s, double a1, double a2, double b1, double b2)
    {
      // Linear remap of s from a1..a2 onto b1..b2, without clamping; for example, s=0.25 from 0..1
      // onto 0..8 gives 2. If a1 equals a2, the expression divides by zero.
      return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
    }

    public List<double> getRadians(List<Point3d> targetPts)
    {
      List<double> radians = new List<double>();
      foreach (Point3d pt in targetPts)
      {
        Vector3d vec = pt - Point3d.Origin;
        // Angle measured in the world XY plane from the Y axis to the direction from the world
        // origin to the point.
        double radian = Vector3d.VectorAngle(Vector3d.YAxis, vec, Plane.WorldXY);
        radians.Add(radian);
      }
      return radians;
    }

    public List<Vector3d> getTangents(List<Point3d> targetPts)
    {
      List<Vector3d> tangents = new List<Vector3d>();
      // Forward differences, point i+1 minus point i, with the last one repeated so the count
      // matches the points. For example, (0,0,0),(1,0,0),(1,2,0) gives (1,0,0),(0,2,0),(0,2,0). At
      // least two points are needed, because tangents[Count-1] is read.
      for (int i = 0; i < targetPts.Count-1; i++)
      {
        Vector3d Forward = targetPts[i + 1] - targetPts[i];
        tangents.Add(Forward);
      }
      tangents.Add(tangents[tangents.Count - 1]);
      return tangents;
    }
  }
}
