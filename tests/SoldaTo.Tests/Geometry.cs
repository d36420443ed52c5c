using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace SoldaTo.Tests
{
    /// <summary>Input geometry made as a user makes it in Rhino.</summary>
    static class Geometry
    {
        public static Point3d P(double x, double y, double z) { return new Point3d(x, y, z); }

        public static Brep Box(double x, double y, double z, double dx, double dy, double dz)
        {
            return Brep.CreateFromBox(new[] { P(x, y, z), P(x + dx, y, z), P(x + dx, y + dy, z), P(x, y + dy, z),
                P(x, y, z + dz), P(x + dx, y, z + dz), P(x + dx, y + dy, z + dz), P(x, y + dy, z + dz) });
        }

        /// <summary>A polyline through the points; closed when the first equals the last.</summary>
        public static Curve Polyline(params Point3d[] points) { return Curve.CreateInterpolatedCurve(points, 1); }

        /// <summary>A closed square in the XY plane with its first corner at (x, y, z).</summary>
        public static Curve Square(double x, double y, double z, double side)
        {
            return Polyline(P(x, y, z), P(x + side, y, z), P(x + side, y + side, z), P(x, y + side, z), P(x, y, z));
        }

        /// <summary>A world-aligned plane at (x, y, z).</summary>
        public static Plane At(double x, double y, double z) { return new Plane(P(x, y, z), Vector3d.XAxis, Vector3d.YAxis); }

        public static List<double> Values(params double[] values) { return values.ToList(); }
    }
}
