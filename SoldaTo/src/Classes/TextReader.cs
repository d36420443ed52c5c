/*
 * Builds the text lines of a machine program as lists of strings and writes them to .mpf files.
 * Motion lines are made from points, each paired by index with values from angle lists. Fixed
 * header and footer templates get values inserted after their key= placeholders. Later passes add
 * hop, layer, wire, gripper, work-offset, end and line-number lines at given indices.
 * InsertPrintBody joins the motion lines to a header from PrintHeaderInc or PrintHeaderAbs by
 * finding that header's G90 and PRINT_ON lines. Passes that compare whole lines, such as
 * ProcessingPrintONOFF, have to run before AddLineNumber puts a prefix on every line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using Rhino.Geometry;

namespace SoldaTo.Classes
{
    /// <summary>
    /// Most methods build and return a new list. InsertPrintBody, ProcessingPrintONOFF and
    /// InsertEndOption instead change the list passed in and return that same list. The first
    /// InsertHopper overload also removes an entry from the caller's NewLayerIndices.
    /// </summary>
    class TextReader
    {
        #region Attributes

        public string FileName { get; set; }
        public string Speed { get; set; }

        public List<Point3d> targetPts { get; set; }

        public List<double> C2 { get; set; }

        #endregion

        public TextReader()
        {
        }

        

        /// <summary>
        /// The parameters targetPts and C2 hide the properties of the same name. C1, A and C2 are
        /// read at the same index as each point, so each must have at least as many entries as
        /// targetPts or the call throws ArgumentOutOfRangeException. An empty targetPts gives an
        /// empty list.
        /// </summary>
        public List<string> Composite(List<Point3d> targetPts, List<double> C1, List<double> A, List<double> C2)
        {
            List<string> myComposite = new List<string> { };
  
            int i = 0;
            int count = targetPts.Count;



            foreach (Point3d pt in targetPts)
            {

                string current = null;


                // Only the first point also sets the feed to RAPID_FEED. For example, point (10,
                // 0, 5.5) with C1=90, A=0, C2=45 gives "G1F = RAPID_FEED X10 Y0 Z5.5 C1=90 A1=0
                // C2=45".
                if (i == 0)
                {


                    // The invariant culture keeps '.' as the decimal separator whatever the
                    // machine's locale is.
                    current = string.Format(CultureInfo.InvariantCulture, "G1F = RAPID_FEED X{0} Y{1} Z{2} C1={3} A1={4} C2={5}", pt.X, pt.Y, pt.Z, C1[i], A[i], C2[i]);
                    myComposite.Add(current);



                }

                // Inside the loop i is always below count, so every point after the first gets a
                // plain G1 line.
                if (i > 0 && i < count)
                {
                    current = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} C1={3} A1={4} C2={5}", pt.X, pt.Y, pt.Z, C1[i], A[i], C2[i]);
                    myComposite.Add(current);
                }

                i++;

            }

            return myComposite;
        }

        /// <summary>
        /// Same as Composite but with no C2 field. C1 and A must each be at least as long as
        /// targetPts.
        /// </summary>
        public List<string> CompositeNoC2(List<Point3d> targetPts, List<double> C1, List<double> A)
        {
            List<string> myComposite = new List<string> { };

            int i = 0;
            int count = targetPts.Count;



            foreach (Point3d pt in targetPts)
            {

                string current = null;


                if (i == 0)
                {


                    current = string.Format(CultureInfo.InvariantCulture, "G1F = RAPID_FEED X{0} Y{1} Z{2} C1={3} A1={4}", pt.X, pt.Y, pt.Z, C1[i], A[i]);
                    myComposite.Add(current);



                }

                if (i > 0 && i < count)
                {
                    current = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} C1={3} A1={4}", pt.X, pt.Y, pt.Z, C1[i], A[i]);
                    myComposite.Add(current);
                }

                i++;

            }

            return myComposite;
        }

        /// <summary>
        /// Unlike Composite, the first point gets no RAPID_FEED prefix, so every point gives the
        /// same form of G1 line. All three value lists must be at least as long as targetPts.
        /// </summary>
        public List<string> CompositeAbs(List<Point3d> targetPts, List<double> C1, List<double> A, List<double> C2)
        {
            List<string> myComposite = new List<string> { };

            int i = 0;

            foreach (Point3d pt in targetPts)
            {

                string current = null;

                current = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2} C1={3} A1={4} C2={5}", pt.X, pt.Y, pt.Z, C1[i], A[i], C2[i]);
                    
                    myComposite.Add(current);

                i++;

            }

            return myComposite;
        }

        /// <summary>
        /// Both branches below write identical text, so the result is one "G1 X Y Z" line per
        /// point, with no angle fields.
        /// </summary>
        public List<string> CompositeNoC2Abs(List<Point3d> targetPts)
        {
            List<string> myComposite = new List<string> { };

            int i = 0;
            int count = targetPts.Count;



            foreach (Point3d pt in targetPts)
            {

                string current = null;


                if (i == 0)
                {


                    current = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2}", pt.X, pt.Y, pt.Z);
                    myComposite.Add(current);



                }

                if (i > 0 && i < count)
                {
                    current = string.Format(CultureInfo.InvariantCulture, "G1 X{0} Y{1} Z{2}", pt.X, pt.Y, pt.Z);
                    myComposite.Add(current);
                }

                i++;

            }

            return myComposite;
        }

        /// <summary>
        /// Adds " F&lt;speed&gt;" to the end of each line, pairing the two lists by index. For
        /// example, "G1 X1 Y2 Z3" with speed 1200 becomes "G1 X1 Y2 Z3 F1200". dynamicSpeeds must
        /// have at least GCode.Count entries.
        /// </summary>
        public List<string> CompositeDynamicSpeed(List<string> GCode, List<int> dynamicSpeeds)
        {
            List<string> myComposite = new List<string> { };

            for (int i = 0; i < GCode.Count; i++)
            {
                myComposite.Add(GCode[i] + string.Format(" F{0}", dynamicSpeeds[i].ToString()));
            }

            return myComposite;
        }

        /// <summary>
        /// Fills the gripper template in incremental form. Its body has G90 followed by G91, and
        /// empty lines are left between PROGRAM BODY and End motion.
        /// </summary>
        public List<string> GripProgramInc(string travelSpeed, string tolerance)
        {
            byte[] HeaderByte = Encoding.UTF8.GetBytes("SETUP_HANDLING\r\n" +
                "CTOL=  ;Contour tolerance (mm) for continous path mode\r\n" +
                "G54 G91  ; Programmable Work Offset\r\n" +
                "RAPID_FEED=  ;Rapid feed-rate\r\n" +
                "G1F=RAPID_FEED\r\n" +
                ";PROGRAM BODY\r\n" +
                "G90  ; Programmable Work Offset\r\n" +
                "G91     ;Incremental mode\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "; End motion\r\n" +
                "\r\n" +
                ";PROGRAM FOOTER\r\n" +
                "\r\n" +
                "FINISH_HANDLING\r\n");
            // The template is plain ASCII, so decoding its UTF-8 bytes as ASCII gives back the
            // same text.
            ASCIIEncoding ascii = new ASCIIEncoding();
            string textHeader = ascii.GetString(HeaderByte);


            List<string> myComposite = new List<string> { };

            // ReadLine splits on \r\n and returns null after the last line, so the final \r\n adds
            // no extra empty line.
            using (StringReader reader = new StringReader(textHeader))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    // The insert offsets equal the key lengths: "CTOL=" has 5 characters and
                    // "RAPID_FEED=" has 11. The value therefore lands right after '='. For
                    // example, tolerance "0.5" turns "CTOL=  ;Contour..." into "CTOL=0.5
                    // ;Contour...". "G1F=RAPID_FEED" has no '=' after the key, so it is not
                    // matched.
                    if (line.Contains("CTOL=")) line = line.Insert(5, tolerance);
                    if (line.Contains("RAPID_FEED=")) line = line.Insert(11, travelSpeed);
                   
                    myComposite.Add(line);

                }
            

            }


            


            return myComposite;
        }

        /// <summary>
        /// Same filling as GripProgramInc, but the template holds a single G90 and no G91.
        /// </summary>
        public List<string> GripProgramAbs(string travelSpeed, string tolerance)
        {
            byte[] HeaderByte = Encoding.UTF8.GetBytes("SETUP_HANDLING\r\n" +
                "CTOL=  ;Contour tolerance (mm) for continous path mode\r\n" +
                "G90  ; Programmable Work Offset Absolute Programming\r\n" +
                "RAPID_FEED=  ;Rapid feed-rate\r\n" +
                "G1F=RAPID_FEED\r\n" +
                ";PROGRAM BODY\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "; End motion\r\n" +
                "\r\n" +
                ";PROGRAM FOOTER\r\n" +
                "\r\n" +
                "FINISH_HANDLING\r\n");
            ASCIIEncoding ascii = new ASCIIEncoding();
            string textHeader = ascii.GetString(HeaderByte);


            List<string> myComposite = new List<string> { };

            using (StringReader reader = new StringReader(textHeader))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    // Offsets 5 and 11 are the lengths of "CTOL=" and "RAPID_FEED=", so each value
                    // is placed directly after '='.
                    if (line.Contains("CTOL=")) line = line.Insert(5, tolerance);
                    if (line.Contains("RAPID_FEED=")) line = line.Insert(11, travelSpeed);

                    myComposite.Add(line);

                }


            }







            return myComposite;
        }


        /// <summary>
        /// Builds the full incremental print program, header then footer. The header's G90 and
        /// PRINT_ON lines are the anchors InsertPrintBody uses to place the body. The RAPID_FEED
        /// line keeps the value written in the template.
        /// </summary>
        public List<string> PrintHeaderInc(string robotSpeed, string travelSpeed, string tolerance, string mtec_pumpSpeed, string additive_pumpSpeed, int pump_toggle)
        {
            byte[] CP_Header = Encoding.UTF8.GetBytes(";PROGRAM HEADER\r\n" +
                "CTOL=  ;Contour tolerance (mm) for continous path mode\r\n" +
                "G54  ; Programmable Work Offset\r\n" +
                "PRINT_FEED=  ; Feed - rate(mm/min) \r\n" +
                "RAPID_FEED=10000; Rapid feed-rate(mm/min) \r\n" +
                "M38 ; PUMP_SPEED_PROG_SEL\r\n" +
                "M70 ; CONRETE_PUMP_START\r\n" +
                "C_RATE=  ; MAI_PUMP_SPEED(l/ min)\r\n" +
                "M64 ; CONCRETE_ADDITIVE_START\r\n" +
                "A_RATE=  ; ADDITIVE_PUMP_SPEED(l/min)\r\n" +
                "\r\n" +
                ";PROGRAM BODY\r\n" +
                ";WF_FACTOR=1.0\r\n" +
                "\r\n" +
                "LAYER(1)\r\n" +
                "G90; Absolute mode\r\n" +
                "G91; Incremental mode\r\n" +
                "G1F = PRINT_FEED\r\n" +
                "PRINT_ON\r\n" +
                "M68 ; CONRETE_EXTRUDER_START\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n");

            ASCIIEncoding ascii = new ASCIIEncoding();
            string textHeader = ascii.GetString(CP_Header);


            List<string> myComposite = new List<string> { };

            using (StringReader reader = new StringReader(textHeader))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    // Each offset is the length of its key ("PRINT_FEED=" is 11, "C_RATE=" and
                    // "A_RATE=" are 7), so values go right after '='. "G1F = PRINT_FEED" has no
                    // "PRINT_FEED=" and stays as written.
                    if (line.Contains("CTOL=")) line = line.Insert(5, tolerance);
                    if (line.Contains("PRINT_FEED=")) line = line.Insert(11, robotSpeed);
                    if (line.Contains("C_RATE=")) line = line.Insert(7, mtec_pumpSpeed);
                    if (line.Contains("A_RATE=")) line = line.Insert(7, additive_pumpSpeed);

                    myComposite.Add(line);

                }

            }

            // The footer lines are added without the filling step, so its "C_RATE=0 A_RATE=0" line
            // keeps its zeros.
            string textToAdd = PrintFooter();
            using (StringReader reader = new StringReader(textToAdd))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    myComposite.Add(line);
                }
            }


            return myComposite;
        }


        /// <summary>
        /// Same as PrintHeaderInc, but the body has only G90 and RAPID_FEED is filled from
        /// travelSpeed. The line positions around G90 and PRINT_ON match the incremental template,
        /// so InsertPrintBody places the body the same way.
        /// </summary>
        public List<string> PrintHeaderAbs(string robotSpeed, string travelSpeed, string tolerance, string mtec_pumpSpeed, string additive_pumpSpeed, int pump_toggle)
        {
            byte[] CP_Header = Encoding.UTF8.GetBytes(";PROGRAM HEADER\r\n" +
                "CTOL=  ;Contour tolerance (mm) for continous path mode\r\n" +
                "G54  ; Programmable Work Offset\r\n" +
                "PRINT_FEED=  ; Feed - rate(mm/min) \r\n" +
                "RAPID_FEED=; Rapid feed-rate(mm/min) \r\n" +
                "M38 ; PUMP_SPEED_PROG_SEL\r\n" +
                "M70 ; CONRETE_PUMP_START\r\n" +
                "C_RATE=  ; MAI_PUMP_SPEED(l/ min)\r\n" +
                "M64 ; CONCRETE_ADDITIVE_START\r\n" +
                "A_RATE=  ; ADDITIVE_PUMP_SPEED(l/min)\r\n" +
                "\r\n" +
                ";PROGRAM BODY\r\n" +
                ";WF_FACTOR=1.0\r\n" +
                "\r\n" +
                "LAYER(1)\r\n" +
                "G90; Absolute mode\r\n" +
                "\r\n" +
                "G1F = PRINT_FEED\r\n" +
                "PRINT_ON\r\n" +
                "M68 ; CONRETE_EXTRUDER_START\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n");

            ASCIIEncoding ascii = new ASCIIEncoding();
            string textHeader = ascii.GetString(CP_Header);


            List<string> myComposite = new List<string> { };

            using (StringReader reader = new StringReader(textHeader))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains("CTOL=")) line = line.Insert(5, tolerance);
                    if (line.Contains("PRINT_FEED=")) line = line.Insert(11, robotSpeed);
                    // "RAPID_FEED=" is 11 characters, the same offset as "PRINT_FEED=", and this
                    // template leaves nothing between '=' and ';'.
                    if (line.Contains("RAPID_FEED=")) line = line.Insert(11, travelSpeed);
                    if (line.Contains("C_RATE=")) line = line.Insert(7, mtec_pumpSpeed);
                    if (line.Contains("A_RATE=")) line = line.Insert(7, additive_pumpSpeed);

                    myComposite.Add(line);

                }

            }

            // The footer is added unchanged; only the header lines above were filled.
            string textToAdd = PrintFooter();
            using (StringReader reader = new StringReader(textToAdd))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    myComposite.Add(line);
                }
            }


            return myComposite;
        }

        /// <summary>
        /// Returns one string with \r\n between lines and no \r\n after "N289 ;". The header
        /// builders split it with StringReader, and ReadLine still returns that last line.
        /// </summary>
        public string PrintFooter()
        {
            string textToAdd = "\r\n" +
                "; End motion\r\n" +
                "C_RATE=0 A_RATE=0 ; Stop all\r\n" +
                "\r\n" +
                "M69 ; CONRETE_EXTRUDER_STOP\r\n" +
                "M65 ; CONCRETE_ADDITIVE_STOP\r\n" +
                "M71 ; CONRETE_PUMP_STOP\r\n" +
                "\r\n" +
                ";PROGRAM FOOTER\r\n" +
                "STOPRE\r\n" +
                "FFWOF SOFT\r\n" +
                ";END OF PROGRAM\r\n" +
                "M29 ; PRINT_PUMP_DISABLE\r\n" +
                ";N281 G0 Z10\r\n" +
                ";N282 CYCLE800(); Cancellation of CYCLE800\r\n" +
                ";N283 TRAFOOF; Cancellation of TRAORI\r\n" +
                "N284 TRANS; Cancellation of Transformations\r\n" +
                "N285 ROT; Cancellation of Rotations\r\n" +
                "N286 D0; Tool offset\r\n" +
                "N288 M30;Program End\r\n" +
                "N289 ;";

            return textToAdd;
        }




        /// <summary>
        /// Scans the whole list, including the footer, and keeps the index of the last line
        /// containing "G90" and of the last line containing "PRINT_ON". Both indices are taken
        /// before any insert happens. An empty body throws at body[0]. The caller's header and body
        /// lists are both changed.
        /// </summary>
        public List<string> InsertPrintBody(List<string> header, List<string> body)
        {
           
            int counter = 0;
            int g90loc = 0;
            int print_on_loc = 0;
            foreach (string s in header)
            {
                if (s != null)
                {
                    if (s.Contains("G90")) g90loc = counter;
                    if (s.Contains("PRINT_ON")) print_on_loc = counter;
                }

                counter++;
            }

            // Worked on a PrintHeaderInc result: G90 is at 15 and PRINT_ON at 18. body[0] goes in
            // at 16, between G90 and G91. That moves PRINT_ON to 19 and M68 to 20. The remaining
            // body, inserted at 18+3=21, then follows M68 directly. If no G90 is found, g90loc
            // stays 0 and body[0] becomes the second line.
            header.Insert(g90loc+1, body[0]);
            body.RemoveAt(0);
            header.InsertRange(print_on_loc + 3, body);


            return header;
        }

        public List<string> InsertGripG54G55(List<string> GCodes)
        {
            List<string> myComposite = new List<string> { };
            int G54flag = 1;
            for (int i = 0; i < GCodes.Count; i++)
            {

                if (i == 0)
                {

                    myComposite.Add("G55");
                }
                else if (i % 5 == 0)
                {
                    if (G54flag == 1)
                    {
                        myComposite.Add("G54");
                        G54flag = 0;
                    }
                    else if (G54flag == 0)
                    {
                        myComposite.Add("G55");
                        G54flag = 1;
                    }
                }

                myComposite.Add(GCodes[i]);

            }

            return myComposite;
        }

        /// <summary>
        /// Each of these static builders returns a new list on every call, so callers can insert
        /// the result without sharing one list between positions.
        /// </summary>
        public static List<string> WireOn()
        {
            List<string> myInsert = new List<string>
            {
             "WIRE_FEEDER_ON",
            ";"
            };
            return myInsert;
        }

        /// <summary>
        /// Stops printing and the extruder and switches the feed to RAPID_FEED.
        /// ProcessingPrintONOFF relies on this block's length of 4 lines to compute its shifts.
        /// </summary>
        public static List<string> HopStart()
        {
            List<string> myInsert = new List<string>
            {
                "PRINT_OFF",
            "M69; CONRETE_EXTRUDER_STOP",
            "G1F=RAPID_FEED",
            ";"
            };
            return myInsert;
        }

        public static List<string> WireOff()
        {
            List<string> myInsert = new List<string>
            {
            "WIRE_FEEDER_OFF",
            "G4 ; PAUSE THE OPERATION FOR WIRE CUTTING",
            };
            return myInsert;
        }

        /// <summary>
        /// Undoes HopStart: printing and the extruder restart and the feed goes back to PRINT_FEED.
        /// </summary>
        public static List<string> HopEnd()
        {
            List<string> myInsert = new List<string>
            {
             "PRINT_ON",
            "M68; CONRETE_EXTRUDER_START",
            "G1F=PRINT_FEED",
            ";"
            };
            return myInsert;
        }

        // Insert Hopping
        public List<string> InsertHopper(List<string> GCodes, List<int> hopStart_indices, List<int> hopEnd_indices, List<int> WireON_Indices, List<int> WireOFF_Indices, List<int> NewLayerIndices, int printSpeed)
        {
            List<string> myComposite = new List<string> { };

            // The header templates already hold LAYER(1), so the first marker added here is
            // LAYER(2).
            int layerNumber = 1;


            // Last NewLayerIndice contains final layer change. Remove this.
            NewLayerIndices.RemoveAt(NewLayerIndices.Count - 1);

            // The removal above also shortens the caller's list, and an empty NewLayerIndices
            // makes it throw. Layer markers in this overload are always written as comments
            // (";LAYER(n)").
            for (int i = 0; i < GCodes.Count; i++)
            {
              
                myComposite.Add(GCodes[i]);
                //Hop Off
                if (hopStart_indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, HopStart());
                }

                if (NewLayerIndices.Contains(i))
                {
                    layerNumber++;
                    myComposite.Insert(myComposite.Count, string.Format(";LAYER({0})", layerNumber));
                }

                // Hop back
                if (hopEnd_indices.Contains(i) && i != 0)
                {
                    myComposite.InsertRange(myComposite.Count, HopEnd());
                }

                // WireON
                if (WireON_Indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, WireOn());
                }

                // WireOFF
                if (WireOFF_Indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, WireOff());
                }





            }


            return myComposite;
        }

        // Insert Hopping and Layer Change
        public List<string> InsertHopper(List<string> GCodes, List<int> hopStart_indices, List<int> hopEnd_indices, List<int> WireON_Indices, List<int> WireOFF_Indices, List<LayerInfo> LayerInfos, int printSpeed)
        {
            // Works like the other overload, except that layer positions come from LayerInfos and
            // no entry is removed from them.
            List<string> myComposite = new List<string> { };

            int layerNumber = 1;

            // Unpack Layer Info
            List<int> Layer_indices = new List<int> ();
            List<bool> Layer_Toggles = new List<bool> ();

            // The two lists are filled in step, so a toggle sits at the same position as its layer
            // index.
            for (int i = 0; i < LayerInfos.Count; i++)
            {
                Layer_indices.Add(LayerInfos[i].LayerIndex);
                Layer_Toggles.Add(LayerInfos[i].LayerHopToggle);
            }


            for (int i = 0; i < GCodes.Count; i++)
            {
                myComposite.Add(GCodes[i]);



                // Hop Off
                if (hopStart_indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, HopStart());
                }

                if (Layer_indices.Contains(i))
                {
                    layerNumber++;

                    // IndexOf returns the first match, so if two LayerInfos share a LayerIndex,
                    // the first one's toggle decides. A true toggle gives a live LAYER(n) line,
                    // and false gives the commented ";LAYER(n)".
                    if (Layer_Toggles[Layer_indices.IndexOf(i)])
                        myComposite.Insert(myComposite.Count, string.Format("LAYER({0})", layerNumber));
                    else
                        myComposite.Insert(myComposite.Count, string.Format(";LAYER({0})", layerNumber));
                }

                // Hop back
                if (hopEnd_indices.Contains(i) && i != 0)
                {
                    myComposite.InsertRange(myComposite.Count, HopEnd());
                }

                // WireON
                if (WireON_Indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, WireOn());
                }

                // WireOFF
                if (WireOFF_Indices.Contains(i))
                {
                    myComposite.InsertRange(myComposite.Count, WireOff());
                }





            }


            return myComposite;
        }


        /// <summary>
        /// Counts only exact "PRINT_ON" and "PRINT_OFF" lines, so it has to run before
        /// AddLineNumber adds prefixes. The counter can drop below zero when there are extra
        /// PRINT_OFF lines.
        /// </summary>
        public List<string> ProcessingPrintONOFF(List<string> GCode)
        {
            // Find PRINT_ON or PRINT_OFF, check for double printing
            int RSImode = 0;
            List<int> doublePrintLocs = new List<int>();

            for (int i = 0; i < GCode.Count; i++)
            {

                if (GCode[i] == "PRINT_ON")
                    RSImode++;

                if (GCode[i] == "PRINT_OFF")
                    RSImode--;

                // A second PRINT_ON with no PRINT_OFF in between brings the counter to 2. That
                // index is recorded, and the counter is set back to 1 so that later pairs are
                // detected the same way.
                if (RSImode > 1) // Double Print happening
                {
                    doublePrintLocs.Add(i);
                    RSImode--;
                }

            }

            // Insert before the double print start
            for (int i = 0; i < doublePrintLocs.Count; i++)
            {
                // The block goes in one line above the recorded PRINT_ON. Each earlier insertion
                // has pushed later positions down by 4 lines. For example, recorded indices [7,
                // 15] give inserts at 6 and then at 14+4=18.
                int insertLoc = doublePrintLocs[i] - 1;
                int offset = HopStart().Count;

                if (i > 0) insertLoc += offset * i; // Push down based on previous insertions

                // GCode is changed in place, and the same list is returned.
                GCode.InsertRange(insertLoc, HopStart());
            }





            return GCode;
        }

        // Composite Code for Conventional Gripper Gcode Program

        public List<string> InsertGrip(List<string> GCodes, List<int> gripOn_indices, List<int> gripOff_indices, int delayTime)
        {
            // After copying line i, this adds a close block when i is in gripOn_indices, then an
            // open block when it is in gripOff_indices. If i is in both, close comes first.
            // Indices refer to positions in GCodes.
            List<string> myComposite = new List<string>();

            for (int i = 0; i < GCodes.Count; i++)
            {
                myComposite.Add(GCodes[i]);

                //Insert close
                if (gripOn_indices.Contains(i))
                    myComposite.InsertRange(myComposite.Count, GripClose(delayTime));

                //Insert open
                if (gripOff_indices.Contains(i))
                    myComposite.InsertRange(myComposite.Count, GripOpen(delayTime));
            }

            return myComposite;
        }

        public List<string> GripClose(int delayTime)
        {
            // A dwell line made from the delay value, e.g. 500 gives "G4F500".
            string delayString = "G4F" + delayTime.ToString();

            List<string> myInsert = new List<string>
            {
             "GRIPPER_CLOSE", delayString
            };

            return myInsert;
        }

        public List<string> GripOpen(int delayTime)
        {
            // The same dwell format as GripClose, placed after the open command.
            string delayString = "G4F" + delayTime.ToString();

            List<string> myInsert = new List<string>
            {
             "GRIPPER_OPEN",  delayString
            };

            return myInsert;
        }

        // SAVE

        public void SaveProgram(string filePath, string fileName, List<string> GCode)
        {
            //Create folder for program
            string folderPath = filePath;
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // Save the txt file       
           
                string fileLocation = filePath + "\\" + fileName + ".mpf";

                // The file name is filePath + "\" + fileName + ".mpf". WriteAllLines replaces any
                // existing file and writes each list entry as its own line.
                File.WriteAllLines(fileLocation, GCode);
            
        }

        /// <summary>
        /// Writes the whole list to a single .mpf file, using the same naming rule as SaveProgram.
        /// </summary>
        public void SaveSplitProgram(string filePath, string fileName, List<string> GCode, int layersPerFile, List<string> header, List<string> footer)
        {
            //Create folder for program
            string folderPath = filePath;
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }


            string fileLocation = filePath + "\\" + fileName + ".mpf";

            File.WriteAllLines(fileLocation, GCode);
          
        }

        // POST-PROCESSING

        public List<string> SplitAtC1 (List<string> GCode)
        {
            // Every line containing "C1" is split at each occurrence. All pieces except the last
            // are emitted without the key, and the last piece gets "C1" put back at its start. For
            // example, "G1 X1 Y2 Z3 C1=90 A1=0" becomes "G1 X1 Y2 Z3 " (trailing space kept) and
            // "C1=90 A1=0". Any text containing "C1", such as "C12", also matches.
            string keyWord = "C1";
            List<string> myProgram = new List<string>();

            for (int g = 0; g < GCode.Count; g++)
            {
                if (GCode[g].Contains(keyWord))
                {


                    // With two or more occurrences, the middle pieces lose their "C1"; only the
                    // last piece has it restored.
                    string[] sections = GCode[g].Split(new string[] { keyWord }, StringSplitOptions.None);

                    for (int i = 0; i < sections.Length; i++)
                    {
                        if (i == sections.Length - 1)
                        {
                            sections[i] = sections[i].Insert(0, keyWord);
                            myProgram.Add(sections[i]);
                        }

                        else
                            myProgram.Add(sections[i]);
                    }




                }
                else myProgram.Add(GCode[g]);
            }

            return myProgram;
        }

        /// <summary>
        /// count is read before any change. Option 0 puts PRINT_OFF before the last line. Options 1
        /// and 2 remove the last line, and both inserts at count-1 then add to the end; the second
        /// insert pushes the first one down. So option 1 ends "PRINT_OFF, G91 Z10" and option 2
        /// ends "PRINT_OFF, PRINTER_TO_WAIT_POS". Any other value leaves the list unchanged. An
        /// empty list throws for options 0–2.
        /// </summary>
        public List<string> InsertEndOption(List<string> myComposite, int endOption)
        {   
            int count = myComposite.Count;


            if (endOption == 0)
            {
                myComposite.Insert(count-1, "PRINT_OFF");
              
            }
            else if (endOption == 1)
            {
                myComposite.RemoveAt(count - 1);
                myComposite.Insert(count-1, "G91 Z10");
                myComposite.Insert(count-1, "PRINT_OFF");
            }
            else if (endOption == 2)
            {
                myComposite.RemoveAt(count - 1);
                myComposite.Insert(count-1, "PRINTER_TO_WAIT_POS");
                myComposite.Insert(count-1, "PRINT_OFF");
            }



            return myComposite;
        }

        /// <summary>
        /// Numbers every line, including empty and ';' lines, starting at N100 and going up by one.
        /// For example, ["G90", ""] becomes "N100 G90" and "N101 ". After this step, exact line
        /// comparisons like those in ProcessingPrintONOFF no longer match.
        /// </summary>
        public List<string> AddLineNumber(List<string> GCode)
        {
            List<string> myComposite = new List<string> { };


            int lineNumber = 100;
            for (int i = 0; i < GCode.Count; i++)
            {
                string current = "N" + lineNumber.ToString() + " ";


                myComposite.Add(current + GCode[i]);
                lineNumber++;
            }


            return myComposite;
        }

    }
}
