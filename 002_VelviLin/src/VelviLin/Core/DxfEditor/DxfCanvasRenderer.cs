/*
 * Paints one frame of the DXF editor onto a WPF DrawingContext, in back-to-front order: first the
 * background, then raster imagery, drawing entities, sector outlines, previews, tool overlays, and
 * the snap marker and cursor last. Drawing coordinates go through the view model's DxfToScreen.
 * Values already in screen space (the cursor, the lasso, the selection rectangle, the rotation
 * pivot) are drawn as given. The public properties hold overlay state that the caller sets between
 * frames. Everything is clipped to the canvas rectangle for the whole frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using netDxf.Entities;
using VelviLin.Core.DxfEditor.Raster;
using Point = System.Windows.Point;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Desenează pe canvas entitățile editorului DXF, fundalul raster și suprapunerile uneltelor.</summary>
    public partial class DxfCanvasRenderer
    {
        /// <summary>
        /// Typeface used for the drawing's Text and MText and for on-screen labels.
        /// </summary>
        private static readonly Typeface Font = new(AppConstants.FontConsolas);
        /// <summary>
        /// The brushes are frozen in Inghetat, so these static instances can be shared and are not
        /// tracked for changes.
        /// </summary>
        private static readonly Brush Fundal = Inghetat(Color.FromRgb(0x1E, 0x1E, 0x1E));
        private static readonly Brush Normal = Inghetat(Color.FromRgb(0xDC, 0xDC, 0xDC));
        private static readonly Brush Selectat = Inghetat(Colors.Gold);
        private static readonly Brush Previzualizat = Inghetat(Colors.DeepSkyBlue);
        private static readonly Brush Accent = Inghetat(Colors.OrangeRed);
        /// <summary>
        /// Semi-transparent blue (alpha 0xA0), used for the sector outlines.
        /// </summary>
        private static readonly Brush Ajutator = Inghetat(Color.FromArgb(0xA0, 0x64, 0xC8, 0xFF));

        private readonly DxfEditorViewModel _vm;

        public DxfCanvasRenderer(DxfEditorViewModel vm) => _vm = vm;

        /// <summary>
        /// Satellite tiles are always drawn when present. RasterItems are drawn only while
        /// HasRaster is true.
        /// </summary>
        public List<RasterDrawItem>? SatelliteTiles { get; set; }
        public List<RasterDrawItem> RasterItems { get; set; } = new();
        public bool HasRaster { get; set; }

        /// <summary>Contururile vectorizate arătate peste desen înainte de a fi adăugate (DXF).</summary>
        public List<List<Point>>? VectorizarePreview { get; set; }

        /// <summary>
        /// The entity whose rotation handle is painted in the accent colour instead of gold.
        /// </summary>
        public EntityObject? ManerRotireActiv { get; set; }
        /// <summary>
        /// While set, the angle is printed next to the pivot. The pivot is used as a screen point.
        /// </summary>
        public (double Unghi, Point Pivot)? RotireInCurs { get; set; }
        public bool ArataManereRotire { get; set; }

        /// <summary>Cât se estompează sectoarele aduse (0 = deloc, 0.9 = aproape alb).</summary>
        public double EstompareReferinte { get; set; } = StareSectoareInrudite.EstompareImplicita;
        public bool ArataConturSector { get; set; } = true;

        /// <summary>Sfârșitul de paragraf al MText-ului (<c>\P</c>) se arată ca spațiu.</summary>
        public static string BaraLaSpatiu(string text) =>
            text.Replace("\\P", " ");

        public void Render(DrawingContext dc, double w, double h,
            Point cursor, SnapResult? snap, List<Point>? punctePolilinie, Point? punctSnap,
            List<Point>? puncteMasurare, Point? previzualizareMasurare, Rect? dreptunghiSelectie,
            bool arataCursor, bool vertexLipit, Polyline2D? poliliniaVertexului,
            int segmentSubCursor, Polyline2D? poliliniaSegmentului, Point? proiectieSegment,
            List<EntityObject>? deLipit, Point? centruLipire,
            List<Polyline2D>? parceleTarla, List<Polyline2D>? parceleClasificate, int fazaTarla, Point? directieTarla,
            List<Point>? lasso, bool crossing, List<Polyline2D>? despartitoriTarla)
        {
            // The background fills the whole canvas. The clip pushed next is popped at the end of
            // Render.
            dc.DrawRectangle(Fundal, null, new Rect(0, 0, w, h));
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));

            // Satellite tiles are drawn before raster items, so the raster images appear on top of
            // them.
            foreach (var item in (SatelliteTiles ?? new()).Concat(HasRaster ? RasterItems : new()))
                DeseneazaImagine(dc, item);

            foreach (var e in _vm.Entities)
            {
                // Entities with no DXF object, or that EsteVizibila rejects, are skipped.
                if (e.DxfEntity == null || !_vm.EsteVizibila(e)) continue;
                // Selection wins over preview highlighting. Selected entities also get a 2 px pen
                // instead of 1 px.
                var culoare = e.IsSelected ? Selectat : e.IsPreviewHighlighted ? Previzualizat : Normal;
                // Only entities coming from a reference are faded. For example, EstompareReferinte
                // 0.3 gives opacity 0.7. The opacity is pushed only when it is below 1, and that
                // push is matched by the Pop below.
                double opacitate = e.Referinta != null ? 1 - EstompareReferinte : 1;
                if (opacitate < 1) dc.PushOpacity(opacitate);
                DeseneazaEntitate(dc, e.DxfEntity, new Pen(culoare, e.IsSelected ? 2 : 1));
                if (opacitate < 1) dc.Pop();
            }

            // For each visible reference, the rings returned by ConturSector.Calculeaza for its
            // parcels are drawn closed, in DXF coordinates converted to screen.
            if (ArataConturSector)
                foreach (var r in _vm.Referinte.Where(r => r.Vizibil))
                    foreach (var inel in ConturSector.Calculeaza(ImobileleSectorului(r)))
                        Linie(dc, new Pen(Ajutator, 2), inel.Select(p => _vm.DxfToScreen(p.X, p.Y)).ToList(), true);

            foreach (var contur in VectorizarePreview ?? new())
                Linie(dc, new Pen(Previzualizat, 1.5), contur.Select(p => _vm.DxfToScreen(p.X, p.Y)).ToList(), true);

            var penAccent = new Pen(Accent, 1.5);
            foreach (var p in parceleTarla ?? new()) DeseneazaEntitate(dc, p, penAccent);
            foreach (var p in parceleClasificate ?? new()) DeseneazaEntitate(dc, p, new Pen(Previzualizat, 1.5));
            foreach (var p in despartitoriTarla ?? new()) DeseneazaEntitate(dc, p, new Pen(Selectat, 2));
            // From phase 2 onward, a guide line runs from the stored direction point to the
            // cursor.
            if (fazaTarla >= 2 && directieTarla is { } d1)
                Linie(dc, penAccent, new() { _vm.DxfToScreen(d1.X, d1.Y), cursor }, false);

            // The cursor, already in screen coordinates, is appended as the live last vertex of
            // the polyline being drawn.
            if (punctePolilinie != null)
                Linie(dc, penAccent, punctePolilinie.Select(p => _vm.DxfToScreen(p.X, p.Y)).Append(cursor).ToList(), false);

            if (puncteMasurare != null)
            {
                // The preview point, when present, counts as the last measured point.
                var puncte = puncteMasurare.Concat(previzualizareMasurare is { } pm ? new[] { pm } : Array.Empty<Point>()).ToList();
                Linie(dc, penAccent, puncte.Select(p => _vm.DxfToScreen(p.X, p.Y)).ToList(), false);
                double lungime = 0;
                // The length is summed in DXF units. For example, (0,0) then (3,4) gives "5.00 m",
                // printed 12 px right of and below the cursor.
                for (int i = 1; i < puncte.Count; i++) lungime += (puncte[i] - puncte[i - 1]).Length;
                Text(dc, lungime.ToString("0.00", CultureInfo.InvariantCulture) + " m", cursor + new Vector(12, 12), 12, 0, Selectat);
            }

            // The index must lie inside the vertex list. The end vertex wraps with the modulo, so
            // index 3 of 4 vertices pairs with vertex 0.
            if (poliliniaSegmentului != null && segmentSubCursor >= 0 && segmentSubCursor < poliliniaSegmentului.Vertexes.Count)
            {
                var v = poliliniaSegmentului.Vertexes;
                var a = v[segmentSubCursor].Position;
                var b = v[(segmentSubCursor + 1) % v.Count].Position;
                Linie(dc, new Pen(Accent, 3), new() { _vm.DxfToScreen(a.X, a.Y), _vm.DxfToScreen(b.X, b.Y) }, false);
                if (proiectieSegment is { } pr) dc.DrawEllipse(Accent, null, _vm.DxfToScreen(pr.X, pr.Y), 3, 3);
            }

            // Every vertex of the polyline gets a 6 px square.
            if (vertexLipit && poliliniaVertexului != null)
                foreach (var v in poliliniaVertexului.Vertexes)
                    dc.DrawRectangle(null, penAccent, Patrat(_vm.DxfToScreen(v.Position.X, v.Position.Y), 3));

            if (deLipit != null && centruLipire is { } c)
            {
                // The offset is the cursor in DXF minus the paste centre, scaled by zoom. Y is
                // negated because screen Y points down. For example, an offset of (2, 1) at zoom
                // 10 shifts the preview by (20, -10) px.
                var dx = _vm.ScreenToDxf(cursor.X, cursor.Y) - c;
                dc.PushTransform(new TranslateTransform(dx.X * _vm.ZoomLevel, -dx.Y * _vm.ZoomLevel));
                foreach (var e in deLipit) DeseneazaEntitate(dc, e, new Pen(Previzualizat, 1));
                dc.Pop();
            }

            // Handles are drawn only for selected entities that ManerRotireText.AreManer accepts,
            // and only when Calculeaza returns a geometry.
            if (ArataManereRotire)
                foreach (var e in _vm.Entities.Where(e => e.IsSelected && ManerRotireText.AreManer(e.DxfEntity)))
                    if (ManerRotireText.Calculeaza(e.DxfEntity!, _vm) is { } g)
                        dc.DrawEllipse(e.DxfEntity == ManerRotireActiv ? Accent : Selectat, null, g.Centru, g.Raza, g.Raza);
            if (RotireInCurs is { } rot)
                Text(dc, rot.Unghi.ToString("0.0", CultureInfo.InvariantCulture) + "°", rot.Pivot + new Vector(10, -20), 12, 0, Selectat);

            // Crossing selection uses a dashed blue outline, window selection a solid gold one.
            // Both have a faint blue fill.
            if (dreptunghiSelectie is { } sel)
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x30, 0x64, 0xC8, 0xFF)),
                    new Pen(crossing ? Previzualizat : Selectat, 1) { DashStyle = crossing ? DashStyles.Dash : DashStyles.Solid }, sel);
            if (lasso != null)
                Linie(dc, new Pen(Previzualizat, 1) { DashStyle = DashStyles.Dash }, lasso, true);

            // The snap marker is a 10 px square, drawn only when both a snap result and its point
            // are given.
            if (snap != null && punctSnap is { } ps)
                dc.DrawRectangle(null, new Pen(Selectat, 2), Patrat(_vm.DxfToScreen(ps.X, ps.Y), 5));
            if (arataCursor)
            {
                var pen = new Pen(Normal, 0.5);
                dc.DrawLine(pen, new Point(cursor.X - 12, cursor.Y), new Point(cursor.X + 12, cursor.Y));
                dc.DrawLine(pen, new Point(cursor.X, cursor.Y - 12), new Point(cursor.X, cursor.Y + 12));
            }
            // This Pop removes the clip pushed at the start. All earlier pushes have already been
            // popped by this point.
            dc.Pop();
        }

        /// <summary>
        /// The parcel rings of one reference are its closed polylines with at least 3 vertices
        /// whose layer name matches, ignoring case, the layer mapped to RolImobile. The vertices
        /// stay in DXF coordinates.
        /// </summary>
        private static List<Point[]> ImobileleSectorului(SectorReferit r)
        {
            var layer = r.Sector.Roluri.TryGetValue(FiltruSectorInrudit.RolImobile, out var l) ? l : null;
            return r.Document.Entities.Polylines2D
                .Where(p => p.IsClosed && p.Vertexes.Count >= 3 && string.Equals(p.Layer?.Name, layer, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Vertexes.Select(v => new Point(v.Position.X, v.Position.Y)).ToArray()).ToList();
        }

        private void DeseneazaImagine(DrawingContext dc, RasterDrawItem item)
        {
            // Three screen corners are enough to define the image's parallelogram. The fourth
            // corner follows from them.
            var nw = _vm.DxfToScreen(item.CornerNW.X, item.CornerNW.Y);
            var ne = _vm.DxfToScreen(item.CornerNE.X, item.CornerNE.Y);
            var sw = _vm.DxfToScreen(item.CornerSW.X, item.CornerSW.Y);
            dc.PushOpacity(item.Opacity);
            // This matrix maps the unit square onto the image: (0,0) goes to NW, (1,0) to NE and
            // (0,1) to SW. The image is drawn into Rect(0,0,1,1). The two Pops below undo this
            // transform and the opacity, in reverse order.
            dc.PushTransform(new MatrixTransform(ne.X - nw.X, ne.Y - nw.Y, sw.X - nw.X, sw.Y - nw.Y, nw.X, nw.Y));
            dc.DrawImage(item.Image, new Rect(0, 0, 1, 1));
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Only the types below are drawn. Any other entity type produces nothing.
        /// </summary>
        private void DeseneazaEntitate(DrawingContext dc, EntityObject e, Pen pen)
        {
            switch (e)
            {
                case Polyline2D p:
                    Linie(dc, pen, p.Vertexes.Select(v => _vm.DxfToScreen(v.Position.X, v.Position.Y)).ToList(), p.IsClosed);
                    break;
                case Line l:
                    dc.DrawLine(pen, _vm.DxfToScreen(l.StartPoint.X, l.StartPoint.Y), _vm.DxfToScreen(l.EndPoint.X, l.EndPoint.Y));
                    break;
                case netDxf.Entities.Text t:
                    // Text heights are scaled to pixels by the zoom. Text is placed by its
                    // baseline, while MText is placed by the top of its line.
                    Text(dc, t.Value ?? "", _vm.DxfToScreen(t.Position.X, t.Position.Y), t.Height * _vm.ZoomLevel, t.Rotation, pen.Brush, true);
                    break;
                case MText m:
                    // The MText is drawn as plain text, with each \P shown as a space, so it
                    // appears on one line.
                    Text(dc, BaraLaSpatiu(m.PlainText()), _vm.DxfToScreen(m.Position.X, m.Position.Y), m.Height * _vm.ZoomLevel, m.Rotation, pen.Brush);
                    break;
                case netDxf.Entities.Point pt:
                    // A point is drawn as a 6 px cross.
                    var c = _vm.DxfToScreen(pt.Position.X, pt.Position.Y);
                    dc.DrawLine(pen, c + new Vector(-3, 0), c + new Vector(3, 0));
                    dc.DrawLine(pen, c + new Vector(0, -3), c + new Vector(0, 3));
                    break;
                case Insert i:
                    // An insert is shown only as a 6 px square at its insertion point, without its
                    // block contents.
                    dc.DrawRectangle(null, pen, Patrat(_vm.DxfToScreen(i.Position.X, i.Position.Y), 3));
                    break;
            }
        }

        private static void Linie(DrawingContext dc, Pen pen, List<Point> puncte, bool inchisa)
        {
            // Fewer than two points give nothing to draw.
            if (puncte.Count < 2) return;
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                // The figure is never filled. The inchisa flag decides whether the last point
                // joins back to the first.
                ctx.BeginFigure(puncte[0], false, inchisa);
                ctx.PolyLineTo(puncte.Skip(1).ToList(), true, false);
            }
            g.Freeze();
            dc.DrawGeometry(null, pen, g);
        }

        /// <summary>Textul cu baza la punctul dat (ca în DXF), rotit în sens trigonometric.</summary>
        private static void Text(DrawingContext dc, string text, Point baza, double inaltime, double rotatie, Brush culoare, bool laBaza = false)
        {
            // Text shorter than 2 px on screen, and empty text, is skipped.
            if (inaltime < 2 || string.IsNullOrEmpty(text)) return;
            var ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Font, inaltime, culoare, 1.0);
            // The rotation is negated because screen Y points down. Without the minus sign, a DXF
            // angle measured counter-clockwise would appear clockwise.
            dc.PushTransform(new RotateTransform(-rotatie, baza.X, baza.Y));
            // With laBaza, the text is shifted up by its baseline, so the baseline sits on the
            // anchor point instead of the top edge.
            dc.DrawText(ft, new Point(baza.X, baza.Y - (laBaza ? ft.Baseline : 0)));
            dc.Pop();
        }

        /// <summary>
        /// Square of side 2r centred on c. For example, r = 3 gives 6 px.
        /// </summary>
        private static Rect Patrat(Point c, double r) => new(c.X - r, c.Y - r, 2 * r, 2 * r);

        private static Brush Inghetat(Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            return b;
        }
    }
}
