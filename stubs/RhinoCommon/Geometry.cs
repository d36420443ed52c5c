// Stand-in for RhinoCommon (the Rhino host's geometry library), which no registry serves.
// Points, vectors, planes, transforms and intervals with the behaviour the plug-in calls.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        /// <summary>
        /// RhinoCommon's ZeroTolerance is 2^-32, about 2.3e-10. This smaller value lets Unitize and
        /// both VectorAngle overloads accept shorter vectors than RhinoCommon does.
        /// </summary>
        public const double ZeroTolerance = 1.0e-12;

        public static double ToRadians(double degrees) { return degrees * Math.PI / 180.0; }

        public static double ToDegrees(double radians) { return radians * 180.0 / Math.PI; }
    }
}

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) : this() { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public static Point3d Unset { get { return new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); } }

        public double DistanceTo(Point3d other) { return (this - other).Length; }

        public void Transform(Transform xform)
        {
            double[] r = xform.Apply(X, Y, Z, 1.0);
            double w = r[3] == 0 ? 1.0 : r[3];
            X = r[0] / w; Y = r[1] / w; Z = r[2] / w;
        }

        public static Point3d Add(Point3d point, Vector3d vector) { return point + vector; }
        public static Point3d Add(Point3d point, Point3d other) { return new Point3d(point.X + other.X, point.Y + other.Y, point.Z + other.Z); }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.Equals(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.Equals(b); }

        public bool Equals(Point3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Point3d && Equals((Point3d)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z) : this() { X = x; Y = y; Z = z; }
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public static Vector3d Zero { get { return new Vector3d(0, 0, 0); } }
        public static Vector3d Unset { get { return new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); } }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public bool Unitize()
        {
            double length = Length;
            if (length <= RhinoMath.ZeroTolerance) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        /// <summary>Only the 3x3 part of the transform acts on a vector.</summary>
        public void Transform(Transform xform)
        {
            double[] r = xform.Apply(X, Y, Z, 0.0);
            X = r[0]; Y = r[1]; Z = r[2];
        }

        public static Vector3d Subtract(Vector3d a, Vector3d b) { return a - b; }

        public static double Multiply(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>The angle between a and b, in [0, pi]; a zero vector gives UnsetValue.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double lengths = a.Length * b.Length;
            if (lengths <= RhinoMath.ZeroTolerance) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, Multiply(a, b) / lengths)));
        }

        /// <summary>
        /// Both vectors are projected on the plane's X and Y axes; the angle from a to b is measured
        /// positive about the plane's Z axis, in [0, 2pi). A zero projection gives UnsetValue.
        /// </summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = Multiply(a, plane.XAxis), ay = Multiply(a, plane.YAxis);
            double bx = Multiply(b, plane.XAxis), by = Multiply(b, plane.YAxis);
            if (Math.Sqrt(ax * ax + ay * ay) <= RhinoMath.ZeroTolerance || Math.Sqrt(bx * bx + by * by) <= RhinoMath.ZeroTolerance)
                return RhinoMath.UnsetValue;
            double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            if (angle < 0) angle += 2.0 * Math.PI;
            if (angle >= 2.0 * Math.PI - 1e-9) angle = 0;
            return angle;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
        public static Vector3d operator *(Vector3d a, double f) { return new Vector3d(a.X * f, a.Y * f, a.Z * f); }
        public static Vector3d operator *(double f, Vector3d a) { return a * f; }
        public static Vector3d operator /(Vector3d a, double f) { return new Vector3d(a.X / f, a.Y / f, a.Z / f); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.Equals(b); }
        public static bool operator !=(Vector3d a, Vector3d b) { return !a.Equals(b); }

        public bool Equals(Vector3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Vector3d && Equals((Vector3d)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
    }

    public struct Plane : IEquatable<Plane>
    {
        /// <summary>
        /// Z is the unitized normal. X is the world axis that follows the normal's largest
        /// component (X after Z, Y after X, Z after Y) made perpendicular to it; Y = Z x X.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal) : this()
        {
            Vector3d z = normal;
            z.Unitize();
            double ax = Math.Abs(z.X), ay = Math.Abs(z.Y), az = Math.Abs(z.Z);
            Vector3d reference = (az >= ax && az >= ay) ? Vector3d.XAxis : (ax >= ay ? Vector3d.YAxis : Vector3d.ZAxis);
            Vector3d x = reference - z * Vector3d.Multiply(reference, z);
            x.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        /// <summary>X unitized, Y made perpendicular to it and unitized, Z = X x Y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) : this()
        {
            Vector3d x = xDirection;
            x.Unitize();
            Vector3d y = yDirection - x * Vector3d.Multiply(yDirection, x);
            y.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = y;
            ZAxis = Vector3d.CrossProduct(x, y);
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal { get { return ZAxis; } }

        public static Plane WorldXY { get { return new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis); } }

        /// <summary>Rotates the plane about an axis through its own origin.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            return Transform(Geometry.Transform.Rotation(angle, axis, Origin));
        }

        public bool Translate(Vector3d delta)
        {
            Origin = Origin + delta;
            return true;
        }

        public bool Transform(Transform xform)
        {
            Point3d origin = Origin;
            origin.Transform(xform);
            Vector3d x = XAxis, y = YAxis;
            x.Transform(xform);
            y.Transform(xform);
            x.Unitize();
            y.Unitize();
            Vector3d z = Vector3d.CrossProduct(x, y);
            z.Unitize();
            Origin = origin; XAxis = x; YAxis = y; ZAxis = z;
            return true;
        }

        public bool Equals(Plane other) { return Origin == other.Origin && XAxis == other.XAxis && YAxis == other.YAxis && ZAxis == other.ZAxis; }
        public override bool Equals(object obj) { return obj is Plane && Equals((Plane)obj); }
        public override int GetHashCode() { return Origin.GetHashCode() ^ (ZAxis.GetHashCode() * 31); }
    }

    /// <summary>A 4x4 matrix acting on column vectors, so A * B applies B first.</summary>
    public struct Transform
    {
        readonly double[] m;

        Transform(double[] values) { m = values; }

        /// <summary>
        /// A default Transform has a null m, and this stub reads it as the identity matrix.
        /// RhinoCommon's default Transform is the all-zero matrix, and its identity comes from
        /// Transform.Identity.
        /// </summary>
        double this[int row, int column] { get { return m == null ? (row == column ? 1.0 : 0.0) : m[row * 4 + column]; } }

        internal double[] Apply(double x, double y, double z, double w)
        {
            double[] r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = this[i, 0] * x + this[i, 1] * y + this[i, 2] * z + this[i, 3] * w;
            return r;
        }

        public static Transform Translation(Vector3d motion)
        {
            return new Transform(new double[] { 1, 0, 0, motion.X, 0, 1, 0, motion.Y, 0, 0, 1, motion.Z, 0, 0, 0, 1 });
        }

        /// <summary>Right-handed rotation by angle radians about axis through center.</summary>
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis;
            u.Unitize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r =
            {
                c + u.X * u.X * t, u.X * u.Y * t - u.Z * s, u.X * u.Z * t + u.Y * s,
                u.Y * u.X * t + u.Z * s, c + u.Y * u.Y * t, u.Y * u.Z * t - u.X * s,
                u.Z * u.X * t - u.Y * s, u.Z * u.Y * t + u.X * s, c + u.Z * u.Z * t
            };
            return Linear(r, center);
        }

        /// <summary>Rotation about the world Z axis through center.</summary>
        public static Transform Rotation(double angle, Point3d center)
        {
            return Rotation(angle, Vector3d.ZAxis, center);
        }

        /// <summary>Projects every point along the plane's normal onto the plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.ZAxis;
            double[] r =
            {
                1 - n.X * n.X, -n.X * n.Y, -n.X * n.Z,
                -n.Y * n.X, 1 - n.Y * n.Y, -n.Y * n.Z,
                -n.Z * n.X, -n.Z * n.Y, 1 - n.Z * n.Z
            };
            return Linear(r, plane.Origin);
        }

        // 3x3 part r acting about the fixed point center.
        static Transform Linear(double[] r, Point3d center)
        {
            double[] v = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) v[i * 4 + j] = r[i * 3 + j];
                double[] c = { center.X, center.Y, center.Z };
                v[i * 4 + 3] = c[i] - (r[i * 3] * c[0] + r[i * 3 + 1] * c[1] + r[i * 3 + 2] * c[2]);
            }
            v[15] = 1;
            return new Transform(v);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[] v = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        v[i * 4 + j] += a[i, k] * b[k, j];
            return new Transform(v);
        }
    }

    public struct Interval
    {
        public Interval(double t0, double t1) : this() { T0 = t0; T1 = t1; }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min { get { return Math.Min(T0, T1); } }
        public double Max { get { return Math.Max(T0, T1); } }
    }
}
