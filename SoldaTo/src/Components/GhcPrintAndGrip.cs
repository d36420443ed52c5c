/*
 * Merges a layered print G-code program with pick-and-place gripper moves into two coordinated
 * programs, one for the printer and one for the gripper. SolveInstance finds the print LAYER lines
 * whose layer number matches a gripper package and splices a hand-off block (PrintStop) just ahead
 * of each. It then prepends a shared header whose origins and G54-relative X, Y, Z ranges are
 * filled from the inputs. Next it builds one gripper section per package, each tagged with an
 * ";INSERT AT LAYER(n)" marker and closed by a wait block (the last by an end block), and prefixes
 * the gripper headers. The block builders split fixed multi-line templates into lines, and several
 * steps rely on the exact line counts and character positions of those templates.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SoldaTo.Classes;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;



namespace SoldaTo.Components
{
    public class GhcPrintAndGrip : GH_Component
    {

        public GhcPrintAndGrip() :
           base("Print and Grip", "Print&Grip", "Collaboratively print and grip", "JALNORIO", "4-Collaborative")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Print G-Code", "PrintGCode", "Print GCode to insert pre-defined Grip GCode at specified layers.", GH_ParamAccess.list);
            pManager.AddPointParameter("PrintPoints", "PrintPts", "Print Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Grip Packages", "GripPacks", "Grip Packages", GH_ParamAccess.list);


            // Origins are points in Rhino model coordinates; index 3 is the G54 origin that every
            // range in the header is measured from, and index 4 fills the header's G55 line.
            pManager.AddPointParameter("WO-Print", "WO-Print", "G54 Work Origin - Print", GH_ParamAccess.item);
            pManager.AddPointParameter("WO-Print", "WO-PPark", "G55 Work Origin - Print Park", GH_ParamAccess.item);
            pManager.AddPointParameter("WO-Print", "WO-Grip", "G55 Work Origin - Grip", GH_ParamAccess.item);
            pManager.AddIntegerParameter("GripSpeed", "GripSpeed", "GripSpeed", GH_ParamAccess.item);
            pManager.AddIntegerParameter("DelayTime", "DelayTime", "Input an integer to delay gripper to open/close. unit:sec", GH_ParamAccess.item);
            pManager.AddTextParameter("Folder Path", "Folder Path", "Folder Path", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "File Name", "File Name", GH_ParamAccess.item);
            pManager.AddTextParameter("Grip Header Customisation", "Grip Header Customisation", "Grip Header Customisation", GH_ParamAccess.list);
            
            



        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("PrintGCode", "PrintGCode", "PrintGCode", GH_ParamAccess.list);
            pManager.AddTextParameter("GripGCode", "GripGCode", "GripGCode", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //input variables declaration
            List<string> print = new List<string>();
            List<Point3d> points = new List<Point3d>();
            List<Gripper> grippers = new List<Gripper>();
            // An unconnected origin stays at the world origin, since GetData leaves the ref value
            // unchanged when no item is read.
            Point3d workOriginPrint = new Point3d(0, 0, 0);
            Point3d workOriginPrintPark = new Point3d(0, 0, 0);
            Point3d workOriginGrip = new Point3d(0, 0, 0);
            int gripSpeed = 0;
            int delayTime = 0;
            // A null folder path or file name joins into the header as empty text, because C#
            // string concatenation treats null as empty.
            string folderPath = null;
            string fileName = null;
            List<string> customHeader = new List<string>();


            DA.GetDataList(0, print);
            DA.GetDataList(1, points);
            DA.GetDataList(2, grippers);
            DA.GetData(3, ref workOriginPrint);
            DA.GetData(4, ref workOriginPrintPark);
            DA.GetData(5, ref workOriginGrip);
            DA.GetData(6, ref gripSpeed);
            DA.GetData(7, ref delayTime);
            DA.GetData(8, ref folderPath);
            DA.GetData(9, ref fileName);
            DA.GetDataList(10, customHeader);



            // Throwing here ends the solve before any output is set.
            if (delayTime < 0) throw new Exception("Delay time cannot be negative numbers");
            var reader = new Classes.TextReader();
            var math = new SimpleMath();

            //structural safety
            Configs.CheckCollaborativeRange(points);
            // The three origins go through the same range check as the print points.
            List<Point3d> gripWorkOri = new List<Point3d>() { workOriginPrint, workOriginPrintPark, workOriginGrip };
            Configs.CheckCollaborativeRange(gripWorkOri);

            //CHECKING FOR CURRENT PRINT GRIP CONDITION
            List<String> layerStrings = new List<string>();
            for (int i = 0; i < grippers.Count; i++)
            {
                // Each gripper's layer becomes the exact text "LAYER(n)", and the closing
                // parenthesis keeps layer 1 from matching a line with LAYER(10).
                layerStrings.Add("LAYER(" + grippers[i].Layer.ToString() + ")");
            }


            //CHECK FOR IF PRINT GRIP GETS
            List<int> indexLayer = new List<int>();       //INDEX HOLDER
            List<bool> indexLayerIter = new List<bool>();       //CHECK IF LAYER GET CONTAINS ";"   
            for (int i = 0; i < print.Count; i++)
            {
                if (print[i].Contains("LAYER"))
                {
                    // Every line containing LAYER is recorded. A line that also has ';' is flagged
                    // false and later gets an appended block plus a PRINT_ON. A line without ';'
                    // is flagged true and gets the block spliced in, with one earlier line
                    // dropped.
                    if (print[i].Contains(";"))
                    { indexLayer.Add(i); indexLayerIter.Add(false); }       //INDEX HOLDER true incurs the algorithm to adjust
                    else
                    { indexLayer.Add(i); indexLayerIter.Add(true); }

                }
            }



            //CHECK IF LAYER DOES CONTAIN PRINTREST PAUSE
            List<int> indexLayerYesPause = new List<int>();
            List<bool> indexLayerYesPauseIter = new List<bool>();  //CHECK IF LAYER IS IN Pause CHECK

            for (int i = 0; i < indexLayer.Count; i++)
            {
                int thisIndex = indexLayer[i];
                var thisString = print[thisIndex];

                for (int j = 0; j < layerStrings.Count; j++)
                {
                    if (thisString.Contains(layerStrings[j]))
                    {
                        indexLayerYesPause.Add(thisIndex - 1);
                        indexLayerYesPauseIter.Add(indexLayerIter[i]);
                    }
                }
            }


            //INSERT PRINT REST
            List<string> updatePrint = new List<string>();
            List<int> indexLayerNewPause = new List<int>();

            // Copies print line by line and handles the block as soon as the line before a
            // matching LAYER line has been copied; IndexOf takes the first entry, so a duplicated
            // index uses the first flag.
            for (int i = 0; i < print.Count; i++)
            {
                updatePrint.Add(print[i]);
                if (indexLayerYesPause.Contains(i))
                {
                    int ii = indexLayerYesPause.IndexOf(i);
                    if (indexLayerYesPauseIter[ii])
                    {
                        // With N lines copied, the 9-line PrintStop(true) block is inserted at
                        // N-2, ahead of the last two copied lines. After the insert, the removal
                        // index is N+9-2-9-1 = N-3, the line copied just before those two, and
                        // that line is dropped. This needs at least three lines already copied.
                        int redundant = 2;
                        updatePrint.InsertRange(updatePrint.Count - redundant, PrintStop(indexLayerYesPauseIter[ii]));
                        updatePrint.RemoveAt(updatePrint.Count - redundant - PrintStop(indexLayerYesPauseIter[ii]).Count - 1);
                    }
                    else
                    {
                        // For a flagged-false line, the 10-line block (PRINT_OFF first) is
                        // appended right after print[i], and i + 10 is recorded for the PRINT_ON
                        // pass below.
                        updatePrint.AddRange(PrintStop(indexLayerYesPauseIter[ii]));
                        indexLayerNewPause.Add(i + PrintStop(indexLayerYesPauseIter[ii]).Count);
                    }
                }
            }

            // UPDATING NEW PAUSE
            int redundantStep = 3;
            for (int i = 0; i < indexLayerNewPause.Count; i++)
            {
                int idex2 = indexLayerNewPause[i] + PrintStop(false).Count * i + redundantStep;
                updatePrint.Insert(idex2, "PRINT_ON");
                redundantStep++;
            }


            //GRIP PT GET
            List<Point3d> GripPts = GetGripPts(grippers);

            //G54RANGE
            Dictionary<string,Interval> G54Range = GetG54Range(points,workOriginPrint);
            // Gripper points are also measured from the print origin, so the header's GRIPPER
            // limits are relative to G54 as well.
            Dictionary<string,Interval> G54RangeGrip = GetG54Range(GripPts,workOriginPrint);

            //COLLABORATE HEADER
            updatePrint.InsertRange(0, CollaboratePrintHeader());
            // Inserting at 0 in reverse order leaves the shared header first, then the print
            // header, then the print lines.
            updatePrint.InsertRange(0, CollaborateHeader(workOriginPrint, workOriginPrintPark, folderPath, fileName,G54Range,G54RangeGrip));

            //OUTPUT VARIABLES declaration
            List<string> gripGCode = new List<string>();



            //MAIN PROCESS
            for (int i = 0; i < grippers.Count; i++)
            {
                // A package for layer n is tagged as LAYER(n-1) in its ";INSERT AT" marker.
                int layerAdjust = grippers[i].Layer - 1;
                var pointsVar = grippers[i].Pts;
                var C1Var = grippers[i].C1s;
                var A1Var = grippers[i].A1s;
                var C2Var = grippers[i].C2s;
                var GripCloseVar = grippers[i].GripClose;
                var GripOpenVar = grippers[i].GripOpen;

                Configs.CheckCollaborativeRange(pointsVar);



                //GripHeader
                List<string> onlyGrip = reader.GripProgramAbs(gripSpeed.ToString(), 10.ToString());

                //transform & program
                List<Vector3d> transformVectors = math.ComputeGripTransformation(C1Var, A1Var);
                List<Point3d> absolutePts = math.ComputeAbsoluteValuePtsWithGripPrintOrigin(pointsVar, transformVectors, workOriginPrint, workOriginGrip);
                var costumizeSpeedCheck = math.CheckRotSpeedLimitAbs(gripSpeed, pointsVar, C1Var, A1Var, C2Var);
                var insertProgramCompositeAbs = reader.CompositeAbs(absolutePts, C1Var, A1Var, C2Var);
                insertProgramCompositeAbs = reader.InsertGrip(insertProgramCompositeAbs, GripCloseVar, GripOpenVar, delayTime);
                insertProgramCompositeAbs = reader.InsertGripG54G55(insertProgramCompositeAbs);
                // The composite program is spliced in at index 10 of the list from GripProgramAbs,
                // so that list must hold at least ten lines.
                onlyGrip.InsertRange(10, insertProgramCompositeAbs);

                // Every package but the last ends with the GripStop wait block; the last ends with
                // GripFinalStop, whose M30 ends the gripper program.
                if (i < grippers.Count - 1) onlyGrip.InsertRange(onlyGrip.Count, GripStop()); //insert grip stop
                else if (i == grippers.Count - 1) onlyGrip.InsertRange(onlyGrip.Count, GripFinalStop());
                string indexInsert = ";INSERT AT LAYER(" + layerAdjust.ToString() + ")";
                onlyGrip.Insert(0, indexInsert);
                gripGCode.InsertRange(gripGCode.Count, onlyGrip);
            }


            // Prepending at 0 in reverse leaves this order: shared header, gripper header, custom
            // header lines, opening wait block, then the packages.
            gripGCode.InsertRange(0, CollaborateGripCol()); //starter insert grip stop
            gripGCode.InsertRange(0, customHeader);
            gripGCode.InsertRange(0, CollaborateGripHeader());
            gripGCode.InsertRange(0, CollaborateHeader(workOriginPrint, workOriginPrintPark, folderPath, fileName,G54Range,G54RangeGrip));
            // Removes the shared header's INIT(2,...) and START(2) lines at indexes 2 and 3, so
            // only the print program keeps them; this depends on CollaborateHeader staying first.
            gripGCode.RemoveRange(2, 2);


            DA.SetDataList(0, updatePrint);
            DA.SetDataList(1, gripGCode);
        }


        /// <summary>
        /// Flattens the points of all packages, in package order, for the gripper range.
        /// </summary>
        private List<Point3d> GetGripPts (List<Gripper> grippers)
        {
            List<Point3d> GripPts = new List<Point3d>();
            for (int i = 0; i < grippers.Count; i++) GripPts.AddRange(grippers[i].Pts);
            return GripPts;
        }


        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.collaboration; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this fixed GUID.
            get { return new Guid("A8C3A172-0DAB-4DD3-AB91-D85E2FEAE958"); }
        }
        //==============================functions==============================



        /// <summary>
        /// GCode on pick and place the extrude module and insert grip
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="gripFileName"></param>
        /// <returns></returns>
        public List<string> ProgramInsert(Vector3d vec, string gripFileName)
        {

            // Invariant culture keeps a period as the decimal separator whatever the machine
            // locale, so 12.5 is never written as 12,5.
            var moveDistanceToGrip = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} ", vec.X, vec.Y, vec.Z);
            var moveDistanceToZero = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} ", -vec.X, -vec.Y, -vec.Z);
            var initSubFile = string.Format("INIT(HANDLING_CHANNEL,\"/_N_SPF_DIR/_N_{0}_SPF", gripFileName);
            // The two move lines are exact negatives of each other, and the Z moves are +250 then
            // -250. Between them the named subprogram is started on the handling channel, followed
            // by a short dwell and a wait on that channel, and the list ends with a lone ';'.
            List<string> outData = new List<string>()
                {
                    "G1 Z250",
                    moveDistanceToGrip,
                    initSubFile,
                    "START(HANDLING_CHANNEL)",
                    "G4 F0.1",
                    "WAITE(HANDLING_CHANNEL)",
                    moveDistanceToZero,
                    "G1 Z-250",";"
                };
            return outData;

        }


        /// <summary>
        /// Splits the fixed hand-off template into lines; the leading line break gives an empty
        /// first line and the trailing one adds none, so the result has 9 lines, or 10 with
        /// PRINT_OFF in front when hop is false. SolveInstance uses these counts as position
        /// offsets, so changing the template moves its inserts.
        /// </summary>
        public List<string> PrintStop(bool hop)
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
            "\r\n;---------- START COL ---------\r\nPRINTER_TO_WAIT_POS ; User sub program, default as G55 G90 G1 F=RAPID_FEED X0 Y0 Z0 A1=0 C1=0 C2=0\r\nWAITM(2,1,2);trig gripper to continue\r\nMSG(\"WAIT GRIPPER INSERTING\")\r\nWAITM(1, 1, 2); wait gripper to finish insert\r\nPRINTER_PRE_EXTRUSION; extrusion some  amount before moving back to print, as nozzle dry while waiting\r\n; ----------END COL--------\r\nG54 G90 G1 F=PRINT_FEED\r\n");

            // Decoding the UTF-8 bytes as ASCII returns the same text for this ASCII-only
            // template, but any non-ASCII character would come back as '?'.
            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);

            List<string> print = new List<string>();
            if (!hop) print.Add("PRINT_OFF");
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {

                    print.Add(line);

                }
            }
            return print;
        }

        /// <summary>
        /// Fills the fixed header template line by line at fixed character positions. The two
        /// origins go after ";G54 at " and ";G55 at " (8 characters), the quoted program name after
        /// "INIT(2,", and each limit after its '=' (at 12 for PRINT_ names and 14 for GRIPPER_
        /// names). Both dictionaries need x, y and z keys, and any edit to the template must keep
        /// these line indexes and offsets in step.
        /// </summary>
        public List<string> CollaborateHeader(Point3d workOriginPrint, Point3d workOriginPPark, string folderPath, string fileName, Dictionary<string,Interval> printRange, Dictionary<string,Interval> gripRange)
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
            ";G54 at  C1=0 A1=0 C2=0 ;Rhino/Grasshopper G54 Point for Printer\r\n;G55 at  C1=0 A1=0 C2=0 ;Rhino/Grasshopper G55 Point for Printer\r\n" +
            "INIT(2,)\r\nSTART(2)\r\nPRINT_X_MAX= ;maximum x position of overall printing reference to G54 X0\r\nPRINT_X_MIN= ;minimum x position of overall printing reference to G54 X0\r\nPRINT_Y_MAX= ;maximum y position of overall printing reference to G54 Y0\r\nPRINT_Y_MIN= ;minimum y position of overall printing reference to G54 Y0\r\nPRINT_Z_MAX= ;maximum z position of overall printing reference to G54 Z0\r\nPRINT_Z_MIN= ;minimumx z position of overall printing reference to G54 Z0\r\nGRIPPER_X_MAX= ;maximum x position of overall gripping reference to G54 X0\r\nGRIPPER_X_MIN= ;minimum x position of overall gripping reference to G54 X0\r\nGRIPPER_Y_MAX= ;maximum y position of overall gripping reference to G54 Y0\r\nGRIPPER_Y_MIN= ;minimum y position of overall gripping reference to G54 Y0\r\nGRIPPER_Z_MAX= ;maximum z position of overall gripping reference to G54 Z0\r\nGRIPPER_Z_MIN= ;minimumx z position of overall gripping reference to G54 Z0\r\n");


            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);


            int round = 1;
            // Origins are rounded to one decimal, so X 12.345 gives X12.3, while the range limits
            // are written unrounded.
            var paraOri = string.Format(CultureInfo.InvariantCulture, "X{0} Y{1} Z{2}", Math.Round(workOriginPrint.X, round), Math.Round(workOriginPrint.Y, round), Math.Round(workOriginPrint.Z, round));
            var paraOri2 = string.Format(CultureInfo.InvariantCulture, "X{0} Y{1} Z{2}", Math.Round(workOriginPPark.X, round), Math.Round(workOriginPPark.Y, round), Math.Round(workOriginPPark.Z, round));
            List<string> print = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                int i = 0;
                string line;


                while ((line = reader.ReadLine()) != null)
                {
                    if (i == 0) line = line.Insert(8, paraOri);
                    if (i == 1) line = line.Insert(8, paraOri2);
                    // Folder F and file name P give INIT(2,"F_N_P_MPF").
                    if (i == 2) line = line.Insert(7, "\"" + folderPath + "_N_" + fileName + "_MPF\"");
                    // An x range of 5 to 30 makes template line i = 4 read PRINT_X_MAX=30 followed
                    // by its comment, and line i = 5 read PRINT_X_MIN=5.
                    if (i == 4) line = line.Insert(12, printRange["x"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 5) line = line.Insert(12, printRange["x"].Min.ToString(CultureInfo.InvariantCulture));
                    if (i == 6) line = line.Insert(12, printRange["y"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 7) line = line.Insert(12, printRange["y"].Min.ToString(CultureInfo.InvariantCulture));
                    if (i == 8) line = line.Insert(12, printRange["z"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 9) line = line.Insert(12, printRange["z"].Min.ToString(CultureInfo.InvariantCulture));
                    if (i == 10) line = line.Insert(14, gripRange["x"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 11) line = line.Insert(14, gripRange["x"].Min.ToString(CultureInfo.InvariantCulture));
                    if (i == 12) line = line.Insert(14, gripRange["y"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 13) line = line.Insert(14, gripRange["y"].Min.ToString(CultureInfo.InvariantCulture));
                    if (i == 14) line = line.Insert(14, gripRange["z"].Max.ToString(CultureInfo.InvariantCulture));
                    if (i == 15) line = line.Insert(14, gripRange["z"].Min.ToString(CultureInfo.InvariantCulture));

                    print.Add(line);
                    i++; // Keep track of lines read

                }
            }
            return print;
        }

        /// <summary>
        /// Splits the printer start-up template into six lines, blank first and last, which are
        /// placed after the shared header.
        /// </summary>
        public List<string> CollaboratePrintHeader()
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
               "\r\nPRINT_SET_WAIT_POS ;manufacture cycle to set G55 offset to protect gripper collision, user may bypass this to manual set G55 offset manually\r\nPRINT_CHECK_COLLISION ;manufacture cycle to check G55 offset is far enough\r\nWAITM(0,1,2) ;wait Gripper collision check\r\nWAITM(1,1,2) ;wait Gripper move to Wait Position\r\n\r\n");
            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);
            List<string> print = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {
                    print.Add(line);

                }
            }
            return print;
        }

        /// <summary>
        /// Wait block placed after every gripper package except the last; it matches
        /// CollaborateGripCol apart from that one's leading blank line.
        /// </summary>
        public List<string> GripStop()
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
            ";------------ START COL ---------\r\nGRIPPER_TO_WAIT_POS ; User sub program, default as G55 G90 G1 F=RAPID_FEED X0 Y0 Z100 A1=0 C1=0 C2=0\r\nWAITM(1,1,2) ;trick printer to continue\r\nMSG(\"WAIT PRINTER FOR LAYER 15\")\r\nWAITM(2,1,2) ;wait printer to finish layer n and move to wait pos\r\nG54\r\n;------------- END COL --------\r\n");

            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);

            List<string> grip = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {

                    grip.Add(line);

                }
            }
            return grip;
        }

        /// <summary>
        /// Closing block for the last package; it ends with M30, the G-code program end.
        /// </summary>
        public List<string> GripFinalStop()
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
            ";------------ START COL ---------\r\nGRIPPER_TO_WAIT_POS ; User sub program, default as G55 G90 G1 F=RAPID_FEED X0 Y0 Z0 A1=0 C1=0 C2=0\r\nWAITM(1,1,2) ;trick printer to continue\r\n;Last Insert finish with Just Trig printer to continue\r\nM30\r\n");

            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);

            List<string> grip = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {

                    grip.Add(line);

                }
            }
            return grip;
        }
        /// <summary>
        /// Gripper start-up lines, with a blank line before and after, placed after the shared
        /// header in the gripper program.
        /// </summary>
        public List<string> CollaborateGripHeader()
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
             "\r\nGRIPPER_SET_WAIT_POS ;manufacture cycle to set G55 offset to protect printer collision, user may bypass this to manual set G55 offset manually\r\nGRIPPER_CHECK_COLLISION ;manufacture cycle to check G55 offset is far enough\r\nWAITM(0,1,2) ;wait Printer collision check\r\n\r\n");
            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);
            List<string> print = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {
                    print.Add(line);

                }
            }
            return print;
        }

        /// <summary>
        /// Opening wait block placed before the first gripper package.
        /// </summary>
        public List<string> CollaborateGripCol()
        {
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(
        "\r\n;------------ START COL ---------\r\nGRIPPER_TO_WAIT_POS ; User sub program, default as G55 G90 G1 F=RAPID_FEED X0 Y0 Z100 A1=0 C1=0 C2=0\r\nWAITM(1,1,2) ;trick printer to continue\r\nMSG(\"WAIT PRINTER FOR LAYER 15\")\r\nWAITM(2,1,2) ;wait printer to finish layer n and move to wait pos\r\nG54\r\n;------------- END COL --------\r\n");

            ASCIIEncoding asc = new System.Text.ASCIIEncoding();
            string decodedString = asc.GetString(encodedBytes);

            List<string> grip = new List<string>();
            using (StringReader reader = new StringReader(decodedString))
            {
                string line;


                while ((line = reader.ReadLine()) != null)
                {

                    grip.Add(line);

                }
            }
            return grip;
        }

        /// <summary>
        /// Returns the min-to-max span of each coordinate of pts relative to G54 under the keys x,
        /// y and z. pts needs at least one point, since Enumerable.Min throws on an empty sequence.
        /// </summary>
        private Dictionary<string, Interval> GetG54Range(List<Point3d> pts, Point3d G54)
        {
            Dictionary<string, Interval> holder = new Dictionary<string,Interval>();
            List<double> xpos=new List<double>();
            List<double> ypos=new List<double>();
            List<double> zpos = new List<double>();
            for (int i = 0; i < pts.Count; i++)
            {
                // Measures point minus origin, the point's offset from G54; for example origin X 100
                // and point X 130 gives 30.
                xpos.Add(pts[i].X-G54.X);
                ypos.Add(pts[i].Y-G54.Y);
                zpos.Add(pts[i].Z-G54.Z);
            }

            Interval xint = new Interval(xpos.Min(),xpos.Max());
            Interval yint = new Interval(ypos.Min(),ypos.Max());
            Interval zint = new Interval(zpos.Min(),zpos.Max()); 

            holder.Add("x",xint);
            holder.Add("y",yint);
            holder.Add("z",zint);

            return holder;
        }
    }
}
