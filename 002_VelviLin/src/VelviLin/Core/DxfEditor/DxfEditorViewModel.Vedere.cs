/*
 * Converts between DXF coordinates (Y up) and canvas coordinates (Y down) using ZoomLevel, PanX
 * and PanY. The same mapping is used for fitting the view, computing entity bounds, snapping the
 * cursor to segments of visible entities, previewing window or crossing selections, and finding
 * which referenced sector lies under the cursor. Snapping and selection convert the cursor to DXF
 * first and work there. Pixel tolerances are turned into DXF units by dividing by ZoomLevel, or
 * DXF distances into pixels by multiplying by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using netDxf.Entities;
using Point = System.Windows.Point;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Vederea: trecerea între coordonatele DXF și cele de ecran (Y în jos) și limitele entităților.</summary>
    public partial class DxfEditorViewModel
    {
        /// <summary>
        /// For example, zoom 2 and pan (100, 300) map DXF (10, 20) to screen (120, 260).
        /// </summary>
        public Point DxfToScreen(double x, double y) => new(x * ZoomLevel + PanX, -y * ZoomLevel + PanY);

        /// <summary>
        /// This is the exact inverse of DxfToScreen. Screen (120, 260) maps back to DXF (10, 20)
        /// under the same zoom and pan.
        /// </summary>
        public Point ScreenToDxf(double x, double y) => new((x - PanX) / ZoomLevel, -(y - PanY) / ZoomLevel);

        /// <summary>Încadrează toate entitățile desenului în canvas-ul dat, cu o margine de 5%.</summary>
        public void ZoomExtents(double w, double h)
        {
            var limite = Rect.Empty;
            // Entities from references, and entities with empty bounds, are left out, so the fit
            // covers only the main drawing.
            foreach (var e in Entities.Where(e => e.Referinta == null && !e.Bounds.IsEmpty))
                limite.Union(e.Bounds);
            if (limite.IsEmpty || w < 1 || h < 1) return;
            // The 1e-6 floor avoids dividing by zero when the content is a single point or a
            // straight horizontal or vertical line.
            double lw = Math.Max(limite.Width, 1e-6), lh = Math.Max(limite.Height, 1e-6);
            ZoomLevel = Math.Min(w / lw, h / lh) * 0.95;
            // For example, bounds (0,0,100,50) on an 800×600 canvas give zoom min(8,12)×0.95 =
            // 7.6, PanX = 400 − 50×7.6 = 20 and PanY = 300 + 25×7.6 = 490. The centre (50,25) then
            // lands at (400,300).
            PanX = w / 2 - (limite.X + limite.Width / 2) * ZoomLevel;
            PanY = h / 2 + (limite.Y + limite.Height / 2) * ZoomLevel;
        }

        public static double Distance(Point a, Point b) => (a - b).Length;

        /// <summary>
        /// Bounds are in DXF coordinates. Points and inserts give a zero-size rectangle. Unlisted
        /// types give Rect.Empty, which ZoomExtents and the selection preview skip.
        /// </summary>
        public static Rect Limite(EntityObject e) => e switch
        {
            Polyline2D p => ComputePolylineBounds(p),
            Text t => ComputeTextBounds(t),
            MText m => ComputeMTextBounds(m),
            Line l => new Rect(new Point(l.StartPoint.X, l.StartPoint.Y), new Point(l.EndPoint.X, l.EndPoint.Y)),
            netDxf.Entities.Point p => new Rect(p.Position.X, p.Position.Y, 0, 0),
            Insert i => new Rect(i.Position.X, i.Position.Y, 0, 0),
            _ => Rect.Empty,
        };

        /// <summary>
        /// Only vertex positions are used. With no vertices the result stays Rect.Empty.
        /// </summary>
        public static Rect ComputePolylineBounds(Polyline2D p)
        {
            var r = Rect.Empty;
            foreach (var v in p.Vertexes) r.Union(new Point(v.Position.X, v.Position.Y));
            return r;
        }

        /// <summary>Dreptunghiul aproximativ al textului: înălțimea ori 0.6 pe caracter, fără rotație.</summary>
        public static Rect ComputeTextBounds(Text t) =>
            new(t.Position.X, t.Position.Y, Math.Max(1, t.Value?.Length ?? 0) * t.Height * 0.6, t.Height);

        public static Rect ComputeMTextBounds(MText m)
        {
            // The bounds are an estimate. Each character is taken as 0.6 of the height wide, and
            // each line as 1.4 of the height tall.
            var linii = m.PlainText().Split('\n');
            double latime = linii.Max(l => l.Length) * m.Height * 0.6;
            double inaltime = linii.Length * m.Height * 1.4;
            // The box extends downward from the position, which is treated as the top edge. The
            // width is never less than one text height.
            return new Rect(m.Position.X, m.Position.Y - inaltime, Math.Max(latime, m.Height), inaltime);
        }

        // ==================== SNAP ====================

        private const double RazaSnap = 10; // px ecran

        /// <summary>Segmentele (în DXF) ale entităților vizibile, fără cele excluse.</summary>
        private IEnumerable<(Point A, Point B)> Segmente(HashSet<EntityObject>? excluse)
        {
            foreach (var e in Entities)
            {
                if (e.DxfEntity == null || (excluse != null && excluse.Contains(e.DxfEntity)) || !EsteVizibila(e)) continue;
                switch (e.DxfEntity)
                {
                    case Polyline2D p:
                        var v = p.Vertexes;
                        // A closed polyline also yields the segment from the last vertex back to
                        // the first. An open one yields Count − 1 segments.
                        int n = p.IsClosed ? v.Count : v.Count - 1;
                        for (int i = 0; i < n; i++)
                            yield return (new Point(v[i].Position.X, v[i].Position.Y), new Point(v[(i + 1) % v.Count].Position.X, v[(i + 1) % v.Count].Position.Y));
                        break;
                    case Line l:
                        yield return (new Point(l.StartPoint.X, l.StartPoint.Y), new Point(l.EndPoint.X, l.EndPoint.Y));
                        break;
                }
            }
        }

        /// <summary>Toate punctele de snap de sub cursor, după tip (capăt, mijloc, intersecție, cel mai apropiat), apoi după distanță.</summary>
        public List<SnapResult> FindAllSnaps(Point ecran, HashSet<EntityObject>? excluse = null)
        {
            var rezultat = new List<SnapResult>();
            var cursor = ScreenToDxf(ecran.X, ecran.Y);
            // The pixel radius is converted to DXF units. For example, 10 px at zoom 5 gives 2
            // units.
            double raza = RazaSnap / ZoomLevel;
            // Only segments passing within the radius of the cursor are considered, and
            // intersections are tested only among these.
            var aproape = Segmente(excluse).Where(s => DistantaLaSegment(cursor, s.A, s.B, out _) <= raza).ToList();
            void Adauga(Point p, SnapType tip)
            {
                double d = (p - cursor).Length;
                // A candidate is kept only within the radius. Its Distance is stored in pixels.
                if (d <= raza) rezultat.Add(new SnapResult { Point = p, Type = tip, Distance = d * ZoomLevel });
            }
            foreach (var (a, b) in aproape)
            {
                if (SnapEndpoint) { Adauga(a, SnapType.Endpoint); Adauga(b, SnapType.Endpoint); }
                if (SnapMidpoint) Adauga(new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2), SnapType.Midpoint);
            }
            if (SnapIntersection)
                for (int i = 0; i < aproape.Count; i++)
                    for (int j = i + 1; j < aproape.Count; j++)
                        if (Intersectie(aproape[i], aproape[j]) is { } x) Adauga(x, SnapType.Intersection);
            if (SnapNearest)
                foreach (var (a, b) in aproape)
                {
                    DistantaLaSegment(cursor, a, b, out var proiectie);
                    Adauga(proiectie, SnapType.Nearest);
                }
            // Results are ordered by the SnapType value first and by distance only within the same
            // type.
            return rezultat.OrderBy(r => r.Type).ThenBy(r => r.Distance).ToList();
        }

        public SnapResult? FindSnap(Point ecran, HashSet<EntityObject>? excluse = null) =>
            SnapEnabled ? FindAllSnaps(ecran, excluse).FirstOrDefault() : null;

        /// <summary>Vârful poliliniei cel mai apropiat de cursor, în raza dată (px); -1 dacă niciunul.</summary>
        public (int, double) FindClosestVertex(Polyline2D poly, Point ecran, double raza)
        {
            int index = -1;
            double minim = double.MaxValue;
            for (int i = 0; i < poly.Vertexes.Count; i++)
            {
                var p = poly.Vertexes[i].Position;
                double d = (DxfToScreen(p.X, p.Y) - ecran).Length;
                // The distance is measured in screen pixels. The strict < keeps the earlier vertex
                // on a tie. With no hit the result is (-1, double.MaxValue).
                if (d <= raza && d < minim) (index, minim) = (i, d);
            }
            return (index, minim);
        }

        /// <summary>Segmentul poliliniei cel mai apropiat de cursor, în toleranța dată (px), cu proiecția cursorului pe el (DXF).</summary>
        public (int, Point?, double) FindClosestSegment(Polyline2D poly, Point ecran, double toleranta)
        {
            var cursor = ScreenToDxf(ecran.X, ecran.Y);
            var v = poly.Vertexes;
            int n = poly.IsClosed ? v.Count : v.Count - 1;
            (int, Point?, double) rezultat = (-1, null, double.MaxValue);
            for (int i = 0; i < n; i++)
            {
                var a = new Point(v[i].Position.X, v[i].Position.Y);
                var b = new Point(v[(i + 1) % v.Count].Position.X, v[(i + 1) % v.Count].Position.Y);
                // The DXF distance is scaled to pixels so it can be compared with the pixel
                // tolerance. With no hit the result is (-1, null, double.MaxValue).
                double d = DistantaLaSegment(cursor, a, b, out var proiectie) * ZoomLevel;
                if (d <= toleranta && d < rezultat.Item3) rezultat = (i, proiectie, d);
            }
            return rezultat;
        }

        private static double DistantaLaSegment(Point p, Point a, Point b, out Point proiectie)
        {
            var ab = b - a;
            double len2 = ab.LengthSquared;
            // The projection parameter is clamped to the segment, and a zero-length segment
            // projects onto a. For example, p(5,5) on segment (0,0)–(10,0) gives t = 0.5,
            // projection (5,0) and distance 5.
            double t = len2 < 1e-18 ? 0 : Math.Clamp(Vector.Multiply(p - a, ab) / len2, 0, 1);
            proiectie = a + ab * t;
            return (p - proiectie).Length;
        }

        private static Point? Intersectie((Point A, Point B) s1, (Point A, Point B) s2)
        {
            var r = s1.B - s1.A;
            var s = s2.B - s2.A;
            double den = Vector.CrossProduct(r, s);
            // Parallel or collinear segments have no single crossing point and give null.
            if (Math.Abs(den) < 1e-12) return null;
            double t = Vector.CrossProduct(s2.A - s1.A, s) / den;
            double u = Vector.CrossProduct(s2.A - s1.A, r) / den;
            // Both parameters must lie in [0,1]. For example, (0,0)–(2,0) against (1,−1)–(1,1)
            // gives den 4, t = u = 0.5, and the point (1,0).
            return t is >= 0 and <= 1 && u is >= 0 and <= 1 ? s1.A + r * t : null;
        }

        // ==================== PREVIZUALIZAREA SELECȚIEI ====================

        /// <summary>
        /// Marchează entitățile pe care le-ar lua poligonul de selecție (ecran): cu crossing, cele
        /// atinse de el; altfel doar cele cuprinse în întregime.
        /// </summary>
        public void UpdatePreviewHighlights(List<Point> poligonEcran, bool crossing)
        {
            // A polygon with fewer than two points clears every preview highlight.
            if (poligonEcran.Count < 2)
            {
                UpdatePreviewHighlights(new List<EditorEntity>(), crossing);
                return;
            }
            var geometrie = new StreamGeometry();
            using (var g = geometrie.Open())
            {
                // The polygon is converted to DXF, so it can be compared directly with entity
                // bounds, which are also in DXF.
                g.BeginFigure(ScreenToDxf(poligonEcran[0].X, poligonEcran[0].Y), true, true);
                g.PolyLineTo(poligonEcran.Skip(1).Select(p => ScreenToDxf(p.X, p.Y)).ToList(), true, false);
            }
            var alese = Entities.Where(e => !e.Bounds.IsEmpty && EsteSelectabila(e)).Where(e =>
            {
                var b = e.Bounds;
                var colturi = new[] { b.TopLeft, b.TopRight, b.BottomRight, b.BottomLeft };
                // Crossing accepts any bounds corner inside the polygon. When the polygon has
                // exactly 4 points it also accepts an overlap between its bounding box and the
                // entity's bounds. Without crossing, all four corners must be inside.
                return crossing
                    ? colturi.Any(geometrie.FillContains) || geometrie.Bounds.IntersectsWith(b) && poligonEcran.Count == 4
                    : colturi.All(geometrie.FillContains);
            }).ToList();
            UpdatePreviewHighlights(alese, crossing);
        }

        public void UpdatePreviewHighlights(List<EditorEntity> alese, bool crossing)
        {
            var set = alese.ToHashSet();
            // Entities not in the set have their highlight cleared, so the previous preview does
            // not linger.
            foreach (var e in Entities) e.IsPreviewHighlighted = set.Contains(e);
        }

        /// <summary>
        /// Sectorul de sub cursor: al entității date, altfel al primului imobil vizibil care
        /// cuprinde punctul. False dacă nu se poate spune.
        /// </summary>
        public bool SectorulDeLa(Point ecran, EditorEntity? entitate, out SectorReferit? sector)
        {
            // When an entity is given, its Referinta is returned as is, even when it is null, and
            // the result is true.
            sector = entitate?.Referinta;
            if (entitate != null) return true;
            var p = ScreenToDxf(ecran.X, ecran.Y);
            foreach (var r in Referinte.Where(r => r.Vizibil))
            {
                // Only the visible references are searched, and the first one whose RolImobile
                // layer has a closed polyline containing the point is returned. Layer names are
                // compared ignoring case.
                var layer = r.Sector.Roluri.TryGetValue(FiltruSectorInrudit.RolImobile, out var l) ? l : null;
                if (layer != null && r.Document.Entities.Polylines2D.Any(pl => pl.IsClosed
                    && string.Equals(pl.Layer?.Name, layer, StringComparison.OrdinalIgnoreCase)
                    && IsPointInsideClosedPolyline(pl, p.X, p.Y)))
                {
                    sector = r;
                    return true;
                }
            }
            return false;
        }
    }
}
