// Plain stand-in for Rhino's RhinoCommon (the CAD host), written for this project: value types and simple geometry.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        public override string ToString() => Format(X, Y, Z);

        internal static string Format(double x, double y, double z) =>
            string.Join(",", x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), z.ToString(CultureInfo.InvariantCulture));
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool Unitize()
        {
            double length = Length;
            if (length == 0) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => v * d;

        public override string ToString() => Point3d.Format(X, Y, Z);
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);

        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = Vector3d.Unit(normal);
            // A horizontal X axis, or world X when the normal is (anti)parallel to world Z.
            Vector3d x = Math.Abs(z.X) < 1e-12 && Math.Abs(z.Y) < 1e-12
                ? new Vector3d(1, 0, 0)
                : Vector3d.Unit(Vector3d.CrossProduct(new Vector3d(0, 0, 1), z));
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Vector3d x = Vector3d.Unit(xAxis);
            Vector3d z = Vector3d.Unit(Vector3d.CrossProduct(x, yAxis));
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
    }

    public struct Transform
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz) => new Transform
        {
            M00 = 1, M03 = dx,
            M11 = 1, M13 = dy,
            M22 = 1, M23 = dz,
            M33 = 1,
        };

        // The rigid motion taking plane `from` onto plane `to` (its axes onto their axes).
        internal static Transform PlaneToPlane(Plane from, Plane to)
        {
            Vector3d[] f = { from.XAxis, from.YAxis, from.ZAxis };
            Vector3d[] t = { to.XAxis, to.YAxis, to.ZAxis };
            var m = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                m[0, 0] += t[i].X * f[i].X; m[0, 1] += t[i].X * f[i].Y; m[0, 2] += t[i].X * f[i].Z;
                m[1, 0] += t[i].Y * f[i].X; m[1, 1] += t[i].Y * f[i].Y; m[1, 2] += t[i].Y * f[i].Z;
                m[2, 0] += t[i].Z * f[i].X; m[2, 1] += t[i].Z * f[i].Y; m[2, 2] += t[i].Z * f[i].Z;
            }
            Point3d o = from.Origin, p = to.Origin;
            return new Transform
            {
                M00 = m[0, 0], M01 = m[0, 1], M02 = m[0, 2], M03 = p.X - (m[0, 0] * o.X + m[0, 1] * o.Y + m[0, 2] * o.Z),
                M10 = m[1, 0], M11 = m[1, 1], M12 = m[1, 2], M13 = p.Y - (m[1, 0] * o.X + m[1, 1] * o.Y + m[1, 2] * o.Z),
                M20 = m[2, 0], M21 = m[2, 1], M22 = m[2, 2], M23 = p.Z - (m[2, 0] * o.X + m[2, 1] * o.Y + m[2, 2] * o.Z),
                M33 = 1,
            };
        }

        internal Point3d Apply(Point3d p)
        {
            double w = M30 * p.X + M31 * p.Y + M32 * p.Z + M33;
            if (w == 0) w = 1;
            return new Point3d(
                (M00 * p.X + M01 * p.Y + M02 * p.Z + M03) / w,
                (M10 * p.X + M11 * p.Y + M12 * p.Z + M13) / w,
                (M20 * p.X + M21 * p.Y + M22 * p.Z + M23) / w);
        }
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public Vector3d Diagonal => Max - Min;
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        internal static BoundingBox FromPoints(IEnumerable<Point3d> points)
        {
            BoundingBox box = Empty;
            foreach (Point3d p in points) box.Union(new BoundingBox(p, p));
            return box;
        }
    }

    public abstract class GeometryBase
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);

        // Applies xform in place.
        public abstract bool Transform(Transform xform);

        // Deep copy; subclasses holding arrays override it.
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }

        public Point3d Location { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform.Apply(Location); return true; }

        public override string ToString() => "Point " + Location;
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }

        public string Text { get; set; }
        public Point3d Point { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
        public override bool Transform(Transform xform) { Point = xform.Apply(Point); return true; }

        public override string ToString() => "TextDot " + Text + " " + Point;
    }

    // A text object; the plug-in only casts to it, so it holds its position alone.
    public class TextEntity : GeometryBase
    {
        public Point3d Location { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform.Apply(Location); return true; }
    }
}

namespace Rhino.Geometry.Intersect
{
    // Only here so that `using Rhino.Geometry.Intersect;` compiles; nothing here uses it beyond the import.
    internal static class Intersection
    {
    }
}
