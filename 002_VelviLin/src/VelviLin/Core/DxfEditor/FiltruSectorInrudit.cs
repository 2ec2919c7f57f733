using netDxf;
using netDxf.Entities;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Decide ce entități DXF se ascund: cele de pe layere fără rol sunt ascunse mereu.
    /// Când e configurat layerul imobilului (rol <c>MainParcelPolylineLayerName</c>),
    /// entitățile de pe celelalte layere cu rol rămân vizibile doar dacă toate punctele
    /// lor sunt în interiorul sau pe conturul unui poligon închis de pe acel layer.
    /// </summary>
    public static class FiltruSectorInrudit
    {
        /// <summary>
        /// Role key whose value names the parcel layer that defines the visible sector.
        /// </summary>
        public const string RolImobile = "MainParcelPolylineLayerName";
        // Toleranța pentru punctele aflate pe conturul poligonului.
        public const double TolerantaContur = 0.01;

        /// <summary>Întoarce entitățile care trebuie ascunse. Compararea numelor de
        /// layer nu ține cont de majuscule.</summary>
        public static HashSet<EntityObject> Ascunse(
            DxfDocument doc,
            IReadOnlyDictionary<string, string> roluri)
        {
            // Every layer named by any role, including the parcel layer itself, which stays always
            // visible.
            var numeDeMarcatEticheta = new HashSet<string>(
                roluri.Values.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()),
                StringComparer.OrdinalIgnoreCase);

            string? layerOrice = roluri.TryGetValue(RolImobile, out var valoare) && !string.IsNullOrWhiteSpace(valoare)
                ? valoare.Trim()
                : null;

            var index = new STRtree<Polyline2D>();
            int poliConturi = 0;
            if (layerOrice is not null)
            {
                foreach (var c in doc.Entities.Polylines2D)
                {
                    // Only closed polylines with at least three vertices can bound an area.
                    if (AcelasiNume(c.Layer?.Name, layerOrice) && c.IsClosed && c.Vertexes.Count >= 3)
                    {
                        index.Insert(Anvelopa(c.Vertexes.Select(v => v.Position)), c);
                        poliConturi++;
                    }
                }
                // Build is skipped for an empty tree; the later check on poliConturi keeps it from
                // being queried.
                if (poliConturi > 0)
                {
                    index.Build();
                }
            }

            // Reference equality, so entities that compare equal by value are still tracked
            // separately.
            var ascunse = new HashSet<EntityObject>(ReferenceEqualityComparer.Instance);

            foreach (var ent in Afisabile(doc))
            {
                string numeLayer = ent.Layer?.Name ?? "";

                if (!numeDeMarcatEticheta.Contains(numeLayer))
                {
                    ascunse.Add(ent);
                    continue;
                }

                // With no parcel layer configured, entities on role layers are never hidden.
                if (layerOrice is not null && !AcelasiNume(numeLayer, layerOrice))
                {
                    var pct = Puncte(ent);
                    // Entities with no known points are hidden, as is everything when no parcel
                    // contour exists.
                    if (poliConturi > 0 && pct.Count > 0 && pct.All(p => EsteInSector(p, index)))
                    {
                        continue;
                    }
                    ascunse.Add(ent);
                }
            }

            return ascunse;
        }

        /// <summary>Entitățile luate în considerare de filtru: polilinii 2D, texte,
        /// MText-uri, linii, puncte și inserții.</summary>
        public static IEnumerable<EntityObject> Afisabile(DxfDocument doc) =>
            doc.Entities.Polylines2D.Cast<EntityObject>()
                .Concat(doc.Entities.Texts)
                .Concat(doc.Entities.MTexts)
                .Concat(doc.Entities.Lines)
                .Concat(doc.Entities.Points)
                .Concat(doc.Entities.Inserts);

        /// <summary>
        /// Text, point and insert entities are tested by their insertion point only, not their full
        /// extent.
        /// </summary>
        private static List<Vector2> Puncte(EntityObject ent) => ent switch
        {
            Polyline2D p => p.Vertexes.Select(v => v.Position).ToList(),
            Line l => [new Vector2(l.StartPoint.X, l.StartPoint.Y), new Vector2(l.EndPoint.X, l.EndPoint.Y)],
            Text t => [new Vector2(t.Position.X, t.Position.Y)],
            MText mt => [new Vector2(mt.Position.X, mt.Position.Y)],
            netDxf.Entities.Point pt => [new Vector2(pt.Position.X, pt.Position.Y)],
            Insert ins => [new Vector2(ins.Position.X, ins.Position.Y)],
            _ => [],
        };

        private static bool EsteInSector(Vector2 p, STRtree<Polyline2D> index)
        {
            // The search box is grown by the tolerance so contours that a point lies just outside
            // are still found.
            var env = new Envelope(p.X, p.X, p.Y, p.Y);
            env.ExpandBy(TolerantaContur);
            return index.Query(env).Any(cnt => EsteInContur(cnt, p));
        }

        /// <summary>Punctul e considerat inclus dacă e la cel mult
        /// <see cref="TolerantaContur"/> de o muchie a conturului sau dacă e în interiorul lui.</summary>
        private static bool EsteInContur(Polyline2D p, Vector2 v)
        {
            var verts = p.Vertexes;
            for (int i = 0; i < verts.Count; i++)
            {
                var a = verts[i].Position;
                // Modulo closes the ring: the last vertex joins back to the first.
                var b = verts[(i + 1) % verts.Count].Position;
                if (DistantaLaSegment(v, a, b) <= TolerantaContur)
                {
                    return true;
                }
            }
            return DxfEditorViewModel.IsPointInsideClosedPolyline(p, v.X, v.Y);
        }

        private static double DistantaLaSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            // Projection parameter clamped to the segment; a zero-length segment uses point a. For
            // example, a=(0,0), b=(10,0), p=(5,3) gives t=0.5 and distance 3.
            double t = len2 < 1e-18 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2, 0, 1);
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        private static Envelope Anvelopa(IEnumerable<Vector2> pcts)
        {
            var env = new Envelope();
            foreach (var p in pcts)
            {
                env.ExpandToInclude(p.X, p.Y);
            }
            return env;
        }

        private static bool AcelasiNume(string? a, string? b) =>
            string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
