// Stands in for the netDxf package's DxfDocument: reads and writes ASCII DXF (R13 and later).
// Layers, linetype names, layer states and the entities VelviLin uses are modelled; everything
// else (header, classes, other tables, blocks, objects, other entities) is kept as read and
// written back unchanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Header;
using netDxf.IO;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        // The file's records without its layers and entities, which go back in at these two places.
        private readonly List<Record> _records;
        private readonly int _layersAt, _entitiesAt;
        private readonly Record _layerTable, _layerTemplate;
        private readonly string _modelSpace;
        private Encoding _encoding;
        private readonly string _newLine;
        private long _nextHandle;

        public DxfDocument() : this(GroupCodes.Read(new MemoryStream(Encoding.ASCII.GetBytes(Blank.Replace('|', '\n'))), out var e, out var n), e, n) { }

        internal DxfDocument(List<Record> records, Encoding encoding, string newLine)
        {
            _encoding = encoding;
            _newLine = newLine;
            Entities = new DrawingEntities(this);
            _records = new List<Record>();
            var layers = new List<Record>();
            var entities = new List<Record>();
            var linetypeHandles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            long maxHandle = 0;
            string section = null, table = null;
            _layersAt = _entitiesAt = -1;
            foreach (var r in records)
            {
                foreach (var p in r.Pairs)
                    if ((p.Code == 5 || p.Code == 105) && long.TryParse(p.Value.Trim(), NumberStyles.HexNumber, null, out long h))
                        maxHandle = Math.Max(maxHandle, h);
                switch (r.Type)
                {
                    case "SECTION": section = r.Get(2)?.Trim(); break;
                    case "ENDSEC": if (section == "ENTITIES") _entitiesAt = _records.Count; section = null; break;
                    case "TABLE":
                        table = r.Get(2)?.Trim();
                        if (table == "LAYER") _layerTable = r;
                        break;
                    case "ENDTAB": if (table == "LAYER") _layersAt = _records.Count; table = null; break;
                    default:
                        if (section == "ENTITIES") { entities.Add(r); continue; }
                        if (section == "TABLES" && table == "LAYER" && r.Type == "LAYER") { layers.Add(r); continue; }
                        if (section == "TABLES" && table == "LTYPE" && r.Type == "LTYPE")
                        {
                            Linetypes.Load(new Linetype(r.Get(2) ?? "") { Raw = r });
                            linetypeHandles[r.Get(2) ?? ""] = r.Get(5)?.Trim();
                        }
                        if (table == "BLOCK_RECORD" && string.Equals(r.Get(2)?.Trim(), "*Model_Space", StringComparison.OrdinalIgnoreCase))
                            _modelSpace = r.Get(5)?.Trim();
                        break;
                }
                _records.Add(r);
            }
            if (_layersAt < 0 || _entitiesAt < 0) throw new InvalidDataException("The LAYER table or the ENTITIES section is missing.");
            _nextHandle = Math.Max(maxHandle + 1, Convert.ToInt64(HeaderVariable("$HANDSEED") ?? "1", 16));

            foreach (var r in layers)
            {
                var layer = Layer.FromRecord(r);
                Layers.Load(layer);
                if (layer.Name == "0") _layerTemplate = r;
            }
            _layerTemplate ??= layers.FirstOrDefault();
            foreach (var group in Groups(entities))
            {
                var e = Create(group[0]);
                e.Raw = group;
                e.Read(group);
                string layer = GroupCodes.Decode(group[0].Get(8)?.Trim()) ?? "0";
                e.Layer = Layers[layer] ?? Layers.Add(new Layer(layer));
                Entities.Load(e);
            }
            ReadLayerStates(linetypeHandles);
        }

        /// <summary>
        /// Only entities, layers and linetypes are exposed here. netDxf's document also offers
        /// blocks, text styles, dimension styles and its other tables; this stub only carries those
        /// through as the records it read.
        /// </summary>
        public DrawingEntities Entities { get; }
        public Layers Layers { get; } = new Layers();
        public Linetypes Linetypes { get; } = new Linetypes();

        /// <summary>The version named by $ACADVER at the start of the file.</summary>
        public static DxfVersion CheckDxfFileVersion(string file)
        {
            using var reader = new StreamReader(file, Encoding.Latin1);
            string line;
            for (int i = 0; i < 400 && (line = reader.ReadLine()) != null; i++)
            {
                if (line.Trim() != "$ACADVER") continue;
                reader.ReadLine();
                return Version(reader.ReadLine());
            }
            return DxfVersion.Unknown;
        }

        internal static DxfVersion Version(string acadver) => acadver?.Trim() switch
        {
            "AC1006" => DxfVersion.AutoCad10,
            "AC1009" => DxfVersion.AutoCad12,
            "AC1012" => DxfVersion.AutoCad13,
            "AC1014" => DxfVersion.AutoCad14,
            "AC1015" => DxfVersion.AutoCad2000,
            "AC1018" => DxfVersion.AutoCad2004,
            "AC1021" => DxfVersion.AutoCad2007,
            "AC1024" => DxfVersion.AutoCad2010,
            "AC1027" => DxfVersion.AutoCad2013,
            "AC1032" => DxfVersion.AutoCad2018,
            _ => DxfVersion.Unknown,
        };

        /// <summary>Null when the file is not an ASCII DXF of R13 or later that can be read.</summary>
        public static DxfDocument Load(string file)
        {
            // Every failure gives null here, a missing or unreadable file included. netDxf throws
            // FileNotFoundException for a file that does not exist, and gives null only for a
            // version it does not support.
            try
            {
                using var fs = File.OpenRead(file);
                return Load(fs);
            }
            catch (Exception) { return null; }
        }

        public static DxfDocument Load(Stream stream)
        {
            try
            {
                var records = GroupCodes.Read(stream, out var encoding, out var newLine);
                var version = Version(HeaderVariable(records[0], "$ACADVER"));
                // This stub accepts R13 and R14 drawings. netDxf reads only AutoCAD 2000 files and
                // later.
                if (version < DxfVersion.AutoCad13) return null;
                return new DxfDocument(records, encoding, newLine);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Always writes ASCII DXF here. netDxf's Save also takes an isBinary argument for writing
        /// binary DXF, which this stub does not offer.
        /// </summary>
        public bool Save(string file)
        {
            try
            {
                using var fs = new FileStream(file, FileMode.Create, FileAccess.Write);
                new DxfWriter().Write(fs, this, false);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool Save(Stream stream)
        {
            try
            {
                new DxfWriter().Write(stream, this, false);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>The records to write: the ones kept, with the layers and entities as they are now.</summary>
        internal List<Record> ToRecords()
        {
            foreach (var e in Entities.All)
                e.Layer = e.Layer == null ? Layers["0"] ?? Layers.Add(new Layer("0")) : Layers.Add(e.Layer);
            foreach (var s in Layers.StateManager) s.Apply();
            var ctx = new WriteContext { Encoding = _encoding, NewHandle = () => (_nextHandle++).ToString("X"), ModelSpace = _modelSpace ?? "0" };
            var output = new List<Record>(_records.Count + Entities.All.Count + Layers.Items.Count);
            for (int i = 0; i < _records.Count; i++)
            {
                if (i == _layersAt)
                {
                    foreach (var l in Layers.Items) output.Add(l.ToRecord(_layerTemplate, ctx.NewHandle, _layerTable.Get(5)?.Trim() ?? "0", _encoding));
                    _layerTable.SetInt("AcDbSymbolTable", 70, Layers.Items.Count);
                }
                if (i == _entitiesAt)
                    foreach (var e in Entities.All) output.AddRange(e.ToRecords(ctx));
                output.Add(_records[i]);
            }
            SetHeaderVariable("$HANDSEED", _nextHandle.ToString("X"));
            return output;
        }

        internal void Write(Stream stream) => GroupCodes.Write(stream, ToRecords(), _encoding, _newLine);

        /// <summary>Writes the document as another version (the header's $ACADVER), in that version's encoding.</summary>
        internal void Write(Stream stream, string acadver)
        {
            SetHeaderVariable("$ACADVER", acadver);
            if (string.CompareOrdinal(acadver, "AC1021") >= 0) _encoding = new UTF8Encoding(false);
            Write(stream);
        }

        private string HeaderVariable(string name) => HeaderVariable(_records[0], name);

        private static string HeaderVariable(Record header, string name)
        {
            int i = header.Pairs.FindIndex(p => p.Code == 9 && p.Value.Trim() == name);
            return i >= 0 && i + 1 < header.Pairs.Count ? header.Pairs[i + 1].Value.Trim() : null;
        }

        private void SetHeaderVariable(string name, string value)
        {
            var header = _records[0];
            int i = header.Pairs.FindIndex(p => p.Code == 9 && p.Value.Trim() == name);
            if (i >= 0 && i + 1 < header.Pairs.Count && header.Pairs[i + 1].Value.Trim() != value)
                header.Pairs[i + 1] = new Pair(header.Pairs[i + 1].Code, value, header.Pairs[i + 1].CodeText);
        }

        /// <summary>An entity with the VERTEX or ATTRIB records and SEQEND that follow it.</summary>
        internal static IEnumerable<List<Record>> Groups(List<Record> entities)
        {
            List<Record> group = null;
            foreach (var r in entities)
            {
                if (group != null && r.Type is "VERTEX" or "ATTRIB" or "SEQEND" && group[0].Type is "POLYLINE" or "INSERT")
                {
                    group.Add(r);
                    continue;
                }
                if (group != null) yield return group;
                group = new List<Record> { r };
            }
            if (group != null) yield return group;
        }

        internal static EntityObject Create(Record r)
        {
            switch (r.Type)
            {
                case "LWPOLYLINE": return new Polyline2D();
                case "POLYLINE":
                    int flags = (int)r.Num(70);
                    if ((flags & 8) != 0) return new Polyline3D();
                    // Polygon meshes (flag 16) and polyface meshes (flag 64) stay unmodelled
                    // records here. netDxf reads them into its PolygonMesh and PolyfaceMesh
                    // entities.
                    return (flags & (16 | 64)) == 0 ? new Polyline2D() : new UnmodeledEntity();
                case "LINE": return new Line();
                case "TEXT": return new Text();
                case "MTEXT": return new MText();
                case "POINT": return new Point();
                case "INSERT": return new Insert();
                case "ARC": return new Arc();
                case "CIRCLE": return new Circle();
                case "ELLIPSE": return new Ellipse();
                case "SPLINE": return new Spline();
                case "HATCH": return new Hatch();
                default: return new UnmodeledEntity();
            }
        }

        /// <summary>A drawing older than R13, read into an empty R2000 drawing: its layers and its
        /// entities (references to blocks and dimensions, which need the blocks, are left out).</summary>
        internal static DxfDocument ReadLegacy(Stream stream)
        {
            var records = GroupCodes.Read(stream, out var encoding, out var newLine);
            if (Version(HeaderVariable(records[0], "$ACADVER")) >= DxfVersion.AutoCad13) return new DxfDocument(records, encoding, newLine);
            var doc = new DxfDocument();
            string section = null, table = null;
            var entities = new List<Record>();
            foreach (var r in records)
            {
                if (r.Type == "SECTION") section = r.Get(2)?.Trim();
                else if (r.Type == "TABLE") table = r.Get(2)?.Trim();
                else if (r.Type == "ENDSEC") section = null;
                else if (section == "ENTITIES") entities.Add(r);
                else if (section == "TABLES" && table == "LAYER" && r.Type == "LAYER")
                {
                    var layer = Layer.FromRecord(r);
                    layer.Raw = null;
                    if (!doc.Linetypes.Contains(layer.Linetype.Name)) layer.Linetype = new Linetype("Continuous");
                    doc.Layers.Add(layer);
                }
            }
            foreach (var group in Groups(entities))
            {
                if (group[0].Type is "INSERT" or "DIMENSION") continue;
                var e = Create(group[0]);
                e.Read(group);
                // A modelled entity is written anew (a 2D POLYLINE as a LWPOLYLINE); the others get a
                // handle and subclass markers.
                bool modelled;
                try { e.Template(); modelled = true; }
                catch (InvalidOperationException) { modelled = false; }
                e.Raw = modelled ? null : group.Select(Upgraded).ToList();
                string layerName = GroupCodes.Decode(group[0].Get(8)?.Trim()) ?? "0";
                e.Layer = doc.Layers[layerName] ?? doc.Layers.Add(new Layer(layerName));
                doc.Entities.Add(e);
            }
            return doc;
        }

        private static Record Upgraded(Record r)
        {
            var l = new List<Pair> { r.Pairs[0], new Pair(5, ""), new Pair(100, "AcDbEntity") };
            string type = r.Type;
            foreach (var p in r.Pairs.Skip(1).Where(p => p.Code != 5 && p.Code != 100))
            {
                if (p.Code == 10 && type is "ARC" or "CIRCLE" && !l.Any(x => x.Value == "AcDbCircle")) l.Add(new Pair(100, "AcDbCircle"));
                if (p.Code == 50 && type == "ARC") l.Add(new Pair(100, "AcDbArc"));
                l.Add(p);
            }
            return new Record(l);
        }

        /// <summary>The XRECORDs of the LAYERSTATES dictionary, one per named layer state.</summary>
        private void ReadLayerStates(Dictionary<string, string> linetypeHandles)
        {
            var byHandle = new Dictionary<string, Record>();
            foreach (var r in _records)
            {
                string h = r.Get(5)?.Trim();
                if (h != null) byHandle.TryAdd(h, r);
            }
            foreach (var d in _records.Where(r => r.Type == "DICTIONARY"))
            {
                int i = d.Pairs.FindIndex(p => p.Code == 3 && p.Value.Trim() == "LAYERSTATES");
                if (i < 0 || i + 1 >= d.Pairs.Count || !byHandle.TryGetValue(d.Pairs[i + 1].Value.Trim(), out var states)) continue;
                for (int k = 0; k + 1 < states.Pairs.Count; k++)
                {
                    if (states.Pairs[k].Code != 3 || !byHandle.TryGetValue(states.Pairs[k + 1].Value.Trim(), out var x) || x.Type != "XRECORD") continue;
                    Layers.StateManager.Items.Add(new LayerState(states.Pairs[k].Value, x, linetypeHandles));
                }
            }
        }

        // An empty R2000 drawing: the tables, the model and paper space blocks, their layouts.
        private const string Blank =
            "0|SECTION|2|HEADER|9|$ACADVER|1|AC1015|9|$DWGCODEPAGE|3|ANSI_1252|9|$HANDSEED|5|30|0|ENDSEC|" +
            "0|SECTION|2|CLASSES|0|ENDSEC|" +
            "0|SECTION|2|TABLES|" +
            "0|TABLE|2|VPORT|5|8|330|0|100|AcDbSymbolTable|70|0|0|ENDTAB|" +
            "0|TABLE|2|LTYPE|5|5|330|0|100|AcDbSymbolTable|70|3|" +
            "0|LTYPE|5|14|330|5|100|AcDbSymbolTableRecord|100|AcDbLinetypeTableRecord|2|ByBlock|70|0|3||72|65|73|0|40|0.0|" +
            "0|LTYPE|5|15|330|5|100|AcDbSymbolTableRecord|100|AcDbLinetypeTableRecord|2|ByLayer|70|0|3||72|65|73|0|40|0.0|" +
            "0|LTYPE|5|16|330|5|100|AcDbSymbolTableRecord|100|AcDbLinetypeTableRecord|2|Continuous|70|0|3|Solid line|72|65|73|0|40|0.0|" +
            "0|ENDTAB|" +
            "0|TABLE|2|LAYER|5|2|330|0|100|AcDbSymbolTable|70|1|" +
            "0|LAYER|5|10|330|2|100|AcDbSymbolTableRecord|100|AcDbLayerTableRecord|2|0|70|0|62|7|6|Continuous|370|-3|390|F|" +
            "0|ENDTAB|" +
            "0|TABLE|2|STYLE|5|3|330|0|100|AcDbSymbolTable|70|1|" +
            "0|STYLE|5|11|330|3|100|AcDbSymbolTableRecord|100|AcDbTextStyleTableRecord|2|Standard|70|0|40|0.0|41|1.0|50|0.0|71|0|42|2.5|3|txt|4||" +
            "0|ENDTAB|" +
            "0|TABLE|2|VIEW|5|6|330|0|100|AcDbSymbolTable|70|0|0|ENDTAB|" +
            "0|TABLE|2|UCS|5|7|330|0|100|AcDbSymbolTable|70|0|0|ENDTAB|" +
            "0|TABLE|2|APPID|5|9|330|0|100|AcDbSymbolTable|70|1|" +
            "0|APPID|5|12|330|9|100|AcDbSymbolTableRecord|100|AcDbRegAppTableRecord|2|ACAD|70|0|" +
            "0|ENDTAB|" +
            "0|TABLE|2|DIMSTYLE|5|A|330|0|100|AcDbSymbolTable|70|1|100|AcDbDimStyleTable|71|0|" +
            "0|DIMSTYLE|105|27|330|A|100|AcDbSymbolTableRecord|100|AcDbDimStyleTableRecord|2|Standard|70|0|" +
            "0|ENDTAB|" +
            "0|TABLE|2|BLOCK_RECORD|5|1|330|0|100|AcDbSymbolTable|70|2|" +
            "0|BLOCK_RECORD|5|1F|330|1|100|AcDbSymbolTableRecord|100|AcDbBlockTableRecord|2|*Model_Space|340|22|" +
            "0|BLOCK_RECORD|5|1B|330|1|100|AcDbSymbolTableRecord|100|AcDbBlockTableRecord|2|*Paper_Space|340|1E|" +
            "0|ENDTAB|" +
            "0|ENDSEC|" +
            "0|SECTION|2|BLOCKS|" +
            "0|BLOCK|5|20|330|1F|100|AcDbEntity|8|0|100|AcDbBlockBegin|2|*Model_Space|70|0|10|0.0|20|0.0|30|0.0|3|*Model_Space|1||" +
            "0|ENDBLK|5|21|330|1F|100|AcDbEntity|8|0|100|AcDbBlockEnd|" +
            "0|BLOCK|5|1C|330|1B|100|AcDbEntity|67|1|8|0|100|AcDbBlockBegin|2|*Paper_Space|70|0|10|0.0|20|0.0|30|0.0|3|*Paper_Space|1||" +
            "0|ENDBLK|5|1D|330|1B|100|AcDbEntity|67|1|8|0|100|AcDbBlockEnd|" +
            "0|ENDSEC|" +
            "0|SECTION|2|ENTITIES|0|ENDSEC|" +
            "0|SECTION|2|OBJECTS|" +
            "0|DICTIONARY|5|C|330|0|100|AcDbDictionary|281|1|3|ACAD_GROUP|350|D|3|ACAD_LAYOUT|350|1A|3|ACAD_PLOTSTYLENAME|350|E|" +
            "0|DICTIONARY|5|D|330|C|100|AcDbDictionary|281|1|" +
            "0|DICTIONARY|5|1A|330|C|100|AcDbDictionary|281|1|3|Layout1|350|1E|3|Model|350|22|" +
            "0|ACDBDICTIONARYWDFLT|5|E|330|C|100|AcDbDictionary|281|1|3|Normal|350|F|100|AcDbDictionaryWithDefault|340|F|" +
            "0|ACDBPLACEHOLDER|5|F|330|E|" +
            "0|LAYOUT|5|1E|330|1A|100|AcDbPlotSettings|1||2|none_device|4||6||40|0.0|41|0.0|42|0.0|43|0.0|44|0.0|45|0.0|46|0.0|47|0.0|48|0.0|49|0.0|140|0.0|141|0.0|142|1.0|143|1.0|70|688|72|0|73|0|74|5|7||75|16|147|1.0|148|0.0|149|0.0|" +
            "100|AcDbLayout|1|Layout1|70|1|71|1|10|0.0|20|0.0|11|420.0|21|297.0|12|0.0|22|0.0|32|0.0|14|0.0|24|0.0|34|0.0|15|0.0|25|0.0|35|0.0|146|0.0|13|0.0|23|0.0|33|0.0|16|1.0|26|0.0|36|0.0|17|0.0|27|1.0|37|0.0|76|0|330|1B|" +
            "0|LAYOUT|5|22|330|1A|100|AcDbPlotSettings|1||2|none_device|4||6||40|0.0|41|0.0|42|0.0|43|0.0|44|0.0|45|0.0|46|0.0|47|0.0|48|0.0|49|0.0|140|0.0|141|0.0|142|1.0|143|1.0|70|1712|72|0|73|0|74|0|7||75|0|147|1.0|148|0.0|149|0.0|" +
            "100|AcDbLayout|1|Model|70|1|71|0|10|0.0|20|0.0|11|12.0|21|9.0|12|0.0|22|0.0|32|0.0|14|0.0|24|0.0|34|0.0|15|0.0|25|0.0|35|0.0|146|0.0|13|0.0|23|0.0|33|0.0|16|1.0|26|0.0|36|0.0|17|0.0|27|1.0|37|0.0|76|0|330|1F|" +
            "0|ENDSEC|0|EOF|";
    }
}
