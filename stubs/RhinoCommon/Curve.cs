// Plain stand-in for Rhino's RhinoCommon (the CAD host), written for this project: a curve is a polyline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveOrientation { Undefined, Clockwise, CounterClockwise }

    public class Curve : GeometryBase
    {
        private Point3d[] points;

        public Curve(IEnumerable<Point3d> points) { this.points = points.ToArray(); }

        public Point3d[] Points => (Point3d[])points.Clone();
        public Interval Domain => new Interval(0, points.Length - 1);
        public Point3d PointAtStart => points[0];
        public Point3d PointAtEnd => points[points.Length - 1];
        public bool IsClosed => points.Length > 2 && PointAtStart.DistanceTo(PointAtEnd) < 1e-9;

        // Index of the segment holding t: at an inner vertex the segment that starts there, at the end the last one.
        private int Segment(double t) => Math.Max(0, Math.Min(points.Length - 2, (int)Math.Floor(t)));

        public Point3d PointAt(double t)
        {
            int i = Segment(t);
            return points[i] + (points[i + 1] - points[i]) * (t - i);
        }

        public Vector3d TangentAt(double t)
        {
            int i = Segment(t);
            return Vector3d.Unit(points[i + 1] - points[i]);
        }

        public bool PerpendicularFrameAt(double t, out Plane plane)
        {
            Vector3d tangent = TangentAt(t);
            // The frame's X axis is whatever the Plane constructor picks for this normal. Rhino
            // instead keeps rotation minimal between neighbouring frames, so frames here may twist
            // along the curve.
            plane = new Plane(PointAt(t), tangent);
            return tangent.Length > 0;
        }

        public bool Reverse() { Array.Reverse(points); return true; }

        public Curve DuplicateCurve() => new Curve(points);
        public override GeometryBase Duplicate() => DuplicateCurve();

        public double GetLength()
        {
            double length = 0;
            for (int i = 0; i + 1 < points.Length; i++) length += points[i].DistanceTo(points[i + 1]);
            return length;
        }

        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            double area = 0;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector3d a = points[i] - plane.Origin, b = points[i + 1] - plane.Origin;
                area += Vector3d.Dot(a, plane.XAxis) * Vector3d.Dot(b, plane.YAxis) - Vector3d.Dot(b, plane.XAxis) * Vector3d.Dot(a, plane.YAxis);
            }
            if (Math.Abs(area) < 1e-12) return CurveOrientation.Undefined;
            return area > 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Length; i++) points[i] = xform.Apply(points[i]);
            return true;
        }

        public override string ToString() => "Curve " + string.Join(" ", points);
    }

    public struct Rectangle3d
    {
        private readonly Plane plane;
        private readonly Interval x, y;

        public Rectangle3d(Plane plane, Interval xSize, Interval ySize) { this.plane = plane; x = xSize; y = ySize; }

        private Point3d Corner(double u, double v) => plane.Origin + plane.XAxis * u + plane.YAxis * v;

        public Curve ToNurbsCurve() => new Curve(new[]
        {
            Corner(x.Min, y.Min), Corner(x.Max, y.Min), Corner(x.Max, y.Max), Corner(x.Min, y.Max), Corner(x.Min, y.Min),
        });
    }
}
