// Stand-in for RhinoCommon (the Rhino host's geometry library), which no registry serves.
// Every curve is a polyline; its parameter is the arc length from the start of its domain.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public abstract bool Transform(Transform xform);
    }

    public class Curve : GeometryBase
    {
        const double Eps = 1e-9;
        List<Point3d> points;
        double[] lengths;
        double domainStart;

        internal Curve(IEnumerable<Point3d> vertices)
        {
            points = vertices.ToList();
            Measure();
        }

        void Measure()
        {
            lengths = new double[points.Count];
            for (int i = 1; i < points.Count; i++)
                lengths[i] = lengths[i - 1] + points[i].DistanceTo(points[i - 1]);
        }

        double Length { get { return lengths[lengths.Length - 1]; } }

        /// <summary>
        /// A polyline through the points, closed when the first point equals the last; null for
        /// fewer than two points.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            return points.Count() < 2 ? null : new Curve(points);
        }

        public bool IsClosed
        {
            get { return points.Count > 3 && points[0].DistanceTo(points[points.Count - 1]) < Eps; }
        }

        public Point3d PointAtStart { get { return points[0]; } }

        public double GetLength() { return Length; }

        // Arc length of t from the domain start: wrapped on a closed curve, clamped on an open one.
        double ArcLength(double t)
        {
            double s = t - domainStart;
            if (IsClosed && Length > 0)
            {
                s %= Length;
                if (s < 0) s += Length;
                if (s > Length - Eps) s = 0;
            }
            return Math.Max(0, Math.Min(Length, s));
        }

        // The last segment of non-zero length that starts at or before s.
        int Segment(double s, out double fraction)
        {
            int k = 0;
            for (int i = 0; i < points.Count - 1; i++)
                if (lengths[i] <= s + Eps && lengths[i + 1] - lengths[i] > Eps) k = i;
            double length = lengths[k + 1] - lengths[k];
            fraction = length > 0 ? Math.Max(0, Math.Min(1, (s - lengths[k]) / length)) : 0;
            return k;
        }

        public Point3d PointAt(double t)
        {
            if (points.Count == 1) return points[0];
            double f;
            int k = Segment(ArcLength(t), out f);
            return points[k] + (points[k + 1] - points[k]) * f;
        }

        public Point3d PointAtLength(double length) { return PointAt(domainStart + length); }

        /// <summary>The unit direction of the segment at t; at a vertex, the outgoing one.</summary>
        public Vector3d TangentAt(double t)
        {
            if (points.Count == 1) return Vector3d.Zero;
            double f;
            int k = Segment(ArcLength(t), out f);
            Vector3d tangent = points[k + 1] - points[k];
            tangent.Unitize();
            return tangent;
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            double best = double.MaxValue;
            t = domainStart;
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector3d d = points[i + 1] - points[i];
                double length = d.Length;
                double f = length > 0 ? Math.Max(0, Math.Min(length, Vector3d.Multiply(testPoint - points[i], d) / length)) : 0;
                double distance = (points[i] + (length > 0 ? d * (f / length) : Vector3d.Zero)).DistanceTo(testPoint);
                if (distance < best - Eps)
                {
                    best = distance;
                    t = domainStart + lengths[i] + f;
                }
            }
            return true;
        }

        /// <summary>Parameters at equal lengths: n on a closed curve, n + 1 on an open one.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1) return null;
            var result = new List<double>();
            int last = IsClosed ? segmentCount - 1 : segmentCount;
            for (int k = 0; k <= last; k++)
                result.Add(domainStart + Length * k / segmentCount);
            return result.ToArray();
        }

        public Curve[] DuplicateSegments()
        {
            var segments = new List<Curve>();
            for (int i = 0; i < points.Count - 1; i++)
                if (lengths[i + 1] - lengths[i] > Eps)
                    segments.Add(new Curve(new[] { points[i], points[i + 1] }));
            return segments.ToArray();
        }

        /// <summary>Starts a closed curve at t; its domain then starts at t.</summary>
        public bool ChangeClosedCurveSeam(double t)
        {
            if (!IsClosed) return false;
            double f;
            int k = Segment(ArcLength(t), out f);
            Point3d seam = PointAt(t);
            List<Point3d> unique = points.GetRange(0, points.Count - 1);
            int start = unique.FindIndex(p => p.DistanceTo(seam) < Eps);
            var ring = new List<Point3d>();
            if (start < 0)
            {
                ring.Add(seam);
                start = k + 1;
            }
            for (int i = 0; i < unique.Count; i++) ring.Add(unique[(start + i) % unique.Count]);
            ring.Add(ring[0]);
            points = ring;
            Measure();
            domainStart = t;
            return true;
        }

        /// <summary>Reverses the direction; the domain [t0, t1] becomes [-t1, -t0].</summary>
        public bool Reverse()
        {
            points.Reverse();
            domainStart = -(domainStart + Length);
            Measure();
            return true;
        }

        // Closed curves compare their turning sense, open ones their start-to-end direction.
        public static bool DoDirectionsMatch(Curve curveA, Curve curveB)
        {
            if (curveA.IsClosed && curveB.IsClosed)
                return Vector3d.Multiply(curveA.AreaNormal(), curveB.AreaNormal()) > 0;
            Vector3d a = curveA.points[curveA.points.Count - 1] - curveA.points[0];
            Vector3d b = curveB.points[curveB.points.Count - 1] - curveB.points[0];
            return Vector3d.Multiply(a, b) >= 0;
        }

        Vector3d AreaNormal()
        {
            Vector3d sum = Vector3d.Zero;
            for (int i = 0; i < points.Count - 1; i++)
                sum += Vector3d.CrossProduct(new Vector3d(points[i]), new Vector3d(points[i + 1]));
            return sum;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point3d p = points[i];
                p.Transform(xform);
                points[i] = p;
            }
            Measure();
            return true;
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) : this() { From = from; To = to; }

        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Curve ToNurbsCurve() { return new Curve(new[] { From, To }); }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline() { }

        public Polyline(IEnumerable<Point3d> points) : base(points) { }
    }
}
