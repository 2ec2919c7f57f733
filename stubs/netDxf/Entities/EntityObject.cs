// Stands in for the netDxf package's EntityObject: layer, colour and line weight of every
// entity, plus the records it was read from, written back with those values set.
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.IO;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        // The entity's records as read: the entity, then its VERTEX/ATTRIB records and SEQEND.
        internal List<Record> Raw;
        internal DxfDocument Document;

        public Layer Layer { get; set; }
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Lineweight Lineweight { get; set; } = Lineweight.ByLayer;

        public abstract object Clone();

        internal virtual void Read(List<Record> group)
        {
            var r = group[0];
            Color = AciColor.FromCodes(r.Get(62), r.Get(420), 256);
            Lineweight = (Lineweight)(short)r.Num(370, -1);
        }

        /// <summary>The record of an entity made here, with an empty handle.</summary>
        internal virtual Record Template() => throw new InvalidOperationException();

        /// <summary>Sets the entity's own values in its records; an entity that is not modelled
        /// is written back as it was read.</summary>
        internal virtual void Write(List<Record> group, WriteContext ctx) { }

        internal List<Record> ToRecords(WriteContext ctx)
        {
            Raw ??= new List<Record> { Template() };
            Write(Raw, ctx);
            string owner = ctx.ModelSpace;
            foreach (var r in Raw)
            {
                int h = r.Pairs.FindIndex(p => p.Code == 5);
                if (h < 0 || r.Pairs[h].Value.Trim().Length > 0) continue;
                r.Pairs[h] = new Pair(5, ctx.NewHandle());
                int o = r.Pairs.FindIndex(p => p.Code == 330);
                if (o >= 0) r.Pairs[o] = new Pair(330, owner);
                else r.Pairs.Insert(h + 1, new Pair(330, owner));
                if (r == Raw[0]) owner = r.Pairs[h].Value;
            }
            foreach (var r in Raw)
                r.SetText("AcDbEntity", 8, Layer?.Name ?? "0", ctx.Encoding);
            var e = Raw[0];
            if (Color.UseTrueColor) e.SetInt("AcDbEntity", 420, Color.TrueColor);
            else
            {
                if (Color.Index != 256 || e.Find("AcDbEntity", 62) >= 0) e.SetInt("AcDbEntity", 62, Color.Index);
                e.Remove("AcDbEntity", 420);
            }
            if (Lineweight != Lineweight.ByLayer || e.Find("AcDbEntity", 370) >= 0) e.SetInt("AcDbEntity", 370, (int)Lineweight);
            return Raw;
        }

        /// <summary>Copies what every entity has; the copy's records get new handles when written.</summary>
        protected T CopyTo<T>(T copy) where T : EntityObject
        {
            copy.Layer = Layer;
            copy.Color = Color;
            copy.Lineweight = Lineweight;
            copy.Raw = Raw?.Select(Detached).ToList();
            return copy;
        }

        internal static Record Detached(Record r)
        {
            var c = r.WithoutOwnerGroups();
            int h = c.Pairs.FindIndex(p => p.Code == 5);
            if (h >= 0) c.Pairs[h] = new Pair(5, "");
            return c;
        }

        internal static Record NewRecord(string type, string marker, params (int, string)[] pairs)
        {
            var l = new List<Pair> { new Pair(0, type), new Pair(5, ""), new Pair(100, "AcDbEntity"), new Pair(8, "0") };
            if (marker != null) l.Add(new Pair(100, marker));
            l.AddRange(pairs.Select(p => new Pair(p.Item1, p.Item2)));
            return new Record(l);
        }

        internal static Vector3 ReadPoint(Record r, int code)
            => new Vector3(r.Num(code), r.Num(code + 10), r.Num(code + 20));

        internal static void SetPoint(Record r, string marker, int code, Vector3 v, int n = 0)
        {
            r.SetNum(marker, code, v.X, n);
            r.SetNum(marker, code + 10, v.Y, n);
            r.SetNum(marker, code + 20, v.Z, n);
        }

        /// <summary>Sets the VERTEX records of a POLYLINE to <paramref name="count"/> vertices:
        /// the ones read are kept, missing ones copy the first, extra ones go.</summary>
        internal static void SetVertexRecords(List<Record> group, int count, Action<Record, int> set, Func<Record> template)
        {
            var vertices = group.Where(r => r.Type == "VERTEX").ToList();
            var seqend = group.FirstOrDefault(r => r.Type == "SEQEND") ?? NewRecord("SEQEND", null);
            for (int i = vertices.Count; i < count; i++)
                vertices.Add(vertices.Count > 0 ? Detached(vertices[0]) : template());
            vertices.RemoveRange(count, vertices.Count - count);
            for (int i = 0; i < count; i++) set(vertices[i], i);
            var first = group[0];
            group.Clear();
            group.Add(first);
            group.AddRange(vertices);
            group.Add(seqend);
        }
    }

    internal sealed class WriteContext
    {
        public System.Text.Encoding Encoding;
        public Func<string> NewHandle;
        public string ModelSpace;
    }

    /// <summary>An entity that is not modelled: its records are written back as they were read.</summary>
    internal sealed class UnmodeledEntity : EntityObject { public override object Clone() => CopyTo(new UnmodeledEntity()); }

    // Only counted; written back as read.
    public sealed class Arc : EntityObject { internal Arc() { } public override object Clone() => CopyTo(new Arc()); }
    public sealed class Circle : EntityObject { internal Circle() { } public override object Clone() => CopyTo(new Circle()); }
    public sealed class Ellipse : EntityObject { internal Ellipse() { } public override object Clone() => CopyTo(new Ellipse()); }
    public sealed class Spline : EntityObject { internal Spline() { } public override object Clone() => CopyTo(new Spline()); }
    public sealed class Hatch : EntityObject { internal Hatch() { } public override object Clone() => CopyTo(new Hatch()); }
}
