// Plain stand-in for Rhino's RhinoCommon (the CAD host), written for this project: a surface is a four-cornered
// planar patch and a brep a set of planar polygon faces. The Unroller only lays a brep that is already flat (all
// faces in one plane) onto world XY; this stand-in does not unfold bent breps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum LoftType { Normal, Loose, Tight, Straight, Developable, Uniform }

    public class Surface : GeometryBase
    {
        private Point3d a, b, c, d;

        public Surface(Point3d a, Point3d b, Point3d c, Point3d d) { this.a = a; this.b = b; this.c = c; this.d = d; }

        private Vector3d Normal => Vector3d.Unit(Vector3d.CrossProduct(b - a, d - a));

        public Surface Offset(double distance, double tolerance)
        {
            Vector3d move = Normal * distance;
            return new Surface(a + move, b + move, c + move, d + move);
        }

        public Brep ToBrep()
        {
            var brep = new Brep();
            brep.AddFace(new[] { a, b, c, d });
            return brep;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(new[] { a, b, c, d });

        public override bool Transform(Transform xform)
        {
            a = xform.Apply(a); b = xform.Apply(b); c = xform.Apply(c); d = xform.Apply(d);
            return true;
        }
    }

    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }

    public class Brep : GeometryBase
    {
        private const double EdgeTolerance = 1e-6;
        private readonly List<Point3d[]> faces = new List<Point3d[]>();

        // Each face is a closed loop without the repeated closing point.
        public IReadOnlyList<Point3d[]> Faces => faces;

        internal void AddFace(Point3d[] loop) => faces.Add((Point3d[])loop.Clone());

        public void Append(Brep other)
        {
            foreach (Point3d[] face in other.faces) AddFace(face);
        }

        public Brep DuplicateBrep()
        {
            var copy = new Brep();
            copy.Append(this);
            return copy;
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        // Every edge once, in face order then loop order; edges shared by two faces are listed once.
        public BrepEdge[] Edges
        {
            get
            {
                var edges = new List<BrepEdge>();
                foreach (Point3d[] face in faces)
                {
                    for (int i = 0; i < face.Length; i++)
                    {
                        Point3d p = face[i], q = face[(i + 1) % face.Length];
                        if (!edges.Any(e => SameEdge(e.PointAtStart, e.PointAtEnd, p, q, EdgeTolerance))) edges.Add(new BrepEdge(p, q));
                    }
                }
                return edges.ToArray();
            }
        }

        public Curve[] DuplicateEdgeCurves() => Edges.Select(e => e.DuplicateCurve()).ToArray();

        private static bool SameEdge(Point3d a0, Point3d a1, Point3d b0, Point3d b1, double tolerance) =>
            (a0.DistanceTo(b0) <= tolerance && a1.DistanceTo(b1) <= tolerance) ||
            (a0.DistanceTo(b1) <= tolerance && a1.DistanceTo(b0) <= tolerance);

        // Newell's method: the unit normal of a planar polygon loop.
        internal static Vector3d FaceNormal(Point3d[] face)
        {
            var n = Vector3d.Zero;
            for (int i = 0; i < face.Length; i++)
            {
                Point3d p = face[i], q = face[(i + 1) % face.Length];
                n += new Vector3d((p.Y - q.Y) * (p.Z + q.Z), (p.Z - q.Z) * (p.X + q.X), (p.X - q.X) * (p.Y + q.Y));
            }
            return Vector3d.Unit(n);
        }

        // Ruled faces between segment i of each section and segment i of the next one.
        private static Brep Ruled(IList<Point3d[]> sections, bool closed)
        {
            var brep = new Brep();
            int count = sections.Count;
            for (int k = 0; k < (closed && count > 2 ? count : count - 1); k++)
            {
                Point3d[] s = sections[k], t = sections[(k + 1) % count];
                for (int i = 0; i + 1 < Math.Min(s.Length, t.Length); i++)
                    brep.AddFace(new[] { s[i], s[i + 1], t[i + 1], t[i] });
            }
            return brep;
        }

        // Straight lofts only; the plug-in passes no start or end point (Point3d.Unset).
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            // Only each curve's vertex list is used. loftType is ignored, so every loft comes out
            // ruled, unlike RhinoCommon, which builds smooth Normal, Loose and Tight lofts.
            var sections = curves.Select(c => c.Points).ToList();
            return sections.Count < 2 ? new Brep[0] : new[] { Ruled(sections, closed) };
        }

        /// <summary>
        /// The shape is only moved along the rail and never turned, and closed and tolerance are
        /// ignored. RhinoCommon's sweep instead turns the shape to follow the rail's direction.
        /// </summary>
        public static Brep[] CreateFromSweep(Curve rail, Curve shape, bool closed, double tolerance)
        {
            // A closed rail repeats its start point, so its last copy meets the first and no extra closing is needed.
            Point3d[] railPoints = rail.Points;
            Point3d[] shapePoints = shape.Points;
            var sections = railPoints.Select(r => shapePoints.Select(p => p + (r - railPoints[0])).ToArray()).ToList();
            return new[] { Ruled(sections, false) };
        }

        // Closes each planar loop of naked edges (edges of one face only) with a face; null when no hole is capped.
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = faces.SelectMany(f => f.Select((p, i) => (From: p, To: f[(i + 1) % f.Length]))).ToList();
            naked = naked.Where(e => naked.Count(o => SameEdge(e.From, e.To, o.From, o.To, tolerance)) == 1).ToList();
            Brep capped = DuplicateBrep();
            while (naked.Count > 0)
            {
                var loop = new List<Point3d> { naked[0].From };
                Point3d end = naked[0].To;
                naked.RemoveAt(0);
                int next;
                while ((next = naked.FindIndex(e => e.From.DistanceTo(end) <= tolerance || e.To.DistanceTo(end) <= tolerance)) >= 0)
                {
                    loop.Add(end);
                    end = naked[next].From.DistanceTo(end) <= tolerance ? naked[next].To : naked[next].From;
                    naked.RemoveAt(next);
                }
                Point3d[] points = loop.ToArray();
                Vector3d normal = FaceNormal(points);
                if (points.Length > 2 && end.DistanceTo(points[0]) <= tolerance && normal.Length > 0 &&
                    points.All(p => Math.Abs(Vector3d.Dot(p - points[0], normal)) <= tolerance))
                    capped.AddFace(points);
            }
            return capped.faces.Count > faces.Count ? capped : null;
        }

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            List<Brep> breps = brepsToJoin.ToList();
            List<BrepEdge[]> edges = breps.Select(b => b.Edges).ToList();
            int[] parent = Enumerable.Range(0, breps.Count).ToArray();
            int Root(int i) => parent[i] == i ? i : parent[i] = Root(parent[i]);
            for (int i = 0; i < breps.Count; i++)
                for (int j = i + 1; j < breps.Count; j++)
                    if (edges[i].Any(e => edges[j].Any(f => SameEdge(e.PointAtStart, e.PointAtEnd, f.PointAtStart, f.PointAtEnd, tolerance))))
                        parent[Root(j)] = Root(i);

            var result = new List<Brep>();
            foreach (var group in Enumerable.Range(0, breps.Count).GroupBy(Root))
            {
                // Snap corners within tolerance onto one vertex so the joined faces share their edges exactly.
                var vertices = new List<Point3d>();
                Point3d Snap(Point3d p)
                {
                    foreach (Point3d v in vertices) if (v.DistanceTo(p) <= tolerance) return v;
                    vertices.Add(p);
                    return p;
                }
                var joined = new Brep();
                foreach (int i in group)
                    foreach (Point3d[] face in breps[i].faces) joined.faces.Add(face.Select(Snap).ToArray());
                result.Add(joined);
            }
            return result.ToArray();
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(faces.SelectMany(f => f));

        public override bool Transform(Transform xform)
        {
            foreach (Point3d[] face in faces)
                for (int i = 0; i < face.Length; i++) face[i] = xform.Apply(face[i]);
            return true;
        }

        public override string ToString()
        {
            BoundingBox box = GetBoundingBox(true);
            return $"Brep {faces.Count} faces {box.Min} .. {box.Max}";
        }
    }

    public class Unroller
    {
        private readonly Brep brep;
        private readonly List<Curve> curves = new List<Curve>();

        public Unroller(Brep brep) { this.brep = brep; }

        public void AddFollowingGeometry(Curve curve) => curves.Add(curve);

        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots)
        {
            unrolledCurves = null;
            unrolledPoints = null;
            unrolledDots = null;
            if (brep.Faces.Count == 0) return null;

            Point3d[] first = brep.Faces[0];
            Vector3d normal = Brep.FaceNormal(first);
            Vector3d xAxis = first[1] - first[0];
            if (brep.Faces.SelectMany(f => f).Any(p => Math.Abs(Vector3d.Dot(p - first[0], normal)) > 1e-6)) return null;

            Transform xform = Transform.PlaneToPlane(new Plane(first[0], xAxis, Vector3d.CrossProduct(normal, xAxis)), Plane.WorldXY);
            Brep flat = brep.DuplicateBrep();
            flat.Transform(xform);
            unrolledCurves = curves.Select(c => c.DuplicateCurve()).ToArray();
            foreach (Curve curve in unrolledCurves) curve.Transform(xform);
            unrolledPoints = new Point3d[0];
            unrolledDots = new TextDot[0];
            return new[] { flat };
        }
    }
}
