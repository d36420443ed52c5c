/*
 * Builds a one-pose preview of the grip head along a toolpath from target points, per-point C1, A
 * and C2 angles in degrees, and gripper close/open indices. SolveInstance first densifies the path
 * so that no step exceeds 15 units, carrying each start point's angles forward and shifting the
 * grip indices to match, then derives a 0/1 grip state per point. A slider picks one point, and
 * ComputeTransformation moves the gantry parts supplied by Configs to that pose, each Transform*
 * method applying its part's own translation and chain of rotations. The resulting meshes and the
 * path walked so far are kept in two fields that BeforeSolveInstance clears and DrawViewportWires
 * draws.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using SoldaTo.Classes;

namespace SoldaTo.Components
{   
    public class GhcGripSimulation : GH_Component
    {   
        /// <summary>
        /// Every mesh output by the latest solve, drawn shaded by DrawViewportWires;
        /// BeforeSolveInstance empties it so that meshes from earlier solves do not pile up.
        /// </summary>
        List<Mesh> meshs = new List<Mesh>();
        /// <summary>
        /// Path from the first densified target up to the selected one, drawn in green as the
        /// travelled portion.
        /// </summary>
        Polyline polyLine = new Polyline();
        
        public GhcGripSimulation()
          : base("Grip Simulation", "GripSimulation",
              "Simulate grip movement",
              "JALNORIO", "5-Simulation")
        {   
        }

        /// <summary>
        /// SolveInstance reads these inputs by name, and pManager[4] and pManager[5] below refer to
        /// the two grip index lists by position. The C1, A and C2 lists need at least as many items
        /// as TargetPoints, because the densify loop indexes them by point index.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("TargetPoints", "TargetPts", "All target points",GH_ParamAccess.list);
            pManager.AddIntegerParameter("C1", "C1", "C1-axis rotation angles", GH_ParamAccess.list);
            pManager.AddIntegerParameter("A", "A", "A-axis rotation angles", GH_ParamAccess.list);
            pManager.AddIntegerParameter("C2", "C2", "C2-axis rotation angles", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripClose", "GripClose", "GripClose Indices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GripOpen", "GripOpen", "GripOpen Indices", GH_ParamAccess.list);
            pManager.AddNumberParameter("Simulation Slider", "Simulation", "Input a normalized slider(0~1) to indicate current target point.", GH_ParamAccess.item);
       
            // With no grip indices every point gets state 0, so the C2 part is always drawn from
            // its C2::Off geometry.
            pManager[4].Optional = true;
            pManager[5].Optional = true;

        }

        /// <summary>
        /// One list per moving part, filled in the same order as the tuple that
        /// ComputeTransformation returns; the Z output holds both the upper and the lower Z part.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("X", "X", "X", GH_ParamAccess.list);
            pManager.AddMeshParameter("Y", "Y", "Y", GH_ParamAccess.list);
            pManager.AddMeshParameter("Z", "Z", "Z", GH_ParamAccess.list);
            pManager.AddMeshParameter("C1", "C1", "C1", GH_ParamAccess.list);
            pManager.AddMeshParameter("A", "A", "A", GH_ParamAccess.list);
            pManager.AddMeshParameter("C2", "C2", "C2", GH_ParamAccess.list);
        }

        /// <summary>
        /// All work happens in one pass; the meshs field is only appended to and polyLine only
        /// replaced, relying on BeforeSolveInstance having cleared them first.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> targetPts_untranslated = new List<Point3d>() { };
            List<int> C1_untranslated = new List<int>() { };
            List<int> A_untranslated = new List<int>() { };
            List<int> C2_untranslated = new List<int>() { };
            List<int> GripClose_untranslated = new List<int>() { };
            List<int> GripOpen_untranslated = new List<int>() { };
            double sliderValue = double.NaN;

            DA.GetDataList("TargetPoints", targetPts_untranslated);
            DA.GetDataList("C1", C1_untranslated);
            DA.GetDataList("A", A_untranslated);
            DA.GetDataList("C2", C2_untranslated);
            DA.GetDataList("GripClose", GripClose_untranslated);
            DA.GetDataList("GripOpen", GripOpen_untranslated);
            DA.GetData("Simulation Slider", ref sliderValue);

           
            // Maximum spacing between preview points in model units: a segment of length 47 gives
            // segmentCount 3, so 2 extra points are inserted at one third and two thirds of the
            // way.
            var nozzleStep = 15;
            var targetPts = new List<Point3d>() { };
            var C1 = new List<int>() { };
            var A = new List<int>() { };
            var C2 = new List<int>() { };
            // The lists are copied so that shifted indices can be written here while the
            // comparisons keep using the original values in GripClose_untranslated.
            var GripClose = new List<int>(GripClose_untranslated);
            var GripOpen = new List<int>(GripOpen_untranslated);
            // Number of points inserted for each segment longer than nozzleStep, in path order;
            // its running total is the shift applied to grip indices that lie further along the
            // path.
            var insertedCounts = new List<int>() { };

            // Each pass adds an original point and the points inserted after it; the final point
            // is appended once after the loop.
            for (int i = 0; i < targetPts_untranslated.Count - 1; i++)
            {
                
                targetPts.Add(targetPts_untranslated[i]);
                C1.Add(C1_untranslated[i]);
                A.Add(A_untranslated[i]);
                C2.Add(C2_untranslated[i]);

                // The gap to the next original point decides whether points go between them and
                // how many.
                double distance = targetPts_untranslated[i].DistanceTo(targetPts_untranslated[i + 1]);
                Vector3d translate = Vector3d.Zero;
                if (distance > nozzleStep)
                {
                    // segmentCount-1 interior points are inserted; a distance between 15 and 30
                    // gives segmentCount 1 and inserts none.
                    int segmentCount = (int)(distance / nozzleStep);
                    insertedCounts.Add(segmentCount - 1);
                    // tangentDivided is one step along the segment, and translate accumulates it,
                    // so the j-th inserted point sits j+1 steps from the start point; the end
                    // point itself is added by the next pass or after the loop.
                    var tangent = targetPts_untranslated[i + 1] - targetPts_untranslated[i];
                    var tangentDivided = tangent / segmentCount;
                    for (int j = 0; j < segmentCount-1 ; j++)
                    {
                        translate = translate + tangentDivided;
                        targetPts.Add(targetPts_untranslated[i] + translate);
                        // Inserted points reuse the start point's angles, so the axes hold still
                        // across a subdivided segment.
                        C1.Add(C1_untranslated[i]);
                        A.Add(A_untranslated[i]);
                        C2.Add(C2_untranslated[i]);
                    }
                    // Only indices beyond i are shifted, because point i sits before the new
                    // points. Example: close index 3 with 2 points inserted after point 0 becomes
                    // 5; if 1 more point is later inserted after point 2, it is recomputed from 3
                    // as 3 + 2 + 1 = 6.
                    for (int j = 0; j < GripClose_untranslated.Count; j++)
                    {
                        if(GripClose_untranslated[j] > i)
                        {
                            var closes = GripClose_untranslated[j];
                            int counting = 0;
                            // Sums every insertion so far, including the current segment's, and
                            // adds the total to the untranslated index, so each recomputation
                            // replaces the earlier shift instead of stacking on it.
                            for(int k = 0; k < insertedCounts.Count; k++)
                            {
                                counting += insertedCounts[k];

                            }
                            GripClose[j] = closes + counting;
                            
                        }
                    }
                    // Open indices are shifted by the same rule as the close indices.
                    for (int j = 0; j < GripOpen_untranslated.Count; j++)
                    {
                        if(GripOpen_untranslated[j] > i)
                        {
                            var opens = GripOpen_untranslated[j];
                            int counting = 0;
                            for (int k = 0; k < insertedCounts.Count; k++)
                            {
                                counting += insertedCounts[k];
                            }
                            GripOpen[j] = opens + counting;
                        }
                    }
                }
            }
            // Appends the last original point once, together with its angles.
            int last = targetPts_untranslated.Count - 1;
            // Guards an empty TargetPoints list, for which the loop above ran no passes.
            if (last >= 0)
            {
                targetPts.Add(targetPts_untranslated[last]);
                C1.Add(C1_untranslated[last]);
                A.Add(A_untranslated[last]);
                C2.Add(C2_untranslated[last]);
            }
            // One entry per densified point: 1 while the gripper is closed and 0 while it is open.
            // TransformC2 reads it to choose between the C2::On and C2::Off geometry.
            List<int> gripStates = new List<int>() { };
             
            for (int i = 0; i < targetPts.Count; i++)
            {
               
                
                // The first point has no earlier state to inherit, so it starts open unless one of
                // the lists names it.
                if(i == 0 && !GripClose.Contains(0) && !GripOpen.Contains(0))          
                {
                    gripStates.Add(0);       
                }
                
                else
                {
                    // An index in both lists counts as close. Example: close {2} and open {5} over
                    // seven points give 0, 0, 1, 1, 1, 0, 0.
                    if (GripClose.Contains(i))
                        gripStates.Add(1);
                    else if (GripOpen.Contains(i))
                        gripStates.Add(0);
                     
                      // Unlisted points inherit the last state; gripStates already holds an entry
                      // here, because point 0 is always handled by one of the branches above.
                      if (!GripClose.Contains(i) && !GripOpen.Contains(i))
                    {
                        int previousState = gripStates[gripStates.Count - 1];
                         gripStates.Add(previousState);
                       
                    }
                        
                }
                     
                
            }
            
            // Configs supplies the part geometry by key, along with the grip TCP and the C1, A and
            // C2 planes used to pose the parts.
            var configs = new Configs();
            var robotAssembly = configs.GetRobotAssembly();
            var lastIndex = (targetPts.Count-1);
            // The 0 to 1 slider is scaled onto the point indices and floored. With 11 points
            // (lastIndex 10), a value of 0.55 gives 5.5 and then index 5, while a value of 1
            // reaches the last point.
            double mapping = map(sliderValue, 0, 1, 0, lastIndex);
             mapping = Math.Floor(mapping);
            int index = Convert.ToInt32(mapping);

            var gripTCP = Configs.GetGripTCP();
            var gripC1Plane = Configs.GetGripC1();
            var gripAPlane = Configs.GetGripA();
            var gripC2Plane = Configs.GetGripC2();

            // Angles arrive as integer degrees and are turned into radians for Rhino's rotation
            // transforms.
            var C1radians = AngleToRadian(C1);
            var Aradians = AngleToRadian(A);
            var C2radians = AngleToRadian(C2);
            // Every part is posed at the same index, so all six outputs show one snapshot of the
            // machine.
            var transformations = ComputeTransformation(robotAssembly["Grip::X"], robotAssembly["Grip::Y"], robotAssembly["Grip::Z::Upper"], robotAssembly["Grip::Z::Lower"], robotAssembly["Grip::C1"], robotAssembly["Grip::A"], robotAssembly["Grip::C2::On"], robotAssembly["Grip::C2::Off"], index, targetPts, gripTCP, C1radians, Aradians, C2radians, gripC1Plane, gripAPlane, gripC2Plane, gripStates);

            var xMeshes = convertToMeshs(transformations.Item1);
            var yMeshes = convertToMeshs(transformations.Item2);
            var zMeshes = convertToMeshs(transformations.Item3);
            var c1Meshes = convertToMeshs(transformations.Item4);
            var aMeshes = convertToMeshs(transformations.Item5);
            var c2Meshes = convertToMeshs(transformations.Item6);


            // The preview field receives the same mesh objects that are sent to the outputs.
            meshs.AddRange(xMeshes);
            meshs.AddRange(yMeshes);
            meshs.AddRange(zMeshes);
            meshs.AddRange(c1Meshes);
            meshs.AddRange(aMeshes);
            meshs.AddRange(c2Meshes);

            // Takes points 0 through index inclusive, so the green polyline ends at the previewed
            // pose.
            polyLine = new Polyline(targetPts.GetRange(0, index+1));


            DA.SetDataList(0, xMeshes);
            DA.SetDataList(1, yMeshes);
            DA.SetDataList(2, zMeshes);
            DA.SetDataList(3, c1Meshes);
            DA.SetDataList(4, aMeshes);
            DA.SetDataList(5, c2Meshes);
        }

        protected override Bitmap Icon
        {
            get
            {
                return SoldaTo.Properties.Resources.clamp;
            }
        }
        
        public override Guid ComponentGuid
        {
            get { return new Guid("49E239CA-C3E1-4387-85EE-12F83A1AE1B9"); }
        }

        /// <summary>
        /// Draws each stored mesh shaded in white, plus the travelled path; both come from the last
        /// SolveInstance.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (Mesh c in meshs)
            {
                args.Display.DrawMeshShaded(c, new Rhino.Display.DisplayMaterial(Color.FromArgb(255, 255, 255)));
            }
            args.Display.DrawPolyline(polyLine, Color.Green);
        }

        /// <summary>
        /// Grasshopper calls this before each solve, so the preview holds only the current pose.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            meshs.Clear();
            polyLine.Clear();
        }

        /// <summary>
        /// Casts each item to Mesh; an assembly item that is not a Mesh would throw
        /// InvalidCastException.
        /// </summary>
        private List<Mesh> convertToMeshs(List<GeometryBase> geos)
        {
            List<Mesh> meshs = new List<Mesh>();

            foreach (GeometryBase item in geos)
                meshs.Add((Mesh)item);
            return meshs;
        }

        /// <summary>
        /// Converts each angle with RhinoMath.ToRadians and keeps the order, so index i still
        /// matches target point i.
        /// </summary>
        private List<double> AngleToRadian(List<int> angles)
        {
            List<double> values = new List<double>();
            foreach (var item in angles)
            {
                var radians = RhinoMath.ToRadians(item);
                values.Add(radians);
            }
            return values;
        }

        /// <summary>
        /// Poses the grip geometry for the point at index and returns the X, Y, Z, C1, A and C2
        /// parts in that order. The Transform* methods change the given GeometryBase objects in
        /// place and return those same objects.
        /// </summary>
        public Tuple<List<GeometryBase>,List<GeometryBase>,List<GeometryBase>,List<GeometryBase>,List<GeometryBase>, List<GeometryBase>> ComputeTransformation(List<GeometryBase> x, List<GeometryBase> y, List<GeometryBase> zUpper, List<GeometryBase> zLower, List<GeometryBase> C1, List<GeometryBase> A, List<GeometryBase> C2ON, List<GeometryBase> C2OFF, int index, List<Point3d> targetPts, Point3d gripTip, List<double> C1radians, List<double> Aradians, List<double> C2radians, Plane C1plane, Plane Aplane, Plane C2plane, List<int> gripStates)
        {   
            // In a Rhino Transform product the right operand applies first, so transAtoC1 rotates
            // by A about the A plane's Z axis and then by C1 about the C1 plane's Z axis.
            var rotationA = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
            var rotationC1 = Transform.Rotation(C1radians[index], C1plane.ZAxis, C1plane.Origin);
            var transAtoC1 = rotationC1 * rotationA;
            // gripTip is a struct, so this changes only the local copy. Every Transform* call
            // below receives the rotated tip.
            gripTip.Transform(transAtoC1);

            // Each Transform* call subtracts the rotated tip from the target, so translating by
            // that vector carries the tool point onto the target after the rotations.
            List<GeometryBase> tx = TransformX(x, index, targetPts, gripTip);
            List<GeometryBase> ty = TransformY(y, index, targetPts, gripTip);
            List<GeometryBase> tz = TransformZ(zUpper, zLower, index, targetPts, gripTip);
            List<GeometryBase> tC1 = TransformC1(C1, index, targetPts, gripTip, C1radians, C1plane);
            List<GeometryBase> tA = TransformA(A, index, targetPts, gripTip, Aradians, Aplane, C1radians, C1plane);
            List<GeometryBase> tc2 = TransformC2(C2ON, C2OFF, index,gripStates, targetPts, gripTip, C2radians, C2plane, Aradians, Aplane, C1radians, C1plane);

            return Tuple.Create(tx, ty, tz, tC1, tA, tc2);
        }

        /// <summary>
        /// Moves the X parts only along world X, by the X gap between the target and the rotated
        /// tip; the Y and Z differences are ignored here.
        /// </summary>
        public List<GeometryBase> TransformX(List<GeometryBase> x, int index, List<Point3d> targetPts, Point3d nozzleTip)
        {   
            List<GeometryBase> transformedX = new List<GeometryBase>();
            // Example: target (100, 50, 20) and rotated tip (10, 5, 2) give a shift of (90, 0, 0).
            Vector3d translation = new Vector3d(targetPts[index].X - nozzleTip.X, 0, 0);
            
            foreach(var mesh in x)
            {
                Transform transform = Transform.Translation(translation);
                mesh.Transform(transform);
                transformedX.Add(mesh);
                
            }
            return transformedX;
        }

        /// <summary>
        /// Moves the Y parts by the XY gap, so they follow the X travel and add their own.
        /// </summary>
        public List<GeometryBase> TransformY(List<GeometryBase> y, int index, List<Point3d> targetPts, Point3d nozzleTip)
        {
            List<GeometryBase> transformedY = new List<GeometryBase>();
            // The same example target and tip give (90, 45, 0).
            Vector3d translation = new Vector3d(targetPts[index].X - nozzleTip.X, targetPts[index].Y- nozzleTip.Y, 0);

            foreach (var mesh in y)
            {
                Transform transform = Transform.Translation(translation);
                mesh.Transform(transform);
                transformedY.Add(mesh);

            }
            return transformedY;
        }

        /// <summary>
        /// Uses only the first geometry in each list. The lower part moves by the full gap and the
        /// upper part by the same XY gap but half the Z difference, so with a Z gap of 18 they move
        /// 18 and 9 respectively.
        /// </summary>
        public List<GeometryBase> TransformZ(List<GeometryBase>zUpper,List<GeometryBase>zLower, int index, List<Point3d> targetPts, Point3d nozzleTip)
        {
            List<GeometryBase> temp = new List<GeometryBase>();
            Vector3d translation_upper = new Vector3d(targetPts[index].X - nozzleTip.X, targetPts[index].Y - nozzleTip.Y, (targetPts[index].Z - nozzleTip.Z)/2);
            Vector3d translation_lower = new Vector3d(targetPts[index].X - nozzleTip.X, targetPts[index].Y - nozzleTip.Y, (targetPts[index].Z - nozzleTip.Z));
            Transform transform_upper = Transform.Translation(translation_upper);
            Transform transform_lower = Transform.Translation(translation_lower);
            zUpper[0].Transform(transform_upper);
            zLower[0].Transform(transform_lower);
            temp.Add(zUpper[0]);
            temp.Add(zLower[0]);
            return temp;
        }

        /// <summary>
        /// Rotates by C1 about the world Z axis through the C1 plane origin, then translates by the
        /// full target-minus-tip vector.
        /// </summary>
        public List<GeometryBase> TransformC1(List<GeometryBase> c1, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> C1radians, Plane C1plane)
        {
            List<GeometryBase> transformedC1 = new List<GeometryBase>();
            Vector3d translate = targetPts[index] - nozzleTip;
            foreach (var mesh in c1)
            {
                Transform translation = Transform.Translation(translate);
                Transform rotation = Transform.Rotation(C1radians[index], C1plane.Origin);
                // translation * rotation applies the rotation first, so the pivot is still at the
                // C1 plane origin when the part turns.
                var combination = translation * rotation;
                mesh.Transform(combination);
                transformedC1.Add(mesh);
                
            }
            return transformedC1;
        }

        /// <summary>
        /// Chains the A rotation, then the C1 rotation, then the translation, so the A parts turn
        /// about their own axis before being carried by C1 and moved onto the target.
        /// </summary>
        public List<GeometryBase> TransformA(List<GeometryBase> A, int index, List<Point3d> targetPts, Point3d nozzleTip, List<double> Aradians, Plane Aplane, List<double> C1radians, Plane C1plane)
        {
            List<GeometryBase> transformedA = new List<GeometryBase>();
            Vector3d translate = targetPts[index] - nozzleTip; 
            foreach (var mesh in A)
            {
                Transform translation = Transform.Translation(translate);
                Transform rotation = Transform.Rotation(C1radians[index], C1plane.Origin);
                Transform rotation2 = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
                var combination = translation * rotation * rotation2;
                mesh.Transform(combination);
                transformedA.Add(mesh);
                
            }
            return transformedA;
        }

        /// <summary>
        /// Uses the C2::On list when the state at index is 1 and C2::Off when it is 0; any other
        /// state leaves the list empty and returns no meshes.
        /// </summary>
        public List<GeometryBase> TransformC2(List<GeometryBase> c2ON, List<GeometryBase> c2OFF, int index, List<int> gripStates, List<Point3d> targetPts, Point3d nozzleTip, List<double> C2radians, Plane C2plane, List<double> Aradians, Plane Aplane, List<double> C1radians, Plane C1plane)
        {
            List<GeometryBase> transformedC2 = new List<GeometryBase>();
                Vector3d translate = targetPts[index] - nozzleTip;
                List<GeometryBase> C2 = new List<GeometryBase>();
                if (gripStates[index] == 0)
                    C2 = c2OFF;
                if (gripStates[index] == 1)
                    C2 = c2ON;
                foreach(var mesh in C2)
                {
                Transform translation = Transform.Translation(translate);
                Transform rotation = Transform.Rotation(C1radians[index], C1plane.Origin);
                Transform rotation2 = Transform.Rotation(Aradians[index], Aplane.ZAxis, Aplane.Origin);
                Transform rotation3 = Transform.Rotation(C2radians[index], C2plane.Origin);
                // The transforms apply right to left: C2 about world Z through the C2 plane
                // origin, then A about the A axis, then C1 about world Z, then the translation.
                var combination =  translation * rotation * rotation2 * rotation3;
                mesh.Transform(combination);
                transformedC2.Add(mesh);
            }
            return transformedC2;
        }

        /// <summary>
        /// Linear remap of s from [a1, a2] onto [b1, b2]; map(0.25, 0, 1, 0, 8) gives 2. Equal a1
        /// and a2 divide by zero.
        /// </summary>
        public double map(double s, double a1, double a2, double b1, double b2)
        {
            return b1 + ((s - a1) * (b2 - b1)) / (a2 - a1);
        }


        /// <summary>
        /// For each point, gives the angle in radians from world Y to the vector from the origin to
        /// that point, measured in the World XY plane.
        /// </summary>
        public List<double> getRadians(List<Point3d> targetPts)
        {
            List<double> radians = new List<double>();
            foreach(var currentPt in targetPts)
            {   
                
                var vectorA = currentPt - Point3d.Origin;
                var radian = Vector3d.VectorAngle(Vector3d.YAxis, vectorA, Plane.WorldXY);
                radians.Add(radian);
            }
            return radians;
        }

        /// <summary>
        /// Forward differences between consecutive points, with the last one repeated so there is
        /// one tangent per point; (0,0,0), (3,0,0), (3,4,0) give (3,0,0), (0,4,0), (0,4,0).
        /// </summary>
        public List<Vector3d> getTangents(List<Point3d> targetPts)
        {
            List<Vector3d> tangents = new List<Vector3d>();
            
            for(int i = 0;i<targetPts.Count-1; i++)
            {
                Vector3d tangent = (targetPts[i+1]-targetPts[i]);
                tangents.Add(tangent);
            }

            // Repeating the last difference gives the final point the direction of its incoming
            // segment.
            tangents.Add(tangents[tangents.Count - 1]);

            return tangents;
        }
    }
}
