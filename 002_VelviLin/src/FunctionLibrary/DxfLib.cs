using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brushes = System.Windows.Media.Brushes;
using DxfClasses;
using netDxf;
using netDxf.Entities;
using VelviLin.Helpers;

namespace FunctionLibrary
{
    /// <summary>Citirea entităților unui layer din desen.</summary>
    public static class DxfLib
    {
        /// <summary>Textele din layer-ul dat.</summary>
        public static List<Text> TextFromDxf(string layer, DxfDocument dxf)
            => dxf.Entities.Texts.Where(t => t.Layer?.Name == layer).ToList();

        /// <summary>Polilinile închise din layer-ul dat.</summary>
        public static List<Polyline2D> PolylineFromDxf(string layer, DxfDocument dxf)
            => dxf.Entities.Polylines2D.Where(p => p.IsClosed && p.Layer?.Name == layer).ToList();

        /// <summary>Polilinile deschise din layer-ul dat.</summary>
        public static List<Polyline2D> OpenPolylineFromDxf(string layer, DxfDocument dxf)
            => dxf.Entities.Polylines2D.Where(p => !p.IsClosed && p.Layer?.Name == layer).ToList();

        /// <summary>Doar textele care sunt numere întregi.</summary>
        public static List<Text> TextNumericFilter(List<Text> texte)
            => texte.Where(t => int.TryParse(t.Value?.Trim(), out _)).ToList();

        /// <summary>Contururile care conțin punctul (în interior sau pe limită).</summary>
        public static List<Polyline2D> FindParent(Vertex punct, List<Polyline2D> contururi)
            => contururi.Where(c => NetTopology.IsPointInsidePolygonOrLimit(punct, c)).ToList();

        /// <summary>Textele din interiorul conturului.</summary>
        public static List<Text> FindChild(Polyline2D contur, List<Text> texte)
            => texte.Where(t => NetTopology.IsPointInsidePolygonOrLimit(new Vertex(t.Position.X, t.Position.Y), contur)).ToList();

        /// <summary>Anunță parcelele fără număr, cu mai multe numere, și numerele din afara oricărei parcele.</summary>
        public static void CheckHasID(List<Text> numere, List<Polyline2D> parcele)
        {
            foreach (var parcela in parcele)
            {
                var copii = FindChild(parcela, numere);
                if (copii.Count == 1) continue;
                var p = parcela.Vertexes.FirstOrDefault()?.Position ?? new Vector2(0, 0);
                MessageManager.SendMessage(copii.Count == 0
                    ? string.Format(CultureInfo.InvariantCulture, "Parcelă fără număr cadastral lângă ({0:0.00}, {1:0.00})", p.X, p.Y)
                    : $"Parcelă cu mai multe numere: {string.Join(", ", copii.Select(t => t.Value))}", Brushes.Red);
            }
            foreach (var numar in numere.Where(t => FindParent(new Vertex(t.Position.X, t.Position.Y), parcele).Count == 0))
                MessageManager.SendMessage($"Numărul {numar.Value} nu se află în nicio parcelă", Brushes.Orange);
        }

        /// <summary>Copiază în <paramref name="doc"/> entitățile care cad în conturul dat (textele după poziție, polilinile după un vârf).</summary>
        public static void SaveChildren<T>(List<T> entitati, Polyline2D main, DxfDocument doc) where T : EntityObject
        {
            foreach (var entitate in entitati)
            {
                bool inauntru = entitate switch
                {
                    Text t => NetTopology.IsPointInsidePolygonOrLimit(new Vertex(t.Position.X, t.Position.Y), main),
                    Polyline2D p => p.Vertexes.Any(v => NetTopology.IsPointInsidePolygonOrLimit(new Vertex(v.Position.X, v.Position.Y), main)),
                    _ => false,
                };
                if (inauntru) doc.Entities.Add((EntityObject)entitate.Clone());
            }
        }

        /// <summary>Centrează vederea fișierului salvat pe contur ($VIEWCTR și $VIEWSIZE din antet).</summary>
        public static void SetViewportCenter(string path, Polyline2D poly)
        {
            if (poly.Vertexes.Count == 0 || !File.Exists(path)) return;
            double minX = poly.Vertexes.Min(v => v.Position.X), maxX = poly.Vertexes.Max(v => v.Position.X);
            double minY = poly.Vertexes.Min(v => v.Position.Y), maxY = poly.Vertexes.Max(v => v.Position.Y);
            var linii = File.ReadAllLines(path).ToList();
            // Variabilele intră după $ACADVER (prima din antet), ori imediat după începutul antetului.
            int antet = linii.FindIndex(l => l.Trim() == "$ACADVER");
            antet = antet >= 0 ? antet + 2 : linii.FindIndex(l => l.Trim() == "HEADER");
            if (antet < 0) return;
            string F(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);
            linii.InsertRange(antet + 1, new[]
            {
                "9", "$VIEWCTR", "10", F((minX + maxX) / 2), "20", F((minY + maxY) / 2),
                "9", "$VIEWSIZE", "40", F(System.Math.Max(maxY - minY, maxX - minX) * 1.1),
            });
            File.WriteAllLines(path, linii);
        }
    }
}
