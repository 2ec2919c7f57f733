using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using netDxf.Entities;
using Point = System.Windows.Point;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Vederea: trecerea între coordonatele DXF și cele de ecran (Y în jos) și limitele entităților.</summary>
    public partial class DxfEditorViewModel
    {
        public Point DxfToScreen(double x, double y) => new(x * ZoomLevel + PanX, -y * ZoomLevel + PanY);

        public Point ScreenToDxf(double x, double y) => new((x - PanX) / ZoomLevel, -(y - PanY) / ZoomLevel);

        /// <summary>Încadrează toate entitățile desenului în canvas-ul dat, cu o margine de 5%.</summary>
        public void ZoomExtents(double w, double h)
        {
            var limite = Rect.Empty;
            foreach (var e in Entities.Where(e => e.Referinta == null && !e.Bounds.IsEmpty))
                limite.Union(e.Bounds);
            if (limite.IsEmpty || w < 1 || h < 1) return;
            double lw = Math.Max(limite.Width, 1e-6), lh = Math.Max(limite.Height, 1e-6);
            ZoomLevel = Math.Min(w / lw, h / lh) * 0.95;
            PanX = w / 2 - (limite.X + limite.Width / 2) * ZoomLevel;
            PanY = h / 2 + (limite.Y + limite.Height / 2) * ZoomLevel;
        }

        public static double Distance(Point a, Point b) => (a - b).Length;

        private static Rect Limite(EntityObject e) => e switch
        {
            Polyline2D p => ComputePolylineBounds(p),
            Text t => ComputeTextBounds(t),
            MText m => ComputeMTextBounds(m),
            Line l => new Rect(new Point(l.StartPoint.X, l.StartPoint.Y), new Point(l.EndPoint.X, l.EndPoint.Y)),
            netDxf.Entities.Point p => new Rect(p.Position.X, p.Position.Y, 0, 0),
            Insert i => new Rect(i.Position.X, i.Position.Y, 0, 0),
            _ => Rect.Empty,
        };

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
            var linii = m.PlainText().Split('\n');
            double latime = linii.Max(l => l.Length) * m.Height * 0.6;
            double inaltime = linii.Length * m.Height * 1.4;
            return new Rect(m.Position.X, m.Position.Y - inaltime, Math.Max(latime, m.Height), inaltime);
        }
    }
}
