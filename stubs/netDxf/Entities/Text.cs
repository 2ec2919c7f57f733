// Stands in for the netDxf package's Line, Text, MText, Point and Insert (with TextAlignment and
// MTextAttachmentPoint): only the members VelviLin calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using netDxf.IO;

namespace netDxf.Entities
{
    public class Line : EntityObject
    {
        private const string M = "AcDbLine";

        internal Line() { }

        public Line(Vector2 startPoint, Vector2 endPoint)
        {
            StartPoint = new Vector3(startPoint.X, startPoint.Y, 0);
            EndPoint = new Vector3(endPoint.X, endPoint.Y, 0);
        }

        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }

        public override object Clone() => CopyTo(new Line { StartPoint = StartPoint, EndPoint = EndPoint });

        internal override void Read(List<Record> group)
        {
            base.Read(group);
            StartPoint = ReadPoint(group[0], 10);
            EndPoint = ReadPoint(group[0], 11);
        }

        internal override Record Template() => NewRecord("LINE", M);

        internal override void Write(List<Record> group, WriteContext ctx)
        {
            SetPoint(group[0], M, 10, StartPoint);
            SetPoint(group[0], M, 11, EndPoint);
        }
    }

    public enum TextAlignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight,
        BaselineLeft, BaselineCenter, BaselineRight,
        Aligned, Middle, Fit,
    }

    public class Text : EntityObject
    {
        private const string M = "AcDbText";

        // Horizontal (code 72) and vertical (code 73) justification of each alignment.
        private static readonly (TextAlignment A, int H, int V)[] Justification =
        {
            (TextAlignment.BaselineLeft, 0, 0), (TextAlignment.BaselineCenter, 1, 0), (TextAlignment.BaselineRight, 2, 0),
            (TextAlignment.Aligned, 3, 0), (TextAlignment.Middle, 4, 0), (TextAlignment.Fit, 5, 0),
            (TextAlignment.BottomLeft, 0, 1), (TextAlignment.BottomCenter, 1, 1), (TextAlignment.BottomRight, 2, 1),
            (TextAlignment.MiddleLeft, 0, 2), (TextAlignment.MiddleCenter, 1, 2), (TextAlignment.MiddleRight, 2, 2),
            (TextAlignment.TopLeft, 0, 3), (TextAlignment.TopCenter, 1, 3), (TextAlignment.TopRight, 2, 3),
        };

        private Vector3 _readPosition;
        private TextAlignment _readAlignment;

        internal Text() : this("", new Vector3(), 1) { }

        public Text(string text, Vector3 position, double height)
        {
            Value = text;
            Position = position;
            Height = height;
        }

        public string Value { get; set; }
        /// <summary>The first alignment point (code 10) for baseline-left, aligned and fit text, else the second (code 11).</summary>
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;

        public override object Clone()
            => CopyTo(new Text(Value, Position, Height) { Rotation = Rotation, Alignment = Alignment, _readPosition = _readPosition, _readAlignment = _readAlignment });

        private static bool OnFirstPoint(TextAlignment a) => a is TextAlignment.BaselineLeft or TextAlignment.Aligned or TextAlignment.Fit;

        internal override void Read(List<Record> group)
        {
            base.Read(group);
            var r = group[0];
            Value = GroupCodes.Decode(r.Get(1)) ?? "";
            Height = r.Num(40);
            Rotation = r.Num(50);
            int h = (int)r.Num(72), v = (int)r.Num(73);
            Alignment = Justification.FirstOrDefault(j => j.H == h && j.V == v, Justification[0]).A;
            Position = OnFirstPoint(Alignment) || r.Get(11) == null ? ReadPoint(r, 10) : ReadPoint(r, 11);
            _readPosition = Position;
            _readAlignment = Alignment;
        }

        internal override Record Template()
        {
            // Nothing of a new record was read: both alignment points are set.
            _readAlignment = (TextAlignment)(-1);
            return NewRecord("TEXT", M, (10, "0"), (20, "0"), (30, "0"), (40, "1"), (1, ""), (100, M));
        }

        internal override void Write(List<Record> group, WriteContext ctx)
        {
            var r = group[0];
            r.SetText(M, 1, Value ?? "", ctx.Encoding);
            r.SetNum(M, 40, Height);
            if (Rotation != 0 || r.Find(M, 50) >= 0) r.SetNum(M, 50, Rotation);
            var j = Justification.First(x => x.A == Alignment);
            if (j.H != 0 || r.Find(M, 72) >= 0) r.SetInt(M, 72, j.H);
            if (j.V != 0 || r.Find(M, 73, 1) >= 0) r.SetInt(M, 73, j.V, 1);
            // A moved text keeps the distance between its two alignment points.
            int anchor = OnFirstPoint(Alignment) ? 10 : 11, other = anchor == 10 ? 11 : 10;
            bool hasOther = r.Find(M, other) >= 0 || anchor == 11;
            if (Alignment != _readAlignment || r.Find(M, anchor) < 0)
            {
                SetPoint(r, M, anchor, Position);
                if (hasOther) SetPoint(r, M, other, Position);
            }
            else if (!Position.Equals(_readPosition))
            {
                var delta = new Vector3(Position.X - _readPosition.X, Position.Y - _readPosition.Y, Position.Z - _readPosition.Z);
                SetPoint(r, M, anchor, Position);
                if (hasOther) SetPoint(r, M, other, ReadPoint(r, other) + delta);
            }
            _readPosition = Position;
            _readAlignment = Alignment;
        }
    }

    public enum MTextAttachmentPoint
    {
        TopLeft = 1, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight,
    }

    public class MText : EntityObject
    {
        private const string M = "AcDbMText";
        private double _readRotation;

        internal MText() { }

        public Vector3 Position { get; set; }
        public string Value { get; set; } = "";
        public double Height { get; set; } = 1;
        public double Rotation { get; set; }
        internal MTextAttachmentPoint AttachmentPoint { get; set; } = MTextAttachmentPoint.TopLeft;

        public override object Clone()
            => CopyTo(new MText { Position = Position, Value = Value, Height = Height, Rotation = Rotation, AttachmentPoint = AttachmentPoint, _readRotation = _readRotation });

        /// <summary>The text without its formatting codes.</summary>
        public string PlainText()
        {
            var s = Value ?? "";
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '{' || c == '}') continue;
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char k = s[++i];
                switch (k)
                {
                    case 'P': sb.Append(Environment.NewLine); break;
                    case '~': sb.Append(' '); break;
                    case '\\': case '{': case '}': sb.Append(k); break;
                    case 'L': case 'l': case 'O': case 'o': case 'K': case 'k': break;
                    case 'S':
                        // Stacked text a^b, a/b or a#b: shown as a/b.
                        int end = s.IndexOf(';', i);
                        if (end < 0) end = s.Length;
                        sb.Append(s.Substring(i + 1, end - i - 1).Replace('^', '/').Replace('#', '/'));
                        i = end;
                        break;
                    default:
                        // Codes with a value up to ';' (\A1; \C7; \H2.5x; \fArial|b0; \Q15; \T1; \W0.8;).
                        int semi = s.IndexOf(';', i);
                        i = semi < 0 ? s.Length : semi;
                        break;
                }
            }
            return sb.ToString().Replace("%%c", "Ø").Replace("%%d", "°").Replace("%%p", "±")
                .Replace("%%C", "Ø").Replace("%%D", "°").Replace("%%P", "±");
        }

        internal override void Read(List<Record> group)
        {
            base.Read(group);
            var r = group[0];
            Position = ReadPoint(r, 10);
            Height = r.Num(40, 1);
            AttachmentPoint = (MTextAttachmentPoint)(int)r.Num(71, 1);
            var (s, e) = r.Segment(M);
            Value = GroupCodes.Decode(string.Concat(r.Pairs.Skip(s).Take(e - s).Where(p => p.Code is 1 or 3).Select(p => p.Value)));
            Rotation = r.Get(11) != null ? Math.Atan2(r.Num(21), r.Num(11)) * 180 / Math.PI : r.Num(50);
            _readRotation = Rotation;
        }

        internal override Record Template()
        {
            _readRotation = double.NaN;
            return NewRecord("MTEXT", M, (10, "0"), (20, "0"), (30, "0"), (40, "1"), (71, "1"), (1, ""));
        }

        internal override void Write(List<Record> group, WriteContext ctx)
        {
            var r = group[0];
            SetPoint(r, M, 10, Position);
            r.SetNum(M, 40, Height);
            if (AttachmentPoint != MTextAttachmentPoint.TopLeft || r.Find(M, 71) >= 0) r.SetInt(M, 71, (int)AttachmentPoint);
            var (s, e) = r.Segment(M);
            var read = r.Pairs.Skip(s).Take(e - s).Where(p => p.Code is 1 or 3).ToList();
            if (GroupCodes.Decode(string.Concat(read.Select(p => p.Value))) != Value)
            {
                // Long text goes in 250-character pieces: code 3 for all but the last, which is code 1.
                string v = GroupCodes.Encode(Value ?? "", ctx.Encoding);
                int at = e;
                for (int i = e - 1; i >= s; i--)
                    if (r.Pairs[i].Code is 1 or 3) { r.Pairs.RemoveAt(i); at = i; }
                var pieces = new List<Pair>();
                for (int i = 0; i + 250 < v.Length; i += 250) pieces.Add(new Pair(3, v.Substring(i, 250)));
                pieces.Add(new Pair(1, v.Substring(pieces.Count * 250)));
                r.Pairs.InsertRange(Math.Min(at, r.Pairs.Count), pieces);
            }
            if (Rotation != _readRotation)
            {
                if (r.Find(M, 11) >= 0)
                {
                    double a = Rotation * Math.PI / 180;
                    SetPoint(r, M, 11, new Vector3(Math.Cos(a), Math.Sin(a), 0));
                }
                else r.SetNum(M, 50, Rotation);
                _readRotation = Rotation;
            }
        }
    }

    public class Point : EntityObject
    {
        internal Point() { }

        public Vector3 Position { get; set; }

        public override object Clone() => CopyTo(new Point { Position = Position });

        internal override void Read(List<Record> group) { base.Read(group); Position = ReadPoint(group[0], 10); }

        internal override Record Template() => NewRecord("POINT", "AcDbPoint", (10, "0"), (20, "0"), (30, "0"));

        internal override void Write(List<Record> group, WriteContext ctx) => SetPoint(group[0], "AcDbPoint", 10, Position);
    }

    public class Insert : EntityObject
    {
        internal Insert() { }

        public Vector3 Position { get; set; }

        public override object Clone() => CopyTo(new Insert { Position = Position });

        internal override void Read(List<Record> group) { base.Read(group); Position = ReadPoint(group[0], 10); }

        internal override void Write(List<Record> group, WriteContext ctx) => SetPoint(group[0], "AcDbBlockReference", 10, Position);
    }
}
