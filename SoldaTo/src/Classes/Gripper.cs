/*
 * Holds one layer's gripper data: points, three angle lists and lists of close and open values,
 * all set once through the constructor.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace SoldaTo.Classes
{
    public class Gripper
    {
        public int Layer;
        public List<Point3d> Pts;
        public List<double> C1s;
        public List<double> A1s;
        public List<double> C2s;
        public List<int> GripClose;
        public List<int> GripOpen;

        /// <summary>
        /// Stores the caller's list references, not copies.
        /// </summary>
        public Gripper(int layer, List<Point3d> pts, List<double> c1s, List<double> a1s, List<double> c2s, List<int> gripClose, List<int> gripOpen)
        {
            Layer = layer;
            Pts = pts;
            C1s = c1s;
            A1s = a1s;
            C2s = c2s;
            GripClose = gripClose;
            GripOpen = gripOpen;
        }
    }
}
