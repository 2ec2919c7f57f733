// Stands in for the netDxf package's table objects (Layer, Linetype, TextStyle): only the members VelviLin calls.
using netDxf.IO;

namespace netDxf.Tables
{
    public abstract class TableObject
    {
        /// <summary>
        /// Takes any name, even an empty one (FromRecord can pass ""). netDxf's own TableObject
        /// constructor throws on a null or empty name.
        /// </summary>
        protected TableObject(string name) { Name = name; }

        public string Name { get; internal set; }

        // The record as read (null for one made here), written back with the modelled values set.
        internal Record Raw;
        internal object Owner;

        internal virtual TableObject Detached() => throw new System.InvalidOperationException();
    }

    public class Layer : TableObject
    {
        public Layer(string name) : base(name) { }

        public AciColor Color { get; set; } = new AciColor(7);
        public Linetype Linetype { get; set; } = new Linetype("Continuous");
        public Lineweight Lineweight { get; set; } = Lineweight.Default;

        internal override TableObject Detached() => new Layer(Name) { Color = Color, Linetype = Linetype, Lineweight = Lineweight };

        internal static Layer FromRecord(Record r)
        {
            return new Layer(GroupCodes.Decode(r.Get(2)) ?? "")
            {
                Raw = r,
                Color = AciColor.FromCodes(r.Get(62), r.Get(420), 7),
                Linetype = new Linetype(r.Get(6) ?? "Continuous"),
                Lineweight = (Lineweight)(short)r.Num(370, -3),
            };
        }

        /// <summary>The record to write; <paramref name="template"/> gives the codes a new layer copies.</summary>
        internal Record ToRecord(Record template, System.Func<string> newHandle, string owner, System.Text.Encoding enc)
        {
            const string m = "AcDbLayerTableRecord";
            Record r = Raw;
            if (r == null)
            {
                r = template != null
                    ? template.WithoutOwnerGroups()
                    : new Record(new System.Collections.Generic.List<Pair>
                    {
                        new Pair(0, "LAYER"), new Pair(5, ""), new Pair(330, owner),
                        new Pair(100, "AcDbSymbolTableRecord"), new Pair(100, m), new Pair(2, ""), new Pair(70, "0"),
                    });
                r.Pairs.RemoveAll(p => p.Code >= 1000);
                r.Pairs[r.Pairs.FindIndex(p => p.Code == 5)] = new Pair(5, newHandle());
                r.Set(m, 70, "0");
                Raw = r;
            }
            if (GroupCodes.Decode(r.Get(2)) != Name) r.Set(m, 2, GroupCodes.Encode(Name, enc));
            // A negative colour index marks a layer that is off; the sign is kept.
            int i = r.Find(m, 62);
            bool off = i >= 0 && Record.ParseNum(r.Pairs[i].Value) < 0;
            r.SetInt(m, 62, off ? -System.Math.Abs((int)Color.Index) : Color.Index);
            if (Color.UseTrueColor) r.SetInt(m, 420, Color.TrueColor);
            else r.Remove(m, 420);
            r.Set(m, 6, Linetype?.Name ?? "Continuous");
            if (Lineweight != Lineweight.Default || r.Find(m, 370) >= 0) r.SetInt(m, 370, (int)Lineweight);
            return r;
        }
    }

    public class Linetype : TableObject
    {
        public Linetype(string name) : base(name) { }

        internal override TableObject Detached() => new Linetype(Name);
    }

    public class TextStyle : TableObject
    {
        private TextStyle(string name) : base(name) { }
    }
}
