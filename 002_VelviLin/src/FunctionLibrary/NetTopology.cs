/*
 * Turns netDxf polylines into NetTopologySuite geometries, using vertex positions only. These back
 * point-in-contour tests, splitting a parcel by lines, placing labels, building nested regions,
 * snapping nearby vertices together and reporting geometry problems through MessageManager.
 * Contours are closed by repeating the first coordinate. Those with fewer than three vertices give
 * false, null, 0 or no pieces. Validation reports problems and carries on, and
 * RunGeometryCorrection is the only method that moves vertices.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brushes = System.Windows.Media.Brushes;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Polygonize;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using VelviLin.Helpers;

namespace FunctionLibrary
{
    /// <summary>Teste geometrice pe contururile din desen, prin NetTopologySuite.</summary>
    public static class NetTopology
    {
        private static readonly GeometryFactory Fabrica = new();

        /// <summary>Punctul e în interiorul conturului sau pe limita lui.</summary>
        public static bool IsPointInsidePolygonOrLimit(DxfClasses.Vertex punct, Polyline2D contur)
        {
            // Only positions are used, so each segment is a straight line between vertices.
            var coordonate = contur.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            if (coordonate.Count < 3) return false;
            coordonate.Add(coordonate[0]);
            // Covers, unlike Contains, is also true for a point on the boundary.
            return Fabrica.CreatePolygon(coordonate.ToArray()).Covers(Fabrica.CreatePoint(new Coordinate(punct.X, punct.Y)));
        }

        /// <summary>Punctul e în poligon sau pe limita lui.</summary>
        public static bool IsPointInsideNtsPolygon(double x, double y, Geometry poligon)
            => poligon.Covers(Fabrica.CreatePoint(new Coordinate(x, y)));

        /// <summary>Poligonul conturului (null sub trei vârfuri).</summary>
        private static Polygon Poligon(Polyline2D contur)
        {
            var coordonate = contur.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            if (coordonate.Count < 3) return null;
            coordonate.Add(coordonate[0].Copy());
            return Fabrica.CreatePolygon(coordonate.ToArray());
        }

        /// <summary>Taie parcela cu liniile date; întoarce bucățile din interiorul ei.</summary>
        public static List<Polygon> SplitPolygonByLines(Polyline2D parcela, List<Polyline2D> linii)
        {
            var poligon = Poligon(parcela);
            if (poligon == null) return new List<Polygon>();
            // The parcel's own boundary joins the cutting lines so the faces close along it.
            var muchii = new List<Geometry> { poligon.ExteriorRing };
            foreach (var linie in linii.Where(l => l.Vertexes.Count >= 2))
                muchii.Add(Fabrica.CreateLineString(linie.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToArray()));
            // Unirea nodează liniile la intersecții, ca poligonizarea să vadă fiecare tăietură.
            var retea = Fabrica.BuildGeometry(muchii).Union();
            // After noding, a line running from edge to edge closes two faces. A line that stops
            // inside leaves only dangles, which polygonizing drops.
            var poligonizare = new Polygonizer();
            poligonizare.Add(retea);
            // Faces outside the parcel, formed where cutting lines cross each other beyond it, are
            // dropped by testing an interior point of each face.
            return poligonizare.GetPolygons().OfType<Polygon>()
                .Where(p => poligon.Covers(p.InteriorPoint))
                .ToList();
        }

        /// <summary>Scrie textul în interiorul conturului.</summary>
        public static void AddTextToPolyline(Polyline2D contur, string text, DxfDocument dxf, Layer layer)
            => AddTextToPolyline(contur, new[] { text }, dxf, layer, AciColor.ByLayer, 2.0, 1.5);

        /// <summary>Scrie liniile de text una sub alta, centrate pe un punct din interiorul conturului.</summary>
        public static void AddTextToPolyline(Polyline2D contur, IEnumerable<string> linii, DxfDocument dxf, Layer layer, AciColor culoare, double inaltime, double interliniere)
        {
            var poligon = Poligon(contur);
            if (poligon == null) return;
            // An interior point lies inside even a concave shape, where the centroid may fall
            // outside.
            var punct = NetTopologySuite.Algorithm.InteriorPoint.GetInteriorCoord(poligon);
            var lista = linii.ToList();
            double pas = inaltime * interliniere;
            for (int i = 0; i < lista.Count; i++)
            {
                // Lines are centred vertically on that point: three lines with height 2 and
                // spacing 1.5 give a step of 3 and offsets +3, 0 and -3.
                double y = punct.Y + (lista.Count - 1) * pas / 2 - i * pas;
                var text = new Text(lista[i], new Vector3(punct.X, y, 0), inaltime) { Layer = layer, Alignment = TextAlignment.MiddleCenter };
                if (culoare != null) text.Color = culoare;
                dxf.Entities.Add(text);
            }
        }

        /// <summary>Scrie textul centrat pe punctul dat.</summary>
        public static void AddTextToPolylineAtPoint(Coordinate punct, string text, DxfDocument dxf, Layer layer)
            => dxf.Entities.Add(new Text(text, new Vector3(punct.X, punct.Y, 0), 2.0) { Layer = layer, Alignment = TextAlignment.MiddleCenter });

        /// <summary>
        /// Regiunea contururilor imbricate (regula par-impar: un contur din interiorul altuia e gol, unul din gol e iar plin);
        /// alături, nivelul de imbricare al fiecărui contur păstrat. Contururile sub <paramref name="toleranta"/> m² se ignoră.
        /// </summary>
        public static (Geometry, List<double>) BuildNestedRegion(List<Polyline2D> contururi, string nume, double toleranta)
        {
            // Self-intersecting rings are repaired with Buffer(0), and the list is sorted largest
            // first.
            var poligoane = contururi.Select(Poligon).Where(p => p != null && p.Area >= toleranta)
                .Select(p => p.IsValid ? (Geometry)p : p.Buffer(0))
                .OrderByDescending(p => p.Area).ToList();
            // Each level counts the other kept polygons that cover its interior point, in sorted
            // order rather than input order. An outer boundary, a hole inside it and an island
            // inside the hole give 0, 1 and 2.
            var nivele = poligoane.Select(p => (double)poligoane.Count(q => !ReferenceEquals(q, p) && q.Covers(p.InteriorPoint))).ToList();
            Geometry regiune = Fabrica.CreatePolygon();
            // Symmetric difference flips coverage each time: the outer minus the hole leaves a
            // ring, and adding the island fills its middle again.
            foreach (var p in poligoane)
                regiune = OverlayNGRobust.Overlay(regiune, p, SpatialFunction.SymDifference);
            return (regiune, nivele);
        }

        /// <summary>Aria comună a conturului cu regiunea.</summary>
        public static double IntersectionAreaWithRegion(Polyline2D contur, Geometry regiune, List<double> nivele)
        {
            var poligon = Poligon(contur);
            return poligon == null ? 0 : IntersectionAreaWithRegion(poligon, regiune, nivele);
        }

        /// <summary>Aria comună a geometriei cu regiunea.</summary>
        public static double IntersectionAreaWithRegion(Geometry geometrie, Geometry regiune, List<double> nivele)
        {
            if (regiune == null || regiune.IsEmpty) return 0;
            // An invalid shape is repaired with Buffer(0) so the overlay works on a valid polygon.
            var g = geometrie.IsValid ? geometrie : geometrie.Buffer(0);
            return OverlayNGRobust.Overlay(g, regiune, SpatialFunction.Intersection).Area;
        }

        /// <summary>
        /// Lipește vârfurile apropiate (sub <paramref name="toleranta"/>) ale contururilor diferite în același punct; contururile
        /// blocate nu se mută, dar rămân ținte. Întoarce numărul de vârfuri mutate.
        /// </summary>
        public static int RunGeometryCorrection(List<Polyline2D> parcele, List<Polyline2D> aliP, double toleranta, HashSet<Polyline2D> blocate = null)
        {
            // Distinct stops a contour passed in both lists from being indexed twice.
            var toate = parcele.Concat(aliP).Distinct().ToList();
            // The tree stores each vertex as a point envelope at its position when the tree is
            // built.
            var index = new STRtree<(Polyline2D Contur, Polyline2DVertex Varf)>();
            foreach (var contur in toate)
                foreach (var varf in contur.Vertexes)
                    index.Insert(new Envelope(varf.Position.X, varf.Position.X, varf.Position.Y, varf.Position.Y), (contur, varf));
            index.Build();

            int mutate = 0;
            // Blocked contours are skipped as movers but stay in the index, so other contours
            // still snap onto them.
            foreach (var contur in toate.Where(c => blocate == null || !blocate.Contains(c)))
            {
                foreach (var varf in contur.Vertexes)
                {
                    var p = varf.Position;
                    var zona = new Envelope(p.X - toleranta, p.X + toleranta, p.Y - toleranta, p.Y + toleranta);
                    // The square query box is narrowed to true distance. Vertices of the same
                    // contour and already coincident ones are excluded, and the nearest remaining
                    // vertex wins.
                    var tinta = index.Query(zona)
                        .Where(c => !ReferenceEquals(c.Contur, contur))
                        .Select(c => (c.Varf, Dist: Distanta(c.Varf.Position, p)))
                        .Where(c => c.Dist > 0 && c.Dist <= toleranta)
                        .OrderBy(c => c.Dist)
                        .FirstOrDefault();
                    if (tinta.Varf == null) continue;
                    // Vertices move one at a time. With A at (0,0), B at (0.03,0) and toleranta
                    // 0.05, A moves onto B; B then finds A at distance 0 and stays, so the count
                    // is 1.
                    varf.Position = tinta.Varf.Position;
                    mutate++;
                }
            }
            return mutate;
        }

        private static double Distanta(Vector2 a, Vector2 b) => System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>Anunță parcelele cu geometrie invalidă și suprapunerile dintre parcele mai mari de <paramref name="toleranta"/> m².</summary>
        public static void RunGeometryValidation(List<Polyline2D> parcele, List<Text> numere, DxfDocument dxf, double toleranta)
        {
            // Contours with fewer than three vertices are left out of validation without a
            // message.
            var poligoane = parcele.Select(p => (Contur: p, Poligon: Poligon(p))).Where(p => p.Poligon != null).ToList();
            string Nume(Polyline2D p) => DxfLib.FindChild(p, numere).FirstOrDefault()?.Value ?? "(fără număr)";

            // The envelope search limits the overlap test to nearby pairs, and j > i checks each
            // pair once.
            var index = new STRtree<int>();
            for (int i = 0; i < poligoane.Count; i++) index.Insert(poligoane[i].Poligon.EnvelopeInternal, i);
            index.Build();

            for (int i = 0; i < poligoane.Count; i++)
            {
                var (contur, poligon) = poligoane[i];
                // An invalid parcel is reported once and left out of overlap tests on both sides.
                if (!poligon.IsValid)
                {
                    MessageManager.SendMessage($"Parcela {Nume(contur)}: geometrie invalidă (autointersecție)", Brushes.Red);
                    continue;
                }
                foreach (int j in index.Query(poligon.EnvelopeInternal).Where(j => j > i))
                {
                    if (!poligoane[j].Poligon.IsValid) continue;
                    double arie = OverlayNGRobust.Overlay(poligon, poligoane[j].Poligon, SpatialFunction.Intersection).Area;
                    // Overlaps equal to or below toleranta go unreported.
                    if (arie > toleranta)
                        MessageManager.SendMessage(string.Format(CultureInfo.InvariantCulture, "Suprapunere între parcelele {0} și {1}: {2:0.00} mp",
                            Nume(contur), Nume(poligoane[j].Contur), arie), Brushes.Red);
                }
            }
        }

        /// <summary>
        /// Validarea geometriilor, plus golurile dintre parcele și parcelele care trec de aliniament,
        /// peste <paramref name="toleranta"/> m².
        /// </summary>
        public static void RunFullValidation(List<Polyline2D> parcele, List<Text> numere, List<Polyline2D> aliP, List<Text> intravilan, DxfDocument dxf, double toleranta, double tolerantaAliniament)
        {
            RunGeometryValidation(parcele, numere, dxf, toleranta);

            // Only valid parcels join the union, so the gaps reported below come from valid
            // parcels alone.
            var valide = parcele.Select(Poligon).Where(p => p != null && p.IsValid).Cast<Geometry>().ToList();
            if (valide.Count == 0) return;
            // The union may be one polygon or several, so each part is examined.
            var unire = NetTopologySuite.Operation.Union.CascadedPolygonUnion.Union(valide);
            for (int i = 0; i < unire.NumGeometries; i++)
            {
                if (unire.GetGeometryN(i) is not Polygon bucata) continue;
                // A hole in the union is an area enclosed by parcels but covered by none. Gaps
                // open to the outer edge are not holes and go unreported.
                foreach (var gol in bucata.Holes)
                {
                    var poligonGol = Fabrica.CreatePolygon(gol);
                    if (poligonGol.Area > toleranta)
                        MessageManager.SendMessage(string.Format(CultureInfo.InvariantCulture, "Gol între parcele lângă ({0:0.00}, {1:0.00}): {2:0.00} mp",
                            poligonGol.InteriorPoint.X, poligonGol.InteriorPoint.Y, poligonGol.Area), Brushes.Orange);
                }
            }

            foreach (var parcela in parcele)
            {
                var poligon = Poligon(parcela);
                if (poligon == null || !poligon.IsValid) continue;
                foreach (var aliniament in aliP.Select(Poligon).Where(a => a != null && a.IsValid))
                {
                    double arie = OverlayNGRobust.Overlay(poligon, aliniament, SpatialFunction.Intersection).Area;
                    // The larger tolerance applies: with toleranta 0.5 and tolerantaAliniament
                    // 1.0, only overlaps above 1.0 are reported.
                    if (arie > System.Math.Max(toleranta, tolerantaAliniament))
                        MessageManager.SendMessage(string.Format(CultureInfo.InvariantCulture, "Parcela {0} intră în aliniament: {1:0.00} mp",
                            DxfLib.FindChild(parcela, numere).FirstOrDefault()?.Value ?? "(fără număr)", arie), Brushes.Red);
                }
            }
        }
    }
}
