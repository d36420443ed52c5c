using Grasshopper.Kernel;
using VelleNor;
using SoldaTo.Classes;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;



// In order to load the result of this wizard, you will also need to
// add the output bin/ folder of this project to the list of loaded
// folder in Grasshopper.
// You can use the _GrasshopperDeveloperSettings Rhino command for that.

namespace SoldaTo.Components
{
    /// <summary>
    /// Component that turns target planes into C1, A and C2 gripper angles in degrees, and finds
    /// the point indices for gripper close and open.
    /// </summary>
    public class GhcSelfDefinedGripping : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcSelfDefinedGripping()
          : base("Self-Defined Gripping", "SelfGrip",
        "Conduct the strategy of self-defined gripping",
        "JALNORIO", "3-Grip Strategy")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Planes", "Planes", "Planes. Please use flatten data input", GH_ParamAccess.list);
            // Point3d.Unset is the default when nothing is connected, and SearchPtIndices then
            // receives that value.
            pManager.AddPointParameter("GripClose Points", "GripClosePts", "GripClose Points. Please use flatten data input", GH_ParamAccess.list, Point3d.Unset);
            pManager.AddPointParameter("GripOpen Points", "GripOpenPts", "GripOpen Points. Please use flatten data input", GH_ParamAccess.list, Point3d.Unset);


        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("TargetPts", "TargetPts", "The division points on each print path", GH_ParamAccess.list);
            pManager.AddNumberParameter("C1", "C1", "All the C1 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("A", "A", "All the A values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("C2", "C2", "All the C2 values in degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("GripCloseIndices", "GripClose", "Indices to insert GRIPPER_CLOSE command", GH_ParamAccess.list);
            pManager.AddNumberParameter("GripOpenIndices", "GripOpen", "Indices to insert GRIPPER_OPEN command", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Stops with an exception when no license is found, before any input is read.
            if (!LicenseInfo.HasLicense)
                throw new Exception("License not found.");

            //----------------input declaration starts here----------------------------//
            List<Plane> targetPlanes = new List<Plane>();
            List<Point3d> gripClosePts = new List<Point3d>();
            List<Point3d> gripOpenPts = new List<Point3d>();
            DA.GetDataList(0, targetPlanes);
            DA.GetDataList(1, gripClosePts);
            DA.GetDataList(2, gripOpenPts);


            //--------------------Input ends here--------------------------

            //class declaration
            SimpleMath math = new SimpleMath();

            List<Point3d> targetPts = new List<Point3d>();
            List<Vector3d> normals = new List<Vector3d>();
            List<Vector3d> tangents = new List<Vector3d>();


            //extract information
            for (int i = 0; i < targetPlanes.Count; i++)
                targetPts.Add(targetPlanes[i].Origin);
            for (int i = 0; i < targetPlanes.Count; i++)
                normals.Add(targetPlanes[i].Normal);
            for (int i = 0; i < targetPlanes.Count; i++)
                tangents.Add(targetPlanes[i].XAxis);

            //define axis and TCP
            Plane GripC1 = Configs.GetGripC1();
            Plane GripA = Configs.GetGripA();
            Point3d gripTCP = Configs.GetGripTCP();

            var C1s = new List<double>();
            var As = new List<double>();
            var C2s = new List<double>();

            //looping all the target points
            for (int i = 0; i < targetPts.Count; i++)
            {
                Point3d targetPt = targetPts[i];
                Vector3d normal = normals[i];
                Vector3d tangent = tangents[i];

                // A point 50 above the target gives a vertical vector, so pPlane is the horizontal
                // plane through the target.
                Point3d xyPt = new Point3d(targetPt.X, targetPt.Y, targetPt.Z + 50);
                Vector3d vector = xyPt - targetPt;
                Plane pPlane = new Plane(targetPt, vector);

                //find the projected vector for angle A and B
                Transform tform = Transform.PlanarProjection(pPlane);
                // The normal is projected onto the horizontal plane to get its heading, and that
                // heading gives the C1 angle.
                Vector3d projectedVector = new Vector3d(normal);
                projectedVector.Unitize();
                projectedVector.Transform(tform);

                // macPlane is vertical and contains the projected normal, so the angle measured in
                // it is the tilt used for A.
                Plane macPlane = new Plane(targetPts[i], vector, projectedVector);

                //find the vector angle against the mach plane, the angle can go beyond 90
                var aAngle = Vector3d.VectorAngle(macPlane.XAxis, normal, macPlane);

                //find the angle between pPlane.YAxis and vN
                var c1Angle = Vector3d.VectorAngle(pPlane.YAxis, projectedVector, pPlane);


                //when vector angle is 0
                if (projectedVector.Length < 0.001)
                {
                    c1Angle = 0;
                    // macPlane has no second axis then, so the tilt is the angle from vertical.
                    aAngle = Vector3d.VectorAngle(vector, normal);
                }



                //compute the transformation from GripA to Machine
                Transform tfA = Transform.Rotation(aAngle, GripA.ZAxis, GripA.Origin);
                //compute the transformation from GripC1 to Machine
                Transform tfC1 = Transform.Rotation(c1Angle, GripC1.ZAxis, GripC1.Origin);

                //compute the transformation from GripC1 and GripA to Machine
                Transform tf = tfC1 * tfA;


                //the plane of machine
                Plane machinePlane = new Plane(gripTCP, Vector3d.ZAxis);
                machinePlane.Transform(tf);


                //position the machine plane back to the targetPt
                Vector3d v1 = new Vector3d(targetPt);
                Vector3d v2 = new Vector3d(machinePlane.Origin);
                Transform translate = Transform.Translation(v1 - v2);
                machinePlane.Transform(translate);


                //angle check and normalisation
                int digits = 2;
                aAngle = Math.Round(Rhino.RhinoMath.ToDegrees(aAngle), digits);
                // A tilt above 90 degrees stops the whole solve, not just this point.
                if (Math.Abs(aAngle) > 90)
                    throw new Exception("Angle A must be between -90 to 90 degrees.");
                As.Add(aAngle);


                c1Angle = Math.Round(Rhino.RhinoMath.ToDegrees(c1Angle), digits);
                // Angles above the C1 maximum are wrapped down by 360, for example 350 becomes -10
                // when the maximum is smaller.
                if (c1Angle > Configs.GetGripC1Limit().Max)
                    c1Angle -= 360;
                C1s.Add(c1Angle);

                var c2Angle = Vector3d.VectorAngle(machinePlane.YAxis, tangent, targetPlanes[i]);
                c2Angle = Math.Round(Rhino.RhinoMath.ToDegrees(c2Angle), digits);
                // C2 is measured in the target plane, between the machine Y axis after rotation
                // and the plane X axis.
                C2s.Add(NormalizeAngle(c2Angle));

            }



            List<int> indicesOfGripClose = math.SearchPtIndices(targetPts, gripClosePts);
            List<int> indicesOfGripOpen = math.SearchPtIndices(targetPts, gripOpenPts);

            // Called after the outputs are computed, but before any of them are set.
            Configs.CheckGripRange(targetPts);

            DA.SetDataList(0, targetPts);
            DA.SetDataList(1, C1s);
            DA.SetDataList(2, As);
            DA.SetDataList(3, C2s);
            DA.SetDataList(4, indicesOfGripClose);
            DA.SetDataList(5, indicesOfGripOpen);


        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.letter_g;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("160562C5-81C3-4C4A-85AF-479C4A7BFAAA"); }
        }


        /// <summary>
        /// Folds angles from 90 up to 359.99 into a quarter-turn range, for example 120 becomes
        /// -60, 200 becomes 20 and 300 becomes -60. Angles of 90 or less, and of 359.99 or more,
        /// are returned unchanged.
        /// </summary>
        public static double NormalizeAngle(double angle)
        {
            if (angle > 90 && angle < 180)
            {
                angle = -90 + angle % 90;
            }
            else if (angle >= 180 && angle < 270)
            {
                angle %= 90;
            }
            else if (angle >= 270 && angle < 359.99)
            {
                angle = -90 + angle % 90;
            }
            return angle;
        }
    }
}
