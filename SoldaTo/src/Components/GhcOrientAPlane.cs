/*
 * Rotates each input plane by three angles given in degrees, about the world Z, X and Y directions
 * in that order, and outputs the rotated planes in input order. The angle lists may be shorter
 * than the plane list. Once the XY list runs out, later planes reuse the angles at the last index
 * that had an XY angle. The YZ and ZX lists are each clamped to their own last entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using SoldaTo.Classes;



namespace SoldaTo.Components
{
    public class GhcOrientAPlane : GH_Component
    {

        public GhcOrientAPlane() :
           base("Orient A Plane", "Orient", "Orient a plane via XY, YZ, ZA plane rotation", "JALNORIO", "7-Util")

        {
        }

        /// <summary>
        /// All four inputs are lists matched by index, and the three angle lists are read as
        /// degrees and converted to radians before rotating.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Planes", "Planes", "Planes", GH_ParamAccess.list);
            pManager.AddNumberParameter("RotateXYPlane", "RotateXY", "Rotate XY Plane in Degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("RotateYZPlane", "RotateYZ", "Rotate YZ Plane in Degree", GH_ParamAccess.list);
            pManager.AddNumberParameter("RotateZXPlane", "RotateZX", "Rotate ZX Plane in Degree", GH_ParamAccess.list);



        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Planes", "Planes", "Planes", GH_ParamAccess.list);

        }

        /// <summary>
        /// Plane is a struct, so rotating pl changes a copy and the input list stays as read.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Plane> planes = new List<Plane>();
            List<double> rotateXYs = new List<double>();
            List<double> rotateYZs = new List<double>();
            List<double> rotateZXs = new List<double>();

            DA.GetDataList(0, planes);
            DA.GetDataList(1, rotateXYs);
            DA.GetDataList(2, rotateYZs);
            DA.GetDataList(3, rotateZXs);

            List<Plane> updatedPlanes = new List<Plane>();
            // Holds the last plane index that had its own XY angle, and planes past the end of the
            // XY list reuse it; with 5 planes and 2 XY angles, planes 2 to 4 all take the angles
            // at index 1.
            int lastIndex = 0;

            for (int i = 0; i < planes.Count; i++)
            {
                Plane pl = planes[i];

                // Only the XY list length is checked here; a shorter YZ or ZX list reuses its own
                // last angle.
                if (i < rotateXYs.Count)
                {
                    lastIndex = i;
                    // Rotations are about the world axis directions through the plane's origin
                    // rather than the plane's own axes, so the order Z, then X, then Y changes the
                    // result.
                    pl.Rotate(RhinoMath.ToRadians(rotateXYs[i]), Vector3d.ZAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateYZs[Math.Min(i, rotateYZs.Count - 1)]), Vector3d.XAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateZXs[Math.Min(i, rotateZXs.Count - 1)]), Vector3d.YAxis);
                    updatedPlanes.Add(pl);
                }

                else if (i == rotateXYs.Count - 1)
                {
                    lastIndex = i;
                    pl.Rotate(RhinoMath.ToRadians(rotateXYs[lastIndex]), Vector3d.ZAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateYZs[lastIndex]), Vector3d.XAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateZXs[lastIndex]), Vector3d.YAxis);
                    updatedPlanes.Add(pl);
                }

                else if (i >= rotateXYs.Count)
                {
                    // Past the end of the XY list, all three angles come from lastIndex, and the
                    // YZ and ZX lookups are still clamped in case those lists are shorter.
                    pl.Rotate(RhinoMath.ToRadians(rotateXYs[lastIndex]), Vector3d.ZAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateYZs[Math.Min(lastIndex, rotateYZs.Count - 1)]), Vector3d.XAxis);
                    pl.Rotate(RhinoMath.ToRadians(rotateZXs[Math.Min(lastIndex, rotateZXs.Count - 1)]), Vector3d.YAxis);
                    updatedPlanes.Add(pl);
                }
            }
            // Every plane falls into one of the branches, so the output has exactly one plane per
            // input plane.
            DA.SetDataList(0, updatedPlanes);
        }

        protected override System.Drawing.Bitmap Icon
        {

            get { return Properties.Resources._360; }
        }


        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this fixed GUID, so it
            // must not change.
            get { return new Guid("0C7EA3BE-D2C4-4AFC-874E-A93674181AD7"); }
        }
    }
}
