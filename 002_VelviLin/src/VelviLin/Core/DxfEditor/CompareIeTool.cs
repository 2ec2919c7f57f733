/*
 * Compares IE label texts in an input DXF against the texts on chosen layers of a main DXF and
 * reports the ones the main drawing lacks. Compare first builds a set of number parts (the text
 * before any '/') from the main layers and collects closed polylines on the main parcel layer. It
 * then checks each input text in turn: texts outside every parcel polygon are skipped, and texts
 * whose number part is in the set count as matched. Every other text is cloned onto a magenta
 * layer with a fixed height. The smallest closed input polyline that encloses it is cloned onto a
 * red layer, once per source polyline. The clones are only gathered in the result's Clones list,
 * while the layers they use are added to the main document; warnings and status go through
 * MessageManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VelviLin.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Un text IE lipsă din BD: valoare, poziție, layer sursă și dacă are polilinie asociată.
    /// </summary>
    public sealed class IeMissingItem
    {
        /// <summary>
        /// X and Y are the input text's Position, which is the same point used for every polygon
        /// hit-test.
        /// </summary>
        public double X { get; init; }
        public double Y { get; init; }
        public string Value { get; init; } = "";
        public string SourceLayer { get; init; } = "";
        /// <summary>
        /// True whenever an enclosing input polyline was found, even if that polyline was already
        /// cloned for an earlier missing text.
        /// </summary>
        public bool HasPolyline { get; init; }
    }

    /// <summary>
    /// Rezultatul comparării: marcaje copiate (layer text/poly) + statistici pentru raport.
    /// </summary>
    public sealed class IeCompareResult
    {
        /// <summary>
        /// Every scanned text ends in exactly one bucket, so SkippedOutsideDrawing + MatchedTexts +
        /// Missing.Count equals ScannedTexts.
        /// </summary>
        public int ScannedTexts { get; set; }
        public int SkippedOutsideDrawing { get; set; }
        public int MatchedTexts { get; set; }
        public int ImportedTexts { get; set; }
        /// <summary>
        /// Counts distinct source polylines cloned, so it can be lower than ImportedTexts when one
        /// polygon holds several missing texts.
        /// </summary>
        public int ImportedPolylines { get; set; }
        public int OrphansWithoutPolyline { get; set; }
        public List<IeMissingItem> Missing { get; } = new();
        /// <summary>
        /// Holds cloned texts and polylines in discovery order; they point at layers in the main
        /// document but are not added to its entity list here.
        /// </summary>
        public List<EntityObject> Clones { get; } = new();
    }

    /// <summary>
    /// Algoritm central pentru "Compară IE (BD vs DXF)":
    /// construiește setul canonic de texte din layerele BD, apoi pentru fiecare text DXF
    /// (filtrat opțional pe un layer dat de utilizator) verifică apartenența la un poligon
    /// din layer-ul IE al parcelei.
    /// </summary>
    public static class CompareIeTool
    {
        public const string MissingPolylineLayerName = "IE_LIPSA";
        public const string MissingTextLayerName = "IE_LIPSA_TEXT";
        /// <summary>
        /// Applied to every cloned Text or MText, whatever height the source text had.
        /// </summary>
        public const double ImportedTextHeight = 5.0;
        /// <summary>
        /// Caps the per-text warnings; the rest are reported in one summary line at the end.
        /// </summary>
        private const int MaxDetailedWarnings = 200;
        /// <summary>
        /// An open polyline whose first and last vertices differ by at most this much in both X and
        /// Y still counts as closed.
        /// </summary>
        private const double ClosingTolerance = 1e-6;

        /// <summary>
        /// Returnează toate numele de layer care conțin cel puțin un text în DXF-ul dat.
        /// Folosit pentru a popula lista din dialog.
        /// </summary>
        public static List<string> GetTextLayerNames(DxfDocument dxf)
        {
            // A null document yields an empty list rather than an exception.
            if (dxf == null) return new List<string>();
            // Case-insensitive, so layers differing only in case appear once, under the spelling
            // met first.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Text t in dxf.Entities.Texts)
            {
                if (t?.Layer != null && !string.IsNullOrWhiteSpace(t.Value))
                    set.Add(t.Layer.Name);
            }
            foreach (MText t in dxf.Entities.MTexts)
            {
                // MText is judged by its plain text, so an MText holding only formatting codes
                // does not list its layer.
                if (t?.Layer != null && !string.IsNullOrWhiteSpace(GetMTextPlainText(t)))
                    set.Add(t.Layer.Name);
            }
            return set.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Rulează compararea. <paramref name="inputTextLayer"/> opțional acceptă numai textele
        /// pe acel layer (case-insensitive); null/gol = toate textele.
        /// <paramref name="mainSearchLayers"/> nu poate fi null sau gol.
        /// <paramref name="mainParcelLayerName"/> sunt singurele polilinii considerate IE valide
        /// — cele care au parcelele. Alte layer IE din BD sunt ignorate complet.
        /// </summary>
        public static IeCompareResult Compare(
            DxfDocument mainDxf,
            DxfDocument inputDxf,
            string inputTextLayer,
            IReadOnlyList<string> mainSearchLayers,
            string mainParcelLayerName)
        {
            // The documents, the search layers and the parcel layer are all required; the input
            // text layer is the only optional argument.
            if (mainDxf == null) throw new ArgumentNullException(nameof(mainDxf));
            if (inputDxf == null) throw new ArgumentNullException(nameof(inputDxf));
            if (mainSearchLayers == null || mainSearchLayers.Count == 0)
                throw new ArgumentException("Lipsește lista de layere IE din BD.", nameof(mainSearchLayers));
            if (string.IsNullOrWhiteSpace(mainParcelLayerName))
                throw new ArgumentException("Lipsește layer-ul parcelelor BD.", nameof(mainParcelLayerName));

            var result = new IeCompareResult();

            MessageManager.SendStatus("Compar IE: construiesc set canonic BD...");

            // 1. Set canonic: valorile textelor din layers de căutare (filtrate strict)
            var mainTexts = CollectTexts(mainDxf, name =>
                mainSearchLayers.Any(layer => string.Equals(layer, name, StringComparison.OrdinalIgnoreCase)));

            // Ordinal comparison makes matching case-sensitive on the number part; "8/1" and "8/2"
            // both store "8", so any input "8/x" will match.
            var canonical = new HashSet<string>(StringComparer.Ordinal);
            foreach (var t in mainTexts)
                canonical.Add(ParseNumber(t.Value)); // Text.Value e complet ("8/1"), apartenența se evaluează pe partea numerică

            // With an empty set no input text can match, so every text inside a parcel ends up
            // missing.
            if (canonical.Count == 0)
            {
                MessageManager.SendMessage(
                    "Atenție: nu am găsit niciun text în layerele BD specificate " +
                    "(" + string.Join(", ", mainSearchLayers) + "). Compararea va returna toate textele DXF drept lipsă.",
                    System.Windows.Media.Brushes.Orange);
            }

            // 2. Poligoanele IE — doar layer-ul parcelei și numai poligoane ÎNCHISE (nu includem auxiliare)
            var parcelPolys = CollectPolylines2D(mainDxf, name =>
                string.Equals(name, mainParcelLayerName, StringComparison.OrdinalIgnoreCase));

            if (parcelPolys.Count == 0)
            {
                MessageManager.SendMessage(
                    $"Atenție: nu am găsit polilinii închise pe layer-ul parcelei '{mainParcelLayerName}'. " +
                    "Toate textele DXF se vor marca drept lipsa.",
                    System.Windows.Media.Brushes.Orange);
            }

            // 3. Texte din DXF-ul de input (filtrate pe layerul ales de user, dacă e dat)
            var inputTexts = CollectTexts(inputDxf, layer =>
                string.IsNullOrWhiteSpace(inputTextLayer)
                || string.Equals(layer, inputTextLayer, StringComparison.OrdinalIgnoreCase));
            // Counts only the texts that passed the input layer filter, before the inside/match
            // checks.
            result.ScannedTexts = inputTexts.Count;

            // Polylinii INPUT (toate, fără filtru) — pentru a gasi poligonul unui text orphan pe layer-ul text
            var inputPolys = CollectPolylines2D(inputDxf, null);

            // Both layers are created lazily, so the main document gains them only when at least
            // one text is missing.
            Layer missingTextLayer = null;
            Layer missingPolyLayer = null;
            // Keyed by source polyline so a polygon enclosing several missing texts is cloned
            // once; later texts just find the key and move on.
            Dictionary<Polyline2D, Polyline2D> clonedPolylinesBySource = new();
            int detailedWarnings = 0;

            foreach (var td in inputTexts)
            {
                // The inside check runs before the match check, so a text outside all parcels is
                // never counted as matched, even if its number exists.
                if (!IsInside(parcelPolys, td.X, td.Y))
                {
                    result.SkippedOutsideDrawing++;
                    continue;
                }

                // Both sides go through ParseNumber; "12/3" in the input is compared as "12".
                if (canonical.Contains(ParseNumber(td.Value)))
                {
                    result.MatchedTexts++;
                    continue;
                }

                // Marcăm: texte pe layer-ul IE lipsă
                if (missingTextLayer == null)
                    missingTextLayer = EnsureLayer(mainDxf, MissingTextLayerName, Color.Magenta);
                // The clone takes the missing-text layer and inherits color and lineweight from
                // it.
                var clonedText = (EntityObject)td.Entity.Clone();
                clonedText.Layer = missingTextLayer;
                clonedText.Color = AciColor.ByLayer;
                clonedText.Lineweight = Lineweight.ByLayer;
                if (clonedText is Text t) t.Height = ImportedTextHeight;
                else if (clonedText is MText mt) mt.Height = ImportedTextHeight;
                result.Clones.Add(clonedText);
                result.ImportedTexts++;

                // Cauta poligonul input (de pe ORICE layer) in care cade textul si il marcaj
                Polyline2D sourcePolyline = FindContainingPolyline(inputPolys, td.X, td.Y);
                // When the polyline was already cloned, neither ImportedPolylines nor
                // OrphansWithoutPolyline changes for this text.
                if (sourcePolyline != null && !clonedPolylinesBySource.ContainsKey(sourcePolyline))
                {
                    if (missingPolyLayer == null)
                        missingPolyLayer = EnsureLayer(mainDxf, MissingPolylineLayerName, Color.Red);
                    var clonedPoly = (Polyline2D)sourcePolyline.Clone();
                    clonedPoly.Layer = missingPolyLayer;
                    clonedPoly.Color = AciColor.ByLayer;
                    clonedPoly.Lineweight = Lineweight.ByLayer;
                    clonedPolylinesBySource[sourcePolyline] = clonedPoly;
                    result.Clones.Add(clonedPoly);
                    result.ImportedPolylines++;
                }
                else if (sourcePolyline == null)
                {
                    // Orphans are still imported as text; only the polygon marker is absent.
                    result.OrphansWithoutPolyline++;
                }

                result.Missing.Add(new IeMissingItem
                {
                    Value = td.Value,
                    X = td.X,
                    Y = td.Y,
                    SourceLayer = td.LayerName,
                    HasPolyline = sourcePolyline != null
                });

                // Example: with 250 missing texts the first 200 get a warning here and the summary
                // below reports the other 50.
                if (detailedWarnings < MaxDetailedWarnings)
                {
                    var plSuffix = sourcePolyline != null ? " — polilinia a fost marcată" : " — poligon INPUT nu a fost găsit, text orphan";
                    MessageManager.SendMessage(
                        FormattableString.Invariant(
                            $"Lipsește text IE: '{td.Value}' layer='{td.LayerName}' X='{td.X:F3}' Y='{td.Y:F3}'{plSuffix}"),
                        System.Windows.Media.Brushes.Orange);
                    detailedWarnings++;
                }
            }

            // detailedWarnings only exceeds nothing when the cap was hit, so the summary line
            // appears only past 200 missing texts.
            if (result.Missing.Count > detailedWarnings)
            {
                MessageManager.SendMessage(
                    $"… și încă {result.Missing.Count - detailedWarnings} texte sunt lipsă (avertismentele detaliate sunt limitate la " +
                    $"{MaxDetailedWarnings}; restul sunt copiate pe layerul '{MissingTextLayerName}').",
                    System.Windows.Media.Brushes.Orange);
            }

            return result;
        }

        /// <summary>
        /// One collected Text or MText: its entity for cloning, its value, its layer name ("" when
        /// it has none) and its position.
        /// </summary>
        private sealed class TextData
        {
            public EntityObject Entity;
            public string Value = "";
            public string LayerName = "";
            public double X;
            public double Y;
        }

        /// <summary>
        /// A null filter accepts every layer; whitespace-only values are dropped, null Text values
        /// become "", and all Text entities come before all MText entities in the list.
        /// </summary>
        private static List<TextData> CollectTexts(DxfDocument d, Func<string, bool> layerFilter)
        {
            var list = new List<TextData>();
            foreach (var t in d.Entities.Texts)
            {
                string layer = t.Layer?.Name ?? "";
                if (layerFilter != null && !layerFilter(layer)) continue;
                string val = t.Value ?? "";
                if (string.IsNullOrWhiteSpace(val)) continue;
                list.Add(new TextData
                {
                    Entity = t,
                    Value = val,
                    LayerName = layer,
                    X = t.Position.X,
                    Y = t.Position.Y
                });
            }
            foreach (var t in d.Entities.MTexts)
            {
                string layer = t.Layer?.Name ?? "";
                if (layerFilter != null && !layerFilter(layer)) continue;
                // MText is compared by plain text so formatting codes do not break matching
                // against the set.
                string val = GetMTextPlainText(t);
                if (string.IsNullOrWhiteSpace(val)) continue;
                list.Add(new TextData
                {
                    Entity = t,
                    Value = val,
                    LayerName = layer,
                    X = t.Position.X,
                    Y = t.Position.Y
                });
            }
            return list;
        }

        /// <summary>
        /// Caches vertex coordinates, a bounding box for quick rejection, and the absolute area
        /// used to pick the smallest enclosing polygon.
        /// </summary>
        private sealed class PolyData
        {
            public Polyline2D Poly;
            public double[] Xs = Array.Empty<double>();
            public double[] Ys = Array.Empty<double>();
            public double MinX, MinY, MaxX, MaxY;
            public double Area;
        }

        /// <summary>
        /// Colectează toate polilinile 2D închise dintr-un DXF, optional filtrate pe nume de layer.
        /// Folosit atât pentru poligoanele IE canonic (filtru pe layer-ul parcelei) cât și
        /// pentru hit-test-ul textelor orphan (filtru null — toate polylinile).
        /// </summary>
        private static List<PolyData> CollectPolylines2D(DxfDocument d, Func<string, bool> layerFilter = null)
        {
            var list = new List<PolyData>();
            foreach (var pl in d.Entities.Polylines2D)
            {
                if (layerFilter != null)
                {
                    string layerName = pl.Layer?.Name ?? "";
                    if (!layerFilter(layerName)) continue;
                }

                var verts = pl.Vertexes;
                // Fewer than three vertices cannot enclose anything, so such polylines are skipped
                // even when flagged closed.
                if (verts.Count < 3) continue;

                // Acceptăm doar poligoane închise.
                if (!pl.IsClosed)
                {
                    // When the endpoints coincide, the duplicate closing vertex stays in the
                    // arrays; it adds a zero-length edge that neither ray casting nor the shoelace
                    // sum is affected by.
                    var f = verts[0].Position;
                    var l = verts[verts.Count - 1].Position;
                    if (Math.Abs(f.X - l.X) > ClosingTolerance || Math.Abs(f.Y - l.Y) > ClosingTolerance)
                        continue;
                }

                int n = verts.Count;
                var xs = new double[n];
                var ys = new double[n];
                // Extremes start at the opposite limits so the first vertex sets both bounds.
                double minX = double.MaxValue, minY = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue;
                for (int i = 0; i < n; i++)
                {
                    // Only vertex positions are read, so any bulge arcs count as straight segments
                    // in the hit-test and area.
                    xs[i] = verts[i].Position.X;
                    ys[i] = verts[i].Position.Y;
                    if (xs[i] < minX) minX = xs[i];
                    if (xs[i] > maxX) maxX = xs[i];
                    if (ys[i] < minY) minY = ys[i];
                    if (ys[i] > maxY) maxY = ys[i];
                }

                list.Add(new PolyData
                {
                    Poly = pl,
                    Xs = xs,
                    Ys = ys,
                    MinX = minX,
                    MinY = minY,
                    MaxX = maxX,
                    MaxY = maxY,
                    Area = PolygonAreaAbs(xs, ys)
                });
            }
            return list;
        }

        /// <summary>
        /// Returns the enclosing polyline with the smallest area, or null. Example: a text inside a
        /// lot of area 100 that lies within a parcel of area 5000 gets the lot.
        /// </summary>
        private static Polyline2D FindContainingPolyline(List<PolyData> polylines, double x, double y)
        {
            PolyData best = null;
            foreach (var p in polylines)
            {
                if (x < p.MinX || x > p.MaxX || y < p.MinY || y > p.MaxY) continue;
                // Polygons not strictly smaller than the current best are skipped before the
                // costly test; on equal areas the first one found stays.
                if (best != null && p.Area >= best.Area) continue;
                if (PointInPolygon(x, y, p.Xs, p.Ys)) best = p;
            }
            return best?.Poly;
        }

        /// <summary>
        /// Stops at the first polygon that contains the point; which polygon does not matter here.
        /// </summary>
        private static bool IsInside(List<PolyData> polylines, double x, double y)
        {
            foreach (var p in polylines)
            {
                if (x < p.MinX || x > p.MaxX || y < p.MinY || y > p.MaxY) continue;
                if (PointInPolygon(x, y, p.Xs, p.Ys)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the trimmed part before the first '/': "8/1" gives "8" and " 8 /1" gives "8".
        /// Without a slash the value is returned untrimmed, and "/3" is returned whole because its
        /// prefix is empty. Callers never pass null, since collected values default to "".
        /// </summary>
        private static string ParseNumber(string val)
        {
            int slashIndex = val.IndexOf('/');
            if (slashIndex < 0) return val;
            string n = val.Substring(0, slashIndex).Trim();
            return string.IsNullOrEmpty(n) ? val : n;
        }

        /// <summary>Ray-casting clasic (Jordan curve theorem).</summary>
        private static bool PointInPolygon(double px, double py, double[] xs, double[] ys)
        {
            bool inside = false;
            int j = xs.Length - 1;
            for (int i = 0; i < xs.Length; i++)
            {
                // An edge counts only when it straddles the horizontal line through the point,
                // which also means ys[j] differs from ys[i] and the division is never by zero.
                if (((ys[i] > py) != (ys[j] > py)) &&
                    (px < (xs[j] - xs[i]) * (py - ys[i]) / (ys[j] - ys[i]) + xs[i]))
                {
                    // Each crossing to the right of the point flips the state; an odd count means
                    // inside. Points exactly on an edge may fall on either side.
                    inside = !inside;
                }
                j = i;
            }
            return inside;
        }

        /// <summary>Shoelace formula; returnează suprafața absolută (aria poligonului).</summary>
        private static double PolygonAreaAbs(double[] xs, double[] ys)
        {
            double area = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                // Wraps to vertex 0 so the closing edge is included. Example: square
                // (0,0),(10,0),(10,10),(0,10) sums to 200, giving area 100.
                int j = (i + 1) % xs.Length;
                area += xs[i] * ys[j] - xs[j] * ys[i];
            }
            // The absolute value makes the area independent of vertex winding direction.
            return Math.Abs(area) / 2.0;
        }

        private static Layer EnsureLayer(DxfDocument d, string name, Color color)
        {
            // An existing layer is returned as it is, keeping its own color and lineweight.
            if (d.Layers.Contains(name))
                return d.Layers[name];
            var l = new Layer(name)
            {
                Color = new AciColor(color),
                Lineweight = Lineweight.W50
            };
            d.Layers.Add(l);
            return l;
        }

        private static string GetMTextPlainText(MText m)
        {
            // PlainText strips MText formatting; if it throws, the raw Value is used, which may
            // still contain formatting codes.
            try { return m.PlainText() ?? ""; }
            catch { return m.Value ?? ""; }
        }
    }
}
