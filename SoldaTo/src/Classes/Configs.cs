/*
 * Holds the gantry's fixed layer names, head and grip geometry, stroke and rotation limits, and
 * reachability checks, and can load an assembly model from disk. GetRobotAssembly looks in a
 * folder under the user's Personal folder and reads the first .3dm file it finds there. It then
 * groups the geometry in that file by layer name. The static getters build new constant points,
 * planes and intervals on every call and share no state. Each range check throws on the first
 * point that is out of range and otherwise returns true. The vertical printing component calls
 * CheckPrintRange on its flattened target points before it searches for indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using System.IO;

namespace SoldaTo.Classes
{
    class Configs
    {
        public Configs()
        {
        }

        public List<string> GetLayers()
        {
            // A new list is built on every call, so a caller can change it without affecting later
            // calls.
            var layerslist = new List<string>() { "printbed", "frame", "Grip", "y", "z" };
            return (layerslist);
        }

        public Dictionary<string, List<GeometryBase>> GetRobotAssembly()
        {
            File3dm model = null;
            // On Windows, SpecialFolder.Personal resolves to the user's Documents folder.
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string workPath = Path.Combine(dataPath, "JALNORIO-GantryRobot");
            //Check if user folder exist
            if (System.IO.Directory.Exists(workPath))
            {
                string[] fileArray = Directory.GetFiles(workPath, "*.3dm");
                if (fileArray.Length > 0)
                {
                    // Only the first entry returned is read; any other .3dm files in the folder
                    // are ignored.
                    string fileLocation = fileArray[0];
                    model = File3dm.Read(fileLocation);
                }
            }

            var modelDictionary = new Dictionary<string, List<GeometryBase>>();
            // If the folder is missing, holds no .3dm file, or the read gives null, an empty
            // dictionary is returned instead of an exception.
            if (model == null)
                return (modelDictionary);
            var layers = model.AllLayers.ToList();
            for (int l = 0; l < layers.Count; l++)
            {
                var objectArray = model.Objects.FindByLayer(layers[l]);
                List<GeometryBase> layeredObj = new List<GeometryBase>();
                for (int c = 0; c < objectArray.Length; c++)
                {
                    // A layer with no objects still gets an entry, holding an empty list.
                    layeredObj.Add(GH_Convert.ToGeometryBase(objectArray[c].Geometry));
                }
                // Keys come from the layer's ToString(); Dictionary.Add throws ArgumentException
                // if two layers produce the same string.
                modelDictionary.Add(layers[l].ToString(), layeredObj);
            }
            return (modelDictionary);
        }

        public static Point3d GetPrintNozzleTCP()
        {
            // All print-head values share X 7764.5 and Y -33 and differ only in Z, falling from
            // the C1 plane at 0 through A at -183.75 and C2 at -335.75 to this point at -741.75.
            var nozzleTCP = new Point3d(7764.5, -33, -741.75);
            return nozzleTCP;
        }
        public static Plane GetPrintC1()
        {
            var printC1 = new Plane(new Point3d(7764.5, -33, 0), Vector3d.ZAxis);
            return printC1;
        }
        public static Plane GetPrintA()
        {
            // This plane takes the X axis as its normal, while the C1 and C2 planes use the Z
            // axis.
            var printA = new Plane(new Point3d(7764.5, -33, -183.75), Vector3d.XAxis);
            return printA;
        }
        public static Plane GetPrintC2()
        {
            var printC2 = new Plane(new Point3d(7764.5, -33, -335.75), Vector3d.ZAxis);
            return printC2;
        }
        public static Interval GetPrintC1Limit()
        {
            // Inclusive bounds with length 480, the same as GetGripC1Limit.
            var printC1limit = new Interval(-150, 330);
            return printC1limit;
        }

        //Grip Configs
        public static Point3d GetGripTCP()
        {
            var gripTCP = new Point3d(-382.5, 0, -734);
            return gripTCP;
        }
        public static Plane GetGripC1()
        {
            // This origin is at X -371, while the aligned variant and the grip TCP, A and C2 all
            // sit at X -382.5.
            var gripC1 = new Plane(new Point3d(-371, 0, 0), Vector3d.ZAxis);
            return gripC1;
        }

        public static Plane GetGripC1Aligned()
        {
            var gripC1 = new Plane(new Point3d(-382.5, 0, 0), Vector3d.ZAxis);
            return gripC1;
        }
        public static Plane GetGripA()
        {
            var gripA = new Plane(new Point3d(-382.5, 0, -182), Vector3d.XAxis);
            return gripA;
        }
        public static Plane GetGripC2()
        {
            var gripC2 = new Plane(new Point3d(-382.5, 0, -334), Vector3d.ZAxis);
            return gripC2;
        }
        public static Interval GetGripC1Limit()
        {
            var gripC1limit = new Interval(-150, 330);
            return gripC1limit;
        }
        public static int GetGripC2Limit()
        {
            // Returned as an int, unlike the C1 limit, which is an Interval.
            var gripC2limit = 90;
            return gripC2limit;
        }

        public static int GetRotSpeedLimit()
        {
            var rotSpeedLimit = 75;
            return rotSpeedLimit;
        }
        internal static Tuple<double, double, double> GetStrokeRanges()
        {
            // Returned in the tuple in X, Y, Z order, as Item1 to Item3.
            double SX = 1250;
            double SY = 6200;
            double SZ = 3200;

            return new Tuple<double, double, double>(SX, SY, SZ);
        }
        internal static void GetSpeedLimits()
        {
        }

        internal static void GetAccLimits()
        {
        }

        public static bool CheckCollaborativeRange(List<Point3d> pts)
        {
            // Only X is tested; Y and Z pass unchecked, and an empty list returns true.
            int Xsimulated_printmin = 1630;
            int Xsimulated_printmax = 5553;

            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i].X < Xsimulated_printmin)
                {
                    // The comparisons are strict, so the bounds themselves pass: X 1630 is
                    // accepted and X 1629.9 throws. The message repeats the limits as text and
                    // must be edited along with them.
                    throw new Exception("X too small detected. To use collaborative print&Grip, X coordinate must be between x1630 - x5553.");
                }
                if (pts[i].X > Xsimulated_printmax)
                {
                    throw new Exception("X too large detected. To use collaborative print&Grip, X coordinate must be between x1630 - x5553.");
                }
            }
            return (true);
        }
        public static bool CheckPrintRange(List<GH_Point> pts)
        {

            // Points arrive as GH_Point, so every comparison reads .Value.
            int Xsimulated_printmin = 1129;
            int Xsimulated_printmax = 7753;
            int Ysimulated_printmin = -72;
            int Ysimulated_printmax = 4928;
            int zMove = 730;//3.2m stroke 
            int Zsimulated_printmin = -3200 - zMove;
            // Derived range: -3200 - 730 = -3930 and -200 - 730 = -930.
            int Zsimulated_printmax = -200 - zMove;  //- 3200 - 730 ~ - 200 - 730

            // Checks run in the order X, Y, Z for each point, so the message reports the first
            // axis that fails on the first bad point.
            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i].Value.X < Xsimulated_printmin)
                {
                    throw new Exception("X coordinate too small detected. Target Point X coordinate must be between x1129 to x7753.");
                }
                if (pts[i].Value.X > Xsimulated_printmax)
                {
                    throw new Exception("X coordinate too large detected. Target Point X coordinate must be between x1129 to x7753.");
                }
                if (pts[i].Value.Y < Ysimulated_printmin)
                {
                    throw new Exception("Y coordinate too small detected. Target Point Y coordinate must be between y-72 to y4928.");
                }
                if (pts[i].Value.Y > Ysimulated_printmax)
                {
                    throw new Exception("Y coordinate too large detected. Target Point Y coordinate must be between y-72 to y4928.");
                }

                if (pts[i].Value.Z < Zsimulated_printmin)
                {
                    // This message is built from the variables, so it follows any change to zMove.
                    throw new Exception("Z coordinate too low detected. Target Point Z coordinate must be between z" + Zsimulated_printmin + " to z" + Zsimulated_printmax + ".");
                }
                if (pts[i].Value.Z > Zsimulated_printmax)
                {
                    throw new Exception("Z coordinate too high detected. Target Point Z coordinate must be between z" + Zsimulated_printmin + " to z" + Zsimulated_printmax + ".");
                }
            }
            return (true);
        }

        public static bool CheckGripRange(List<Point3d> pts)
        {

            // The grip X bounds start at -371, which matches the GetGripC1 origin.
            int Xsimulated_gripmin = -371;
            int Xsimulated_gripmax = 6253;
            int Ysimulated_gripmin = -35;
            int Ysimulated_gripmax = 4965;
            int zMove = 730;//3.2m stroke 
            // These keep the print names but give the same -3930 to -930 range as CheckPrintRange.
            int Zsimulated_printmin = -3200 - zMove;
            int Zsimulated_printmax = -200 - zMove;



            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i].X < Xsimulated_gripmin)
                {
                    throw new Exception("X coordinate too small detected. Target Point X coordinate must be between x-371 to x6253.");
                }
                if (pts[i].X > Xsimulated_gripmax)
                {
                    throw new Exception("X coordinate too large detected. Target Point X coordinate must be between x-371 to x6253.");
                }
                if (pts[i].Y < Ysimulated_gripmin)
                {
                    throw new Exception("Y coordinate too small detected. Target Point Y coordinate must be between y-35 to y4965.");
                }
                if (pts[i].Y > Ysimulated_gripmax)
                {
                    throw new Exception("Y coordinate too large detected. Target Point Y coordinate must be between y-35 to y4965.");
                }

                if (pts[i].Z < Zsimulated_printmin)
                {
                    // This message writes -3930 and -930 as literals, so it would not follow a
                    // change to zMove.
                    throw new Exception("Z coordinate too low detected. Target Point Z coordinate must be between z-3930 to z-930.");
                }
                if (pts[i].Z > Zsimulated_printmax)
                {
                    throw new Exception("Z coordinate too high detected. Target Point Z coordinate must be between z-3930 to z-930.");
                }
            }

            // This line is reached only when every point passes; failure always throws, so the
            // method never returns false.
            return (true);
        }
    }
}
