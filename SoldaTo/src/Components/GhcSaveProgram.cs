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
    /// Component that numbers the lines of a program and writes it to a file while the switch is
    /// true.
    /// </summary>
    public class GhcSaveProgram : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GhcSaveProgram()
          : base("SaveProgram", "Save",
        "Save a program as a text file",
        "JALNORIO", "7-Util")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Switch Button", "Switch Button", "Switch Button", GH_ParamAccess.item);
            pManager.AddTextParameter("Folder Path", "Folder Path", "Folder Path", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "File Name", "File Name", GH_ParamAccess.item);
            pManager.AddTextParameter("GCode", "GCode", "GCode", GH_ParamAccess.list);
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
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //----------------input declaration starts here----------------------------//
            bool switchButton = false;
            DA.GetData(0, ref switchButton);
            string folderPath = null;
            DA.GetData(1, ref folderPath);
            string fileName = null;
            DA.GetData(2, ref fileName);
            List<string> gCode = new List<string>();
            // With nothing connected, gCode stays empty and folderPath and fileName stay null
            // before they are passed on.
            DA.GetDataList(3, gCode);
            //--------------------Input ends here--------------------------

            //class declaration
            TextReader reader = new TextReader();

            //convert the gcode to lined gcodes
            gCode = reader.AddLineNumber(gCode);



            // Each solve with the switch held true writes the file again, so a toggle writes it
            // repeatedly and a button writes it once per press.
            if (switchButton)
            {
                reader.SaveProgram(folderPath, fileName, gCode);
            }




        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.save;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B30160E3-723D-4D25-A806-5856700855F7"); }
        }
    }
}
