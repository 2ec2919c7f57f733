// Stands in for the netDxf package's Polyline2D, Polyline2DVertex and Polyline3D: a LWPOLYLINE
// or 2D POLYLINE with bulges, a 3D POLYLINE. Only the members VelviLin calls.
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.IO;

namespace netDxf.Entities
{
    public class Polyline2DVertex
    {
        public Polyline2DVertex(double x, double y) { Position = new Vector2(x, y); }

        internal Polyline2DVertex(Vector2 position, double bulge = 0) { Position = position; Bulge = bulge; }

        /// <summary>
        /// Only position and bulge are exposed. netDxf's vertex also has StartWidth and EndWidth;
        /// here the width codes 40 and 41 of a LWPOLYLINE are only carried back as read.
        /// </summary>
        public Vector2 Position { get; set; }
        public double Bulge { get; set; }

        // The LWPOLYLINE pairs of this vertex as read, written back while the vertex is unchanged.
        internal List<Pair> Read;
        internal Vector2 ReadPosition;
        internal double ReadBulge;
    }

    public class Polyline2D : EntityObject
    {
        private const string M = "AcDbPolyline";

        internal Polyline2D() { }

        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed = false)
        {
            Vertexes.AddRange(vertexes);
            IsClosed = isClosed;
        }

        public List<Polyline2DVertex> Vertexes { get; } = new List<Polyline2DVertex>();
        /// <summary>
        /// The setter is internal here, so other code can close a polyline only through the
        /// constructor. In netDxf, IsClosed can be set by any caller.
        /// </summary>
        public bool IsClosed { get; internal set; }

        public override object Clone()
            => CopyTo(new Polyline2D(Vertexes.Select(v => new Polyline2DVertex(v.Position, v.Bulge)), IsClosed));

        /// <summary>The outline as points, each bulged segment turned into <paramref name="precision"/> chords.</summary>
        public List<Vector2> PolygonalVertexes(int precision, double weldThreshold, double bulgeThreshold)
        {
            var points = new List<Vector2>();
            int n = Vertexes.Count;
            for (int i = 0; i < n; i++)
            {
                var a = Vertexes[i];
                Add(points, a.Position, weldThreshold);
                if (i == n - 1 && !IsClosed) break;
                var b = Vertexes[(i + 1) % n].Position;
                if (Math.Abs(a.Bulge) <= bulgeThreshold || precision < 2) continue;
                // The arc through a and b: included angle 4·atan(bulge), centre on the chord's normal.
                double angle = 4 * Math.Atan(a.Bulge);
                double dx = b.X - a.Position.X, dy = b.Y - a.Position.Y, chord = Math.Sqrt(dx * dx + dy * dy);
                if (chord == 0) continue;
                double radius = chord / (2 * Math.Sin(angle / 2));
                double h = radius * Math.Cos(angle / 2);
                double cx = (a.Position.X + b.X) / 2 - h * dy / chord, cy = (a.Position.Y + b.Y) / 2 + h * dx / chord;
                double start = Math.Atan2(a.Position.Y - cy, a.Position.X - cx), r = Math.Abs(radius);
                for (int k = 1; k < precision; k++)
                {
                    double t = start + angle * k / precision;
                    Add(points, new Vector2(cx + r * Math.Cos(t), cy + r * Math.Sin(t)), weldThreshold);
                }
            }
            return points;
        }

        private static void Add(List<Vector2> points, Vector2 p, double weld)
        {
            if (points.Count > 0 && Math.Abs(points[^1].X - p.X) <= weld && Math.Abs(points[^1].Y - p.Y) <= weld) return;
            points.Add(p);
        }

        internal override void Read(List<Record> group)
        {
            base.Read(group);
            var r = group[0];
            IsClosed = ((int)r.Num(70) & 1) != 0;
            if (r.Type == "POLYLINE")
            {
                foreach (var v in group.Where(g => g.Type == "VERTEX"))
                    Vertexes.Add(new Polyline2DVertex(new Vector2(v.Num(10), v.Num(20)), v.Num(42)));
                return;
            }
            var (s, e) = r.Segment(M);
            Polyline2DVertex current = null;
            for (int i = s; i < e; i++)
            {
                var p = r.Pairs[i];
                if (p.Code == 10)
                {
                    current = new Polyline2DVertex(Record.ParseNum(p.Value), 0) { Read = new List<Pair>() };
                    Vertexes.Add(current);
                }
                if (current == null || !(p.Code is 10 or 20 or 40 or 41 or 42 or 91)) continue;
                current.Read.Add(p);
                if (p.Code == 20) current.Position = new Vector2(current.Position.X, Record.ParseNum(p.Value));
                if (p.Code == 42) current.Bulge = Record.ParseNum(p.Value);
            }
            foreach (var v in Vertexes) { v.ReadPosition = v.Position; v.ReadBulge = v.Bulge; }
        }

        internal override Record Template() => NewRecord("LWPOLYLINE", M, (90, "0"), (70, "0"));

        internal override void Write(List<Record> group, WriteContext ctx)
        {
            var r = group[0];
            if (r.Type == "POLYLINE")
            {
                r.SetInt("AcDb2dPolyline", 70, ((int)r.Num(70) & ~1) | (IsClosed ? 1 : 0));
                SetVertexRecords(group, Vertexes.Count, (v, i) =>
                {
                    v.SetNum("AcDb2dVertex", 10, Vertexes[i].Position.X);
                    v.SetNum("AcDb2dVertex", 20, Vertexes[i].Position.Y);
                    if (Vertexes[i].Bulge != 0 || v.Find("AcDb2dVertex", 42) >= 0) v.SetNum("AcDb2dVertex", 42, Vertexes[i].Bulge);
                }, () => NewRecord("VERTEX", "AcDbVertex", (100, "AcDb2dVertex"), (10, "0"), (20, "0"), (30, "0")));
                return;
            }
            r.SetInt(M, 90, Vertexes.Count);
            r.SetInt(M, 70, ((int)r.Num(70) & ~1) | (IsClosed ? 1 : 0));
            var (s, e) = r.Segment(M);
            int at = -1;
            for (int i = e - 1; i >= s; i--)
            {
                if (r.Pairs[i].Code is 10 or 20 or 40 or 41 or 42 or 91) { r.Pairs.RemoveAt(i); at = i; }
            }
            if (at < 0) at = r.Segment(M).End;
            var pairs = new List<Pair>();
            foreach (var v in Vertexes)
            {
                if (v.Read != null && v.Position.Equals(v.ReadPosition) && v.Bulge == v.ReadBulge)
                {
                    pairs.AddRange(v.Read);
                    continue;
                }
                pairs.Add(new Pair(10, Record.Format(v.Position.X)));
                pairs.Add(new Pair(20, Record.Format(v.Position.Y)));
                if (v.Read != null) pairs.AddRange(v.Read.Where(p => p.Code is 40 or 41 or 91));
                if (v.Bulge != 0) pairs.Add(new Pair(42, Record.Format(v.Bulge)));
            }
            r.Pairs.InsertRange(at, pairs);
        }
    }

    public class Polyline3D : EntityObject
    {
        /// <summary>
        /// There is no public constructor here, and IsClosed cannot be set from outside, so other
        /// code gets a Polyline3D only by reading or cloning. netDxf's Polyline3D has public
        /// constructors, one of them taking the vertices.
        /// </summary>
        internal Polyline3D() { }

        public List<Vector3> Vertexes { get; } = new List<Vector3>();
        public bool IsClosed { get; internal set; }

        public override object Clone()
        {
            var c = CopyTo(new Polyline3D { IsClosed = IsClosed });
            c.Vertexes.AddRange(Vertexes);
            return c;
        }

        internal override void Read(List<Record> group)
        {
            base.Read(group);
            IsClosed = ((int)group[0].Num(70) & 1) != 0;
            foreach (var v in group.Where(g => g.Type == "VERTEX")) Vertexes.Add(ReadPoint(v, 10));
        }

        internal override Record Template() => NewRecord("POLYLINE", "AcDb3dPolyline", (66, "1"), (10, "0"), (20, "0"), (30, "0"), (70, "8"));

        internal override void Write(List<Record> group, WriteContext ctx)
        {
            group[0].SetInt("AcDb3dPolyline", 70, ((int)group[0].Num(70) & ~1) | (IsClosed ? 1 : 0));
            SetVertexRecords(group, Vertexes.Count, (v, i) => SetPoint(v, "AcDb3dPolylineVertex", 10, Vertexes[i]),
                () => NewRecord("VERTEX", "AcDbVertex", (100, "AcDb3dPolylineVertex"), (10, "0"), (20, "0"), (30, "0"), (70, "32")));
        }
    }
}
