using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SoldaTo.Classes;

// In order to load the result of this wizard, you will also need to
// add the output bin/ folder of this project to the list of loaded
// folder in Grasshopper.
// You can use the _GrasshopperDeveloperSettings Rhino command for that.

namespace SoldaTo.Components
{
    /// <summary>
    /// Component with no inputs that shows the fixed robot geometry, split into one output per axis
    /// for the grip and print heads.
    /// </summary>
    public class GhcRobotAssembly : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcRobotAssembly()
          : base("Robot Assembly", "RobotAssembly",
              "Read and Visaulise the robot from the root folder",
              "JALNORIO", "1-Robot")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {


            pManager.AddGeometryParameter("bed", "bed", "bed", GH_ParamAccess.list);
            pManager.AddGeometryParameter("frame", "frame", "frame", GH_ParamAccess.list);

            pManager.AddGeometryParameter("Grip-X", "Grip-X", "Grip-X", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Grip-Y", "Grip-Y", "Grip-Y", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Grip-Z", "Grip-Z", "Grip-Z", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Grip-C1", "Grip-C1", "Grip-C1", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Grip-A", "Grip-A", "Grip-A", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Grip-C2", "Grip-C2", "Grip-C2", GH_ParamAccess.list);

            pManager.AddGeometryParameter("Print-X", "Print-X", "Print-X", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Print-Y", "Print-Y", "Print-Y", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Print-Z", "Print-Z", "Print-Z", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Print-C1", "Print-C1", "Print-C1", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Print-A", "Print-A", "Print-A", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Print-C2", "Print-C2", "Print-C2", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Configs configs = new Configs();
            // The dictionary keys used below have to exist in the configuration assembly, or the
            // indexer throws.
            var assemblies = configs.GetRobotAssembly();

            //collect upper and lower box
            List<GeometryBase> gZ = new List<GeometryBase>();
            // The Z axis is built from an upper and a lower body, and both are merged so they move
            // together as one output.
            gZ.AddRange(assemblies["Grip::Z::Upper"]);
            gZ.AddRange(assemblies["Grip::Z::Lower"]);


            List<GeometryBase> pZ = new List<GeometryBase>();
            pZ.AddRange(assemblies["Print::Z::Upper"]);
            pZ.AddRange(assemblies["Print::Z::Lower"]);



            // Outputs are set by name, so these strings must match the names registered above
            // exactly.
            DA.SetDataList("bed", assemblies["printbed"]);
            DA.SetDataList("frame", assemblies["frame"]);

            DA.SetDataList("Grip-X", assemblies["Grip::X"]);
            DA.SetDataList("Grip-Y", assemblies["Grip::Y"]);
            DA.SetDataList("Grip-Z", gZ);
            DA.SetDataList("Grip-C1", assemblies["Grip::C1"]);
            DA.SetDataList("Grip-A", assemblies["Grip::A"]);
            // Only the "On" state of the grip C2 head is shown.
            DA.SetDataList("Grip-C2", assemblies["Grip::C2::On"]);

            DA.SetDataList("Print-X", assemblies["Print::X"]);
            DA.SetDataList("Print-Y", assemblies["Print::Y"]);
            DA.SetDataList("Print-Z", pZ);
            DA.SetDataList("Print-C1", assemblies["Print::C1"]);
            DA.SetDataList("Print-A", assemblies["Print::A"]);
            DA.SetDataList("Print-C2", assemblies["Print::C2"]);




        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.robot;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("20ADA00B-4472-4B07-B1B4-75BA6438DD72");
    }
}
