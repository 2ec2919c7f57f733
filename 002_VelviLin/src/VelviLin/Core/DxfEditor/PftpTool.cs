/*
 * Writes the PFTP component labels onto property polygons of a DXF document by distributing the
 * area of named cultivable pieces among those properties. Calculeaza runs a fixed sequence: read
 * properties and sources, compute the exact overlap areas once, derive each source's budget and
 * neighbours from them, build the admissible (source, property) pairs, then pass sources, targets
 * and pairs to RepartitieSuprafete.Ruleaza. Sources and properties are referred to by their
 * position in the lists read at the start, so those lists must keep their order once the overlap
 * dictionary exists. New texts, the old texts to replace and any newly created layer are collected
 * in the RezultatPftp report rather than written into the document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VelviLin.Core.Repartitie;
using NetTopologySuite;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Text = netDxf.Entities.Text;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Plasează în DXF textele componentei PFTP pe imobile. Imobilele sunt poliliniile închise de pe
    /// layer-ul ales; sursele sunt poliliniile vectorizate, grupate după textul din interiorul lor.
    /// Suprafețele se repartizează prin RepartitieSuprafete, iar pe fiecare imobil se scrie lista
    /// surselor care contribuie; textele vechi din interiorul imobilelor se marchează pentru înlocuire.
    /// </summary>
    public static class PftpTool
    {
        /// <summary>Layer-ul în care se plasează textul componentei.</summary>
        public static string NumeLayer(ComponentaPftp componenta) => componenta switch
        {
            ComponentaPftp.ParcelaFunciara => baa.cal.aiC(),
            ComponentaPftp.Tarla => baa.cal.aic(),
            _ => baa.cal.aiD(),
        };

        /// <summary>
        /// Display name of the component, using the same three-way mapping as NumeLayer; any value
        /// other than ParcelaFunciara and Tarla takes the default branch.
        /// </summary>
        public static string NumeComponenta(ComponentaPftp componenta) => componenta switch
        {
            ComponentaPftp.ParcelaFunciara => baa.cal.aid(),
            ComponentaPftp.Tarla => baa.cal.aiE(),
            _ => baa.cal.aie(),
        };

        /// <summary>Decalajul vertical al textului (în înălțimi de text), după componentă, ca rândurile să nu se suprapună.</summary>
        private static double DecalajRand(ComponentaPftp componenta) => componenta switch
        {
            ComponentaPftp.ParcelaFunciara => 0.0,
            ComponentaPftp.Tarla => -1.6,
            _ => -3.2,
        };

        // === apel ===

        public static RezultatPftp Calculeaza(DxfDocument document, OptiuniPftp optiuni)
        {
            // The timer covers the whole run, including the early return when one side is empty.
            Stopwatch sw = Stopwatch.StartNew();
            // Componenta is nullable; a null value is treated as the enum's zero value, here and
            // in every later GetValueOrDefault call.
            RezultatPftp r = new RezultatPftp { NumeLayer = NumeLayer(optiuni.Componenta.GetValueOrDefault()) };

            // 1. imobilele = poligoane închise, în ordinea din desen
            List<ImobilPftp> imobile = CitesteImobile(document, optiuni, r);
            // 2. sursele = bucățile cultivabile, cu numele luat din textul de pe ele
            List<SursaPftp> surse = CitesteSurse(document, optiuni, r);

            // The counts are stored before the early exit so the report shows them even when
            // nothing is distributed.
            r.Imobile = imobile.Count;
            r.Surse = surse.Count;
            // Each missing side adds its own warning, so both warnings can appear in one run.
            if (imobile.Count == 0 || surse.Count == 0)
            {
                if (imobile.Count == 0) r.Avertismente.Add(baa.cal.aiF() + optiuni.LayerImobile + baa.cal.aif());
                if (surse.Count == 0) r.Avertismente.Add(baa.cal.aiG() + optiuni.LayerVectorizat + baa.cal.aig() + baa.cal.aiH() + optiuni.LayerTexte + baa.cal.aih());
                sw.Stop(); r.DurataMs = sw.ElapsedMilliseconds;
                return r;
            }

            // 3. suprapunerile exacte (calculate o singură dată)
            Dictionary<(int Sursa, int Tinta), double> suprapuneri = CalculeazaSuprapuneri(surse, imobile);
            // Budgets are derived from the overlaps and must follow them; CalculeazaVecini does
            // not use the overlaps but must run before ConstruiestePerechi, which reads each
            // source's Vecini.
            CalculeazaBugete(surse, suprapuneri, optiuni);
            CalculeazaVecini(surse, optiuni);                               // topologia de vecini

            // 4. pereche (sursă, imobil) admisă + distanța minimă
            List<Pereche> perechi = ConstruiestePerechi(surse, imobile, suprapuneri, optiuni);

            // 5. repartiția
            Rezultat rezultat = RepartitieSuprafete.Ruleaza(
                surse.Select(s => new Sursa { Id = s.Id, Buget = s.Buget, Rezerva = s.Rezerva, TrebuieFolosita = s.TrebuieFolosita }).ToList(),
                imobile.Select(imobil => new Tinta { Id = imobil.Nume, Cerere = imobil.Arie }).ToList(),
                perechi,
                new Optiuni
                {
                    MaximSurse = optiuni.MaximSurse,
                    MaximSurseLaNevoie = optiuni.MaximSurseLaNevoie,
                    PragListare = optiuni.PragListare,
                    PragSuprapunereReala = optiuni.PragListare,
                });

            // 6. plasarea textelor + rapoartele
            PlaseazaTexte(document, optiuni, imobile, surse, rezultat, r);
            r.RezervaTotala = rezultat.RezervaTotala;
            r.RezervaFolosita = rezultat.RezervaFolosita;
            r.Schimburi = rezultat.Schimburi;
            r.TinteLargite = rezultat.TinteLargite;
            r.SurseOrfane = rezultat.SurseOrfane.Count;
            // Counts distinct source indices across all contributions, so a source feeding three
            // properties counts once.
            r.SurseFolosite = rezultat.Tinte.SelectMany(t => t.Contributii).Select(c => c.Sursa).Distinct().Count();

            // SurseOrfane holds indices into surse; each warning reports the share of the source's
            // area that overlaps properties, e.g. SuprapunereTotala 30 of Arie 120 gives 0.25, and
            // a zero area gives 0 instead of dividing by zero.
            foreach (int ix in rezultat.SurseOrfane)
            {
                SursaPftp s = surse[ix];
                double frac = s.Arie > 0 ? s.SuprapunereTotala / s.Arie : 0;
                r.Avertismente.Add(baa.cal.aiI() + s.Id + baa.cal.aii() + frac.ToString(baa.cal.aiJ()) + baa.cal.aij() + baa.cal.aiK());
            }

            sw.Stop(); r.DurataMs = sw.ElapsedMilliseconds;
            return r;
        }

        // === pasi ===

        /// <summary>Imobilele = toate poliliniile închise de pe layer-ul ales; eticheta din textul înscris în
        /// interiorul lor (dacă există, se ia primul), altfel un nume numerotat.</summary>
        private static List<ImobilPftp> CitesteImobile(DxfDocument document, OptiuniPftp optiuni, RezultatPftp rezultat)
        {
            List<ImobilPftp> imobile = new List<ImobilPftp>();
            // An empty layer name yields no properties, which Calculeaza turns into a warning and
            // an early return.
            if (string.IsNullOrWhiteSpace(optiuni.LayerImobile)) return imobile;

            // Property labels are read only when an id layer is set; otherwise every property gets
            // a numbered name.
            List<(Coordinate Pozitie, string Valoare)> texte = string.IsNullOrWhiteSpace(optiuni.LayerIdImobile)
                ? new List<(Coordinate, string)>()
                : CitesteTexte(document, optiuni.LayerIdImobile);
            STRtree<(Coordinate Pozitie, string Valoare)> indexTexte = new STRtree<(Coordinate, string)>();
            foreach ((Coordinate Pozitie, string Valoare) text in texte) indexTexte.Insert(new Envelope(text.Pozitie), text);
            // The tree is built only when it holds texts; with no texts the label lookup below is
            // skipped, so the empty tree is never queried.
            if (texte.Count > 0) indexTexte.Build();
            GeometryFactory fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();

            // Counts only accepted polygons, so default names stay consecutive: the third valid
            // polygon gets number 3 even if invalid polylines came before it.
            int numar = 0;
            foreach (Polyline2D polilinie in document.Entities.Polylines2D)
            {
                if (!string.Equals(polilinie.Layer?.Name, optiuni.LayerImobile, StringComparison.OrdinalIgnoreCase)) continue;
                Polygon poligon = PoligonDin(polilinie);
                // Degenerate or unrepairable polylines are skipped without consuming a number.
                if (poligon == null || poligon.Area <= 0) continue;
                numar++;
                string nume = baa.cal.aGW() + numar;
                if (texte.Count > 0)
                {
                    // The envelope query is only a coarse filter; Covers confirms the text point
                    // lies inside or on the border, and the first covering text in query order
                    // wins.
                    foreach ((Coordinate Pozitie, string Valoare) text in indexTexte.Query(poligon.EnvelopeInternal))
                    {
                        if (poligon.Covers(fabrica.CreatePoint(text.Pozitie))) { nume = text.Valoare; break; }
                    }
                }
                // Arie comes from the possibly repaired polygon and becomes the property's demand
                // (Cerere) in the distribution.
                imobile.Add(new ImobilPftp { Polilinie = polilinie, Geometrie = poligon, Arie = poligon.Area, Nume = nume });
            }
            return imobile;
        }

        /// <summary>Bucățile cultivabile = toate poliliniile închise de pe layer-ul vectorizat; numele = textul
        /// din interior. Mai multe texte diferite = conflict (avertisment, bucata e ignorată). Bucățile cu
        /// același nume se reunesc într-o singură sursă.</summary>
        private static List<SursaPftp> CitesteSurse(DxfDocument document, OptiuniPftp optiuni, RezultatPftp rezultat)
        {
            List<SursaPftp> surse = new List<SursaPftp>();
            if (string.IsNullOrWhiteSpace(optiuni.LayerVectorizat)) return surse;

            // Without a separate text layer, names are read from the vectorized layer itself.
            string layerTexte = string.IsNullOrWhiteSpace(optiuni.LayerTexte) ? optiuni.LayerVectorizat : optiuni.LayerTexte;
            List<(Coordinate Pozitie, string Valoare)> texte = CitesteTexte(document, layerTexte);

            List<Polygon> poligoane = new List<Polygon>();
            foreach (Polyline2D polilinie in document.Entities.Polylines2D)
            {
                if (!string.Equals(polilinie.Layer?.Name, optiuni.LayerVectorizat, StringComparison.OrdinalIgnoreCase)) continue;
                Polygon poligon = PoligonDin(polilinie);
                if (poligon != null && poligon.Area > 0) poligoane.Add(poligon);
            }
            // Returning here also keeps the poligoane[0].Factory call below from running on an
            // empty list.
            if (poligoane.Count == 0) return surse;

            // index spațial peste poligoanele vectorizate; fiecare text merge în poligonul care îl acoperă
            STRtree<int> index = new STRtree<int>();
            for (int p = 0; p < poligoane.Count; p++) index.Insert(poligoane[p].EnvelopeInternal, p);
            index.Build();
            List<string>[] texteInPoligon = new List<string>[poligoane.Count];
            for (int p = 0; p < poligoane.Count; p++) texteInPoligon[p] = new List<string>();
            GeometryFactory fabrica = poligoane[0].Factory;
            foreach ((Coordinate Pozitie, string Valoare) text in texte)
            {
                Coordinate pozitie = text.Pozitie;
                string valoare = text.Valoare;
                Point punct = fabrica.CreatePoint(pozitie);
                // A text lying exactly on a shared edge is covered by both polygons and is added
                // to each of them.
                foreach (int p in index.Query(punct.EnvelopeInternal))
                    if (poligoane[p].Covers(punct)) texteInPoligon[p].Add(valoare);
            }

            // reunește bucățile pe nume — aria sursei e suma ariilor bucăților
            Dictionary<string, SursaPftp> dupaNume = new Dictionary<string, SursaPftp>(StringComparer.OrdinalIgnoreCase);
            for (int p = 0; p < poligoane.Count; p++)
            {
                if (texteInPoligon[p].Count == 0)
                {
                    rezultat.PoliliniiFaraText++;
                    continue;
                }
                // Names are trimmed and compared case-insensitively, so "A1" and "a1 " count as
                // one name; whitespace-only values leave the list empty.
                List<string> nume = texteInPoligon[p].Select(t => t.Trim()).Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (nume.Count == 0) { rezultat.PoliliniiFaraText++; continue; }
                // A polygon holding two or more distinct names is dropped entirely; the warning
                // shows at most four of the names.
                if (nume.Count > 1)
                {
                    rezultat.PoliliniiCuTexteMultiple++;
                    rezultat.Avertismente.Add(baa.cal.aik() + nume.Count + baa.cal.aiL() + string.Join(baa.cal.aQ(), nume.Take(4)) + baa.cal.ail());
                    continue;
                }
                string id = nume[0];
                // The case-insensitive dictionary merges pieces whose names differ only in case;
                // the spelling seen first becomes the source Id.
                if (!dupaNume.TryGetValue(id, out SursaPftp? sursa))
                {
                    sursa = new SursaPftp { Id = id };
                    dupaNume[id] = sursa;
                }
                // The axis is computed per piece and is later used by the long-side test when
                // finding neighbours.
                var axe = Axe(poligoane[p]);
                double axaX = axe.AxaX, axaY = axe.AxaY;
                bool lunguiata = axe.Lunguiata;
                sursa.Bucati.Add(new Bucata { Id = id, Geometrie = poligoane[p], AxaX = axaX, AxaY = axaY, Lunguiata = lunguiata });
                sursa.Arie += poligoane[p].Area;
            }

            // Sorting by Id fixes the source indices that the overlap keys, neighbour sets and
            // pairs all rely on.
            surse.AddRange(dupaNume.Values.OrderBy(s => s.Id, StringComparer.OrdinalIgnoreCase));
            return surse;
        }

        /// <summary>Toate textele (TEXT și MTEXT) de pe layer-ul indicat, cu poziția (X,Y) și valoarea.</summary>
        private static List<(Coordinate Pozitie, string Valoare)> CitesteTexte(DxfDocument document, string layer)
        {
            // Collects both TEXT and MTEXT; blank values are skipped, values are trimmed and only
            // X and Y of the position are kept.
            List<(Coordinate, string)> texte = new List<(Coordinate, string)>();
            foreach (Text text in document.Entities.Texts)
            {
                if (!string.Equals(text.Layer?.Name, layer, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(text.Value)) continue;
                texte.Add((new Coordinate(text.Position.X, text.Position.Y), text.Value.Trim()));
            }
            foreach (MText mtext in document.Entities.MTexts)
            {
                if (!string.Equals(mtext.Layer?.Name, layer, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(mtext.Value)) continue;
                texte.Add((new Coordinate(mtext.Position.X, mtext.Position.Y), mtext.Value.Trim()));
            }
            return texte;
        }

        // === geometrie ===

        /// <summary>Poligon din vârfurile poliliniei (punctele dublate se elimină, inelul se închide);
        /// un poligon invalid se repară, iar dintr-un multipoligon se păstrează partea cea mai mare.</summary>
        private static Polygon? PoligonDin(Polyline2D polilinie)
        {
            // Fewer than three vertices cannot enclose any area.
            if (polilinie?.Vertexes == null || polilinie.Vertexes.Count < 3) return null;

            GeometryFactory fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();
            List<Coordinate> coordonate = polilinie.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            // Walks backwards so RemoveAt does not shift items still to be visited; each vertex
            // within 1e-9 of its predecessor is dropped.
            for (int c = coordonate.Count - 1; c > 0; c--)
                if (coordonate[c].Distance(coordonate[c - 1]) < 1e-9) coordonate.RemoveAt(c);
            if (coordonate.Count < 3) return null;
            // Only vertex positions are read; the ring is closed with a copy of the first point
            // when the last one differs from it.
            if (coordonate[0].Distance(coordonate[coordonate.Count - 1]) > 1e-9) coordonate.Add(coordonate[0].Copy());
            // A closed ring needs at least four coordinates, a triangle plus its closing point.
            if (coordonate.Count < 4) return null;

            try
            {
                Polygon poligon = fabrica.CreatePolygon(coordonate.ToArray());
                if (poligon.IsValid) return poligon;
                // Buffer(0) rebuilds a self-intersecting ring as valid area; a figure-eight shape
                // becomes two lobes, and the larger lobe is kept while the other is discarded.
                Geometry reparat = poligon.Buffer(0);                 // repară auto-intersecțiile
                return reparat switch
                {
                    Polygon simplu => simplu,
                    MultiPolygon multi when multi.NumGeometries > 0 => Enumerable.Range(0, multi.NumGeometries).Select(n => (Polygon)multi.GetGeometryN(n)).OrderByDescending(parte => parte.Area).First(),
                    _ => null,
                };
            }
            catch { return null; }
        }

        /// <summary>Dreptunghiul minim înconjurător: direcția laturii lungi + dacă bucata e lunguiață
        /// (raport lung/scurt ≥ 1,3).</summary>
        private static (double AxaX, double AxaY, bool Lunguiata) Axe(Polygon poligon)
        {
            try
            {
                // Corners 0, 1 and 2 of the minimum rectangle give two adjacent sides, from which
                // the long and short side are taken.
                Coordinate[] colturi = new MinimumDiameter(poligon).GetMinimumRectangle().Coordinates;
                if (colturi.Length >= 4)
                {
                    double dx1 = colturi[1].X - colturi[0].X, dy1 = colturi[1].Y - colturi[0].Y;
                    double dx2 = colturi[2].X - colturi[1].X, dy2 = colturi[2].Y - colturi[1].Y;
                    double latura1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1), latura2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
                    double lung = Math.Max(latura1, latura2), scurt = Math.Min(latura1, latura2);
                    if (lung > 1e-9)
                    {
                        // The long side's direction is divided by its length to give a unit
                        // vector; sides 10 and 4 give ratio 2.5, so elongated, while sides 10 and
                        // 8 give 1.25, so not elongated.
                        double axaX = latura1 >= latura2 ? dx1 : dx2, axaY = latura1 >= latura2 ? dy1 : dy2;
                        bool lunguiata = scurt > 1e-9 && lung / scurt >= 1.3;
                        return (axaX / lung, axaY / lung, lunguiata);
                    }
                }
            }
            catch { }
            // A degenerate rectangle or a failure falls back to the X axis with the piece treated
            // as not elongated.
            return (1, 0, false);
        }

        /// <summary>Aria intersecției pe perechile (sursă, imobil) candidate, însumată pe bucățile sursei.</summary>
        private static Dictionary<(int Sursa, int Tinta), double> CalculeazaSuprapuneri(List<SursaPftp> surse, List<ImobilPftp> imobile)
        {
            // Keys are (source index, property index); only positive areas are stored, so a
            // missing key means the pair does not overlap.
            Dictionary<(int, int), double> suprapuneri = new Dictionary<(int, int), double>();
            STRtree<int> index = new STRtree<int>();
            for (int t = 0; t < imobile.Count; t++) index.Insert(imobile[t].Geometrie.EnvelopeInternal, t);
            index.Build();
            for (int s = 0; s < surse.Count; s++)
            {
                foreach (Bucata bucata in surse[s].Bucati)
                    foreach (int t in index.Query(bucata.Geometrie.EnvelopeInternal))
                    {
                        double arie = ArieIntersectie(bucata.Geometrie, imobile[t].Geometrie);
                        if (arie <= 0) continue;
                        // A missing key leaves existenta at 0, so the areas of several pieces of
                        // the same source add up on one key.
                        suprapuneri.TryGetValue((s, t), out double existenta);
                        suprapuneri[(s, t)] = existenta + arie;
                    }
            }
            return suprapuneri;
        }

        private static double ArieIntersectie(Geometry prima, Geometry aDoua)
        {
            try
            {
                // The envelope test skips the costly intersection for boxes that do not touch.
                if (!prima.EnvelopeInternal.Intersects(aDoua.EnvelopeInternal)) return 0;
                return prima.Intersection(aDoua).Area;
            }
            catch
            {
                // On failure the intersection is retried on Buffer(0)-cleaned copies; if that also
                // fails the pair counts as not overlapping.
                try { return prima.Buffer(0).Intersection(aDoua.Buffer(0)).Area; }
                catch { return 0; }
            }
        }

        /// <summary>Bugetul fiecărei surse = suprapunerea totală (plafonată la aria ei); rezerva = marja peste buget;
        /// sursa trebuie folosită dacă suprapunerea atinge pragul din aria ei.</summary>
        private static void CalculeazaBugete(List<SursaPftp> surse, Dictionary<(int Sursa, int Tinta), double> suprapuneri, OptiuniPftp optiuni)
        {
            double[] totaluri = new double[surse.Count];
            foreach (KeyValuePair<(int Sursa, int Tinta), double> suprapunere in suprapuneri)
            {
                totaluri[suprapunere.Key.Sursa] += suprapunere.Value;
            }
            for (int s = 0; s < surse.Count; s++)
            {
                // The cap matters when properties overlap each other: a source of area 100
                // overlapping two properties by 70 and 50 totals 120 and is capped to 100.
                surse[s].SuprapunereTotala = Math.Min(totaluri[s], surse[s].Arie);
                surse[s].Buget = surse[s].SuprapunereTotala;
                // With MarjaBuget 1.2 and a budget of 100 the reserve is 20; any MarjaBuget of 1
                // or less gives no reserve.
                surse[s].Rezerva = surse[s].SuprapunereTotala * Math.Max(0, optiuni.MarjaBuget - 1);
                // With PragFolosireObligatorie 0.8, a source overlapping 85 of its 100 units must
                // be used; a zero-area source never must.
                surse[s].TrebuieFolosita = surse[s].Arie > 0 && surse[s].SuprapunereTotala >= optiuni.PragFolosireObligatorie * surse[s].Arie;
            }
        }

        /// <summary>Vecinii unei surse: sursele ale căror bucăți ating conturul îngroșat cu toleranța pe o lungime
        /// suficientă; la bucățile lunguiețe se poate cere ca atingerea să fie pe latura lungă.</summary>
        private static void CalculeazaVecini(List<SursaPftp> surse, OptiuniPftp optiuni)
        {
            (double toleranta, List<(int, Bucata)> bucati, Dictionary<int, Geometry> contururiIngrosate) stare = default;
            // The tolerance is never below 0.01, and the minimum shared length follows from it:
            // tolerance 0.1 gives 0.5, tolerance 1 gives 2.
            stare.toleranta = Math.Max(0.01, optiuni.TolerantaVecinatate);
            double lungimeMinima = Math.Max(2 * stare.toleranta, 0.5);              // muchie comună ≥ 2× toleranța (minim 0,5)
            stare.bucati = new List<(int, Bucata)>();
            for (int s = 0; s < surse.Count; s++)
                foreach (Bucata bucata in surse[s].Bucati) stare.bucati.Add((s, bucata));

            // Envelopes are widened by the tolerance so pieces separated by a gap up to that width
            // are still found as candidates.
            STRtree<int> index = new STRtree<int>();
            for (int b = 0; b < stare.bucati.Count; b++)
            {
                Envelope env = stare.bucati[b].Item2.Geometrie.EnvelopeInternal.Copy();
                env.ExpandBy(stare.toleranta);
                index.Insert(env, b);
            }
            index.Build();
            stare.contururiIngrosate = new Dictionary<int, Geometry>();  // memoizat pe indexul bucății

            for (int b = 0; b < stare.bucati.Count; b++)
            {
                Envelope env = stare.bucati[b].Item2.Geometrie.EnvelopeInternal.Copy();
                env.ExpandBy(stare.toleranta);
                foreach (int vecin in index.Query(env))
                {
                    // Skips the piece itself and other pieces of the same source, so a source is
                    // never its own neighbour.
                    if (vecin == b || stare.bucati[b].Item1 == stare.bucati[vecin].Item1) continue;
                    Geometry comuna;
                    // Intersecting the widened outline of one piece with the other piece's
                    // boundary leaves roughly their shared edge; geometry failures drop that
                    // candidate.
                    try { comuna = ConturIngrosat(b, ref stare).Intersection(stare.bucati[vecin].Item2.Geometrie.Boundary); }
                    catch { continue; }
                    if (comuna.IsEmpty || comuna.Length < lungimeMinima) continue;
                    // The long-side test is applied only when this piece is elongated and the
                    // option asks for it.
                    if (optiuni.DoarLaturiLungi && stare.bucati[b].Item2.Lunguiata && !EsteLaturaLunga(comuna, stare.bucati[b].Item2)) continue;
                    // Only this piece's source gains the neighbour here; the reverse entry depends
                    // on the pass over the other piece, with that piece's own outline and
                    // long-side test.
                    surse[stare.bucati[b].Item1].Vecini.Add(stare.bucati[vecin].Item1);
                }
            }
        }

        /// <summary>
        /// Each piece's widened outline is buffered once and cached by piece index, because the
        /// same piece is tested against many neighbours.
        /// </summary>
        private static Geometry ConturIngrosat(int index, ref (double toleranta, List<(int, Bucata)> bucati, Dictionary<int, Geometry> contururiIngrosate) stare)
        {
            if (!stare.contururiIngrosate.TryGetValue(index, out Geometry? contur))
            {
                contur = stare.bucati[index].Item2.Geometrie.Boundary.Buffer(stare.toleranta);
                stare.contururiIngrosate[index] = contur;
            }
            return contur;
        }

        /// <summary>Muchia comună e pe latura lungă dacă lungimea ei proiectată pe axa bucății depășește
        /// lungimea proiectată pe direcția transversală.</summary>
        private static bool EsteLaturaLunga(Geometry muchie, Bucata bucata)
        {
            // Sums, over every segment of every part, the absolute projections on the unit axis
            // and on its perpendicular; with axis (1,0), a segment (3,1) adds 3 longitudinally and
            // 1 transversely.
            double longitudinal = 0, transversal = 0;
            for (int n = 0; n < muchie.NumGeometries; n++)
            {
                Coordinate[] puncte = muchie.GetGeometryN(n).Coordinates;
                for (int p = 1; p < puncte.Length; p++)
                {
                    double dx = puncte[p].X - puncte[p - 1].X, dy = puncte[p].Y - puncte[p - 1].Y;
                    longitudinal += Math.Abs(dx * bucata.AxaX + dy * bucata.AxaY);
                    transversal += Math.Abs(-dx * bucata.AxaY + dy * bucata.AxaX);
                }
            }
            return longitudinal > transversal;
        }

        /// <summary>Perechile admise pentru fiecare imobil: sursele care îl suprapun, plus (opțional) vecinii sursei
        /// cu suprapunerea cea mai mare; pentru perechile fără suprapunere se dă distanța minimă.</summary>
        private static List<Pereche> ConstruiestePerechi(List<SursaPftp> surse, List<ImobilPftp> imobile, Dictionary<(int Sursa, int Tinta), double> suprapuneri, OptiuniPftp optiuni)
        {
            // Groups the overlaps by property index so each property sees the sources that cover
            // it.
            List<(int Sursa, double Suprapunere)>[] peImobil = new List<(int, double)>[imobile.Count];
            for (int t = 0; t < imobile.Count; t++) peImobil[t] = new List<(int, double)>();
            foreach (KeyValuePair<(int Sursa, int Tinta), double> suprapunere in suprapuneri)
            {
                (int Sursa, int Tinta) cheie = suprapunere.Key;
                peImobil[cheie.Tinta].Add((cheie.Sursa, suprapunere.Value));
            }

            List<Pereche> perechi = new List<Pereche>();
            for (int t = 0; t < imobile.Count; t++)
            {
                // A property with no overlapping source gets no pairs at all, even when neighbour
                // pairs are allowed.
                if (peImobil[t].Count == 0) continue;
                HashSet<int> candidate = new HashSet<int>(peImobil[t].Select(x => x.Sursa));
                if (optiuni.PermiteVeciniFaraSuprapunere)
                {
                    // The main source has the largest overlap, with ties going to the lower index;
                    // only its neighbours are added as extra candidates.
                    int principala = peImobil[t].OrderByDescending(x => x.Suprapunere).ThenBy(x => x.Sursa).First().Sursa;
                    foreach (int vecin in surse[principala].Vecini) candidate.Add(vecin);
                }
                // Candidates are ordered by index so the pair order is fixed regardless of HashSet
                // enumeration.
                foreach (int s in candidate.OrderBy(x => x))
                {
                    double suprapunere = suprapuneri.TryGetValue((s, t), out double valoare) ? valoare : 0;
                    // Overlapping pairs get distance 0; neighbour-only pairs get the smallest
                    // distance from any of the source's pieces.
                    perechi.Add(new Pereche { Sursa = s, Tinta = t, Suprapunere = suprapunere, Distanta = suprapunere > 0 ? 0 : DistantaMinima(surse[s], imobile[t].Geometrie) });
                }
            }
            return perechi;
        }

        /// <summary>Distanța minimă între bucățile sursei și geometria dată (0 dacă nu s-a putut calcula).</summary>
        private static double DistantaMinima(SursaPftp sursa, Geometry geometrie)
        {
            double minim = double.MaxValue;
            foreach (Bucata bucata in sursa.Bucati)
            {
                try { minim = Math.Min(minim, bucata.Geometrie.Distance(geometrie)); } catch { }
            }
            // If every distance calculation failed the result is 0, the same value as for touching
            // geometry.
            return minim != double.MaxValue ? minim : 0;
        }

        // === plasare ===

        private static void PlaseazaTexte(DxfDocument document, OptiuniPftp optiuni, List<ImobilPftp> imobile, List<SursaPftp> surse, Rezultat rezultat, RezultatPftp raport)
        {
            // The layer is resolved once and shared by all new texts.
            Layer layer = ObtineLayer(document, raport, optiuni.Componenta.GetValueOrDefault());
            double acoperit = 0, total = 0;
            foreach (RezultatTinta tinta in rezultat.Tinte)
            {
                // tinta.Tinta is a property index, in the order the properties were read.
                ImobilPftp imobil = imobile[tinta.Tinta];
                if (tinta.Contributii.Count == 0) continue;          // imobil fără contribuții
                // The label is the Ids of the contributing sources, in contribution order.
                string text = string.Join(baa.cal.aQ(), tinta.Contributii.Select(c => surse[c.Sursa].Id));
                // The report row is added even when no text position can be found below.
                raport.Randuri.Add(new RandPftp { Imobil = imobil.Nume, Arie = imobil.Arie, Lista = text, Acoperire = tinta.Fractie });

                Coordinate? origine = PunctText(imobil.Geometrie, optiuni);
                if (origine == null) continue;
                raport.TexteNoi.Add(new Text(text, new Vector3(origine.X, origine.Y, 0), optiuni.InaltimeText) { Layer = layer });
                raport.ImobileRezolvate++;
                // Coverage is weighted by area and counts only properties that received text: 100
                // at 0.9 plus 300 at 0.5 gives (90 + 150) / 400 = 0.6.
                acoperit += tinta.Fractie * imobil.Arie;
                total += imobil.Arie;
            }
            raport.AcoperireMedie = total > 0 ? acoperit / total : 0;

            // Old texts are looked for on the same layer name the new texts use.
            MarcheazaTexteVechi(document, raport.NumeLayer, imobile, raport);
        }

        /// <summary>Punctul în care se înscrie textul: un punct interior al imobilului (sau centroidul),
        /// decalat vertical după componentă, în înălțimi de text.</summary>
        private static Coordinate? PunctText(Polygon poligon, OptiuniPftp optiuni)
        {
            Coordinate? punct;
            // An interior point stays inside concave shapes; the centroid fallback can fall
            // outside them.
            try { punct = InteriorPoint.GetInteriorCoord(poligon); } catch { punct = poligon.Centroid?.Coordinate; }
            if (punct == null) return null;
            // The offset is in text heights: Tarla with height 2.5 places the text 1.6 × 2.5 = 4
            // units lower.
            return new Coordinate(punct.X, punct.Y + DecalajRand(optiuni.Componenta.GetValueOrDefault()) * optiuni.InaltimeText);
        }

        /// <summary>Textele vechi de pe layer-ul componentei aflate în interiorul unui imobil se marchează pentru înlocuire.</summary>
        private static void MarcheazaTexteVechi(DxfDocument document, string numeLayer, List<ImobilPftp> imobile, RezultatPftp raport)
        {
            STRtree<Polygon> index = new STRtree<Polygon>();
            // Every property is indexed, including those that received no new text.
            foreach (ImobilPftp imobil in imobile) index.Insert(imobil.Geometrie.EnvelopeInternal, imobil.Geometrie);
            index.Build();
            GeometryFactory fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();
            // Iterates over a snapshot list, and only TEXT entities are checked; each matching
            // text is recorded once thanks to the break, not removed here.
            foreach (Text text in document.Entities.Texts.ToList())
            {
                if (!string.Equals(text.Layer?.Name, numeLayer, StringComparison.OrdinalIgnoreCase)) continue;
                Point punct = fabrica.CreatePoint(new Coordinate(text.Position.X, text.Position.Y));
                foreach (Polygon poligon in index.Query(punct.EnvelopeInternal))
                    if (poligon.Covers(punct)) { raport.TexteInlocuite.Add(text); break; }
            }
        }

        private static Layer ObtineLayer(DxfDocument document, RezultatPftp raport, ComponentaPftp componenta)
        {
            // An existing layer is reused with its own colour.
            if (document.Layers.Contains(raport.NumeLayer)) return document.Layers[raport.NumeLayer];
            // A new layer gets a colour chosen by component and is recorded in LayerNou; it is not
            // added to the document here.
            Layer layer = new Layer(raport.NumeLayer) { Color = componenta switch
            {
                ComponentaPftp.ParcelaFunciara => new AciColor(255, 170, 60),
                ComponentaPftp.Tarla => new AciColor(120, 200, 255),
                _ => new AciColor(190, 150, 255),
            } };
            raport.LayerNou = layer;
            return layer;
        }

        /// <summary>
        /// One polygon of a source, with the unit direction of its long side and whether it is
        /// elongated.
        /// </summary>
        private sealed class Bucata
        {
            public Polygon Geometrie;
            public double AxaX;
            public double AxaY;
            public bool Lunguiata;
            public string Id = baa.cal.v();
        }

        /// <summary>
        /// All pieces sharing one name; Arie is the sum of the pieces, and Vecini holds indices of
        /// other sources in the sorted source list.
        /// </summary>
        private sealed class SursaPftp
        {
            public double Arie;
            public double Buget;
            public double SuprapunereTotala;
            public double Rezerva;
            public bool TrebuieFolosita;
            public string Id = baa.cal.v();
            public List<Bucata> Bucati = new List<Bucata>();
            public HashSet<int> Vecini = new HashSet<int>();
        }

        /// <summary>
        /// One closed polyline on the property layer, with its polygon, area and label.
        /// </summary>
        private sealed class ImobilPftp
        {
            public Polyline2D Polilinie;
            public Polygon Geometrie;
            public double Arie;
            public string Nume = baa.cal.v();
        }
    }
}
