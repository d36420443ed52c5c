/*
 * Splices a stop block into print G-code after chosen layers. SolveInstance collects the position
 * of every line containing "LAYER" in file order, so each entry's index in that list is the
 * layer's ordinal. Layer numbers are matched against these ordinals to pick marker lines. The
 * lines are then copied in order, and ProgramStop's six-line block is appended directly after each
 * picked line. Each block is built fresh from the rest vector.
 */
using Grasshopper.Kernel;
using SoldaTo.Classes;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;



namespace SoldaTo.Components
{
    /// <summary>
    /// Inserts a programmed stop right after each chosen layer line, lifting and moving the head
    /// aside first and returning afterwards.
    /// </summary>
    public class GhcPrintPause : GH_Component
    {

        public GhcPrintPause() :
           base("Print Pause", "Print Pause", "Pause at layers for engaging the grip bridge", "JALNORIO", "4-Collaborative")

        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Print G-Code", "PrintGCode", "Print GCode to insert programmed M1 command at specified layers.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Pause At Layers", "PauseAtLayers", "Please spefify layers to pause printing", GH_ParamAccess.list);
            pManager.AddVectorParameter("Print Rest Direction", "PrintRestDir", "The print bridge will move to this direction before pause commands incurred", GH_ParamAccess.item);
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "GCode", "GCode", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> print = new List<string>();
            List<int> pauseLayers = new List<int>();
            Vector3d printRestDir = new Vector3d();

            DA.GetDataList(0, print);
            DA.GetDataList(1, pauseLayers);
            DA.GetData(2, ref printRestDir);



            List<string> outData = new List<string>();
            // Position i here holds the line index of layer i, so the user's converted numbers can
            // be looked up directly.
            List<int> indexLayer = new List<int>();


            // Converts the 1-based layer numbers given by the user to the 0-based count of "LAYER"
            // lines found below.
            for (int i = 0; i < pauseLayers.Count; i++) pauseLayers[i] -= 1;

            for (int i = 0; i < print.Count; i++)
            {
                // Any line containing "LAYER", including comments, counts as a layer, so stray
                // matches shift the numbering.
                if (print[i].Contains("LAYER"))
                {
                    indexLayer.Add(i);
                }
            }


            List<int> pauseLineIndices = new List<int>();
            for (int i = 0; i < indexLayer.Count; i++)
            {
                // Matching uses Contains, so a layer listed twice still gives one pause. Numbers
                // below 1 or above the layer count match nothing and are dropped without warning.
                // For example, input 3 becomes 2 and selects the third marker line.
                if (pauseLayers.Contains(i)) { pauseLineIndices.Add(indexLayer[i]); }
            }


            for (int i = 0; i < print.Count; i++)
            {

                outData.Add(print[i]);
                // The block is appended after the marker line itself, so the stop runs before any
                // line that follows that marker.
                if (pauseLineIndices.Contains(i))
                {

                    outData.InsertRange(outData.Count, ProgramStop(printRestDir));
                }
            }


            DA.SetDataList(0, outData);




        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.pause; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("47C53CB8-9D59-4097-9FBF-FDE987A7CA70"); }
        }

        //==============================functions==============================

        public List<string> ProgramStop(Vector3d vec)
        {

            // The return move negates each component, and Z250 is matched by Z-250, so the two
            // pairs undo each other when run as incremental moves. For example, vector (100,50,10)
            // gives G1 X100 Y50 Z10, then G1 X-100 Y-50 Z-10.
            var moveDistanceToExtrude = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} ", vec.X, vec.Y, vec.Z);
            var moveDistanceToZero = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} ", -vec.X, -vec.Y, -vec.Z);
            List<string> outData = new List<string>()
                {
                    "G1 Z250",
                    moveDistanceToExtrude,
                    "M1 ;programmed stop",
                    moveDistanceToZero,
                    "G1 Z-250",";"
                };
            return outData;
        }
    }
}
