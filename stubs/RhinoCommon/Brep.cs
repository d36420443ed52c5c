// Stand-in for RhinoCommon (the Rhino host's geometry library), which no registry serves.
// A brep is a set of planar polygon faces; contours are cut from them plane by plane.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class BrepFace
    {
        internal List<Point3d> Corners;
        internal Vector3d Normal;

        internal BrepFace(List<Point3d> corners, Vector3d normal)
        {
            Corners = corners;
            Normal = normal;
            Normal.Unitize();
        }

        Plane Frame
        {
            get { return new Plane(Corners[0], Corners[1] - Corners[0], Vector3d.CrossProduct(Normal, Corners[1] - Corners[0])); }
        }

        /// <summary>u and v are the coordinates of the point's projection in the face's frame.</summary>
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Plane frame = Frame;
            u = Vector3d.Multiply(testPoint - frame.Origin, frame.XAxis);
            v = Vector3d.Multiply(testPoint - frame.Origin, frame.YAxis);
            // This stub always returns true and gives plain frame coordinates. RhinoCommon returns
            // parameters in the face surface's domain and can return false when it fails.
            return true;
        }

        /// <summary>The frame at (u, v); its Z axis is the face's outward normal.</summary>
        public bool FrameAt(double u, double v, out Plane frame)
        {
            frame = Frame;
            frame.Origin = frame.Origin + frame.XAxis * u + frame.YAxis * v;
            return true;
        }
    }

    public class Brep : GeometryBase
    {
        const double Eps = 1e-6;

        public Brep() { Faces = new List<BrepFace>(); }

        public List<BrepFace> Faces { get; private set; }

        /// <summary>Eight corners: the bottom four in turn, then the top four above them.</summary>
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            Point3d[] c = corners.ToArray();
            Point3d centre = new Point3d(c.Average(p => p.X), c.Average(p => p.Y), c.Average(p => p.Z));
            int[][] loops = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            var brep = new Brep();
            foreach (int[] loop in loops)
            {
                List<Point3d> face = loop.Select(i => c[i]).ToList();
                Vector3d normal = Vector3d.CrossProduct(face[1] - face[0], face[2] - face[1]);
                if (Vector3d.Multiply(normal, face[0] - centre) < 0)
                {
                    face.Reverse();
                    normal = -normal;
                }
                brep.Faces.Add(new BrepFace(face, normal));
            }
            return brep;
        }

        /// <summary>One planar face whose normal follows the corner order.</summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var brep = new Brep();
            var corners = new List<Point3d> { corner1, corner2, corner3, corner4 };
            // This stub ignores tolerance.
            brep.Faces.Add(new BrepFace(corners, Vector3d.CrossProduct(corner2 - corner1, corner3 - corner2)));
            return brep;
        }

        /// <summary>
        /// Section planes normal to start-end, every interval from start up to end; each plane's
        /// face segments are chained into polylines, closed where a chain closes.
        /// </summary>
        public static Curve[] CreateContourCurves(Brep brepToContour, Point3d contourStart, Point3d contourEnd, double interval)
        {
            var curves = new List<Curve>();
            Vector3d direction = contourEnd - contourStart;
            double total = direction.Length;
            if (!(interval > 0) || !direction.Unitize()) return curves.ToArray();
            for (int k = 0; k * interval <= total + Eps; k++)
            {
                Point3d level = contourStart + direction * (k * interval);
                var segments = new List<Point3d[]>();
                foreach (BrepFace face in brepToContour.Faces)
                {
                    Point3d[] segment = Section(face, level, direction);
                    if (segment != null && !segments.Any(s => Same(s, segment))) segments.Add(segment);
                }
                curves.AddRange(Chain(segments));
            }
            return curves.ToArray();
        }

        static bool Same(Point3d[] a, Point3d[] b)
        {
            return (a[0].DistanceTo(b[0]) < Eps && a[1].DistanceTo(b[1]) < Eps) || (a[0].DistanceTo(b[1]) < Eps && a[1].DistanceTo(b[0]) < Eps);
        }

        // The segment where a convex face crosses the plane, or null (coplanar faces give none).
        static Point3d[] Section(BrepFace face, Point3d level, Vector3d normal)
        {
            List<Point3d> c = face.Corners;
            double[] d = c.Select(p => Vector3d.Multiply(p - level, normal)).ToArray();
            if (d.All(x => Math.Abs(x) < Eps)) return null;
            var hits = new List<Point3d>();
            for (int i = 0; i < c.Count; i++)
            {
                int j = (i + 1) % c.Count;
                if (Math.Abs(d[i]) < Eps) hits.Add(c[i]);
                else if (Math.Abs(d[j]) >= Eps && (d[i] < 0) != (d[j] < 0))
                    hits.Add(c[i] + (c[j] - c[i]) * (d[i] / (d[i] - d[j])));
            }
            if (hits.Count < 2 || hits[0].DistanceTo(hits[1]) < Eps) return null;
            return new[] { hits[0], hits[1] };
        }

        static List<Curve> Chain(List<Point3d[]> segments)
        {
            var result = new List<Curve>();
            var left = new List<Point3d[]>(segments);
            while (left.Count > 0)
            {
                var chain = new List<Point3d>(left[0]);
                left.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    for (int i = 0; i < left.Count; i++)
                    {
                        Point3d[] s = left[i];
                        Point3d end = chain[chain.Count - 1], start = chain[0];
                        if (s[0].DistanceTo(end) < Eps) chain.Add(s[1]);
                        else if (s[1].DistanceTo(end) < Eps) chain.Add(s[0]);
                        else if (s[1].DistanceTo(start) < Eps) chain.Insert(0, s[0]);
                        else if (s[0].DistanceTo(start) < Eps) chain.Insert(0, s[1]);
                        else continue;
                        left.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) < Eps) chain[chain.Count - 1] = chain[0];
                result.Add(new Curve(chain));
            }
            return result;
        }

        public override bool Transform(Transform xform)
        {
            foreach (BrepFace face in Faces)
            {
                for (int i = 0; i < face.Corners.Count; i++)
                {
                    Point3d p = face.Corners[i];
                    p.Transform(xform);
                    face.Corners[i] = p;
                }
                face.Normal.Transform(xform);
                face.Normal.Unitize();
            }
            return true;
        }
    }

    public class Surface : GeometryBase
    {
        /// <summary>Only SimpleMath.CheckAxisIntersection calls this, and no job calls that.</summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            // RhinoCommon builds the extruded surface here; this stub throws for any input.
            throw new NotSupportedException("Surface.CreateExtrusion is not part of the stand-in.");
        }

        /// <summary>
        /// Transforming a Surface throws in this stub; in RhinoCommon it moves the geometry and
        /// returns whether it succeeded.
        /// </summary>
        public override bool Transform(Transform xform) { throw new NotSupportedException(); }
    }

    public class Extrusion : GeometryBase
    {
        /// <summary>
        /// RhinoCommon converts the extrusion to a brep; this stub throws for any extrusion.
        /// </summary>
        public Brep ToBrep() { throw new NotSupportedException("Extrusion is not part of the stand-in."); }

        /// <summary>
        /// As with Surface, transforming an Extrusion throws here, unlike in RhinoCommon.
        /// </summary>
        public override bool Transform(Transform xform) { throw new NotSupportedException(); }
    }

    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new List<Point3d>();
            Faces = new List<int[]>();
        }

        public List<Point3d> Vertices { get; private set; }

        /// <summary>Zero-based vertex indices, three or four a face.</summary>
        public List<int[]> Faces { get; private set; }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point3d p = Vertices[i];
                p.Transform(xform);
                Vertices[i] = p;
            }
            return true;
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public class CurveIntersections
    {
        /// <summary>
        /// Nothing sets Count, so it is always zero here. In RhinoCommon it is the number of
        /// intersection events found.
        /// </summary>
        public int Count { get; private set; }
    }

    /// <summary>Only SimpleMath.CheckAxisIntersection calls these, and no job calls that.</summary>
    public static class Intersection
    {
        public static bool BrepSurface(Brep brep, Surface surface, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            throw new NotSupportedException("Intersection.BrepSurface is not part of the stand-in.");
        }

        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            throw new NotSupportedException("Intersection.CurveSurface is not part of the stand-in.");
        }
    }
}
