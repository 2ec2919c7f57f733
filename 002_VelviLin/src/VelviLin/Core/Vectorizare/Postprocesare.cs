using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Simplify;
using System.Windows;
using Point = System.Windows.Point;

namespace VelviLin.Core.Vectorizare;

/// <summary>
/// Postprocesarea poligoanelor vectorizate. Valideaza
/// geometria, reconstituie pastrand vecinatatile si netezeste conservator.
/// </summary>
public static class Postprocesare
{
    /// <summary>
    /// One shared factory with default precision and SRID; ConversieInvalid and
    /// ExtrageGoluriInterne both build polygons through it.
    /// </summary>
    private static readonly GeometryFactory Fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();

    /// <summary>
    /// Aplica postprocesarea conform optiunilor date. Returneaza contururile
    /// rezultate si raportul privind eliminarile, reparatiile, desfacerile,
    /// golurile inchise si varfurile eliminate.
    /// </summary>
    public static RezultatPostprocesare Curata(
        IReadOnlyList<List<Point>> contururi,
        OptiuniPostprocesare? optiuni = null)
    {
        // A null argument falls back to default options, so every threshold below has a value.
        optiuni ??= new OptiuniPostprocesare();
        var rezultat = new RezultatPostprocesare();

        var poligoane = new List<List<Point>>();
        foreach (var cont in contururi)
        {
            // Counted before any rejection, so VarfuriInainte also includes the vertices of
            // discarded contours.
            rezultat.VarfuriInainte += cont.Count;
            // Null for fewer than three distinct vertices or a ring the factory refuses; such a
            // contour counts as discarded.
            var poligon = ConversieInvalid(cont);
            if (poligon is null) { rezultat.Aruncate++; continue; }

            // (3) reparatia autointersectiilor.
            var piese = optiuni.ReparaAutointersectii
                ? Repara(poligon, ref rezultat)
                : new List<Polygon> { poligon };

            // (6) desparte scurgerile-pod in bucati distincte.
            if (optiuni.DesparteScurgerile)
                piese = piese.SelectMany(p => Desface(p, optiuni, rezultat)).ToList();

            // A repair that fails yields an empty list, so the contour disappears here without
            // being counted in Aruncate.
            foreach (var p in piese)
            {
                // (4) poligoanele sub aria minima sunt eliminate.
                if (p.Area < optiuni.AriaMinima) { rezultat.Aruncate++; continue; }
                // (8) simplificare topologica conservatoare.
                var simplificat = Simplifica(p, optiuni.TolerantaSimplificare);
                // Simplifica never returns null as written, so this branch never counts anything.
                if (simplificat is null) { rezultat.Aruncate++; continue; }
                // (9) prioritatea colturilor reale + (10) generalizare.
                var pasi = EliminaIntermediare(simplificat, optiuni.UnghiMinimColt, rezultat);
                // EliminaIntermediare stops at three vertices, so this only catches lists that
                // came in shorter.
                if (pasi.Count < 3) { rezultat.Aruncate++; continue; }
                pasi = Generalizeaza(pasi, optiuni.PragGeneralizare, rezultat);
                // Generalizeaza also stops at three vertices or returns its input, so this is a
                // second guard of the same rule.
                if (pasi.Count < 3) { rezultat.Aruncate++; continue; }
                // Stored as open rings, first vertex not repeated at the end.
                poligoane.Add(pasi);
            }
        }

        // (5) inchideri de goluri microscopice -- realizate vectorial, pe reteaua
        // poligoanelor deja formate.
        if (optiuni.LatimeMaximaGol > 0)
            poligoane = InchideGoluri(poligoane, optiuni, rezultat);

        // VarfuriDupa is counted after gap closing, so absorbed gaps can change the count relative
        // to the per-piece output.
        foreach (var p in poligoane)
        {
            rezultat.Contururi.Add(p);
            rezultat.VarfuriDupa += p.Count;
        }

        return rezultat;
    }

    // ---------------------------------------------------------------------
    // Geometrie: construire, validare, reparare, conversie.
    // ---------------------------------------------------------------------

    /// <summary>Construieste un poligon NTS inchis din colturile date.</summary>
    private static Polygon? ConversieInvalid(List<Point> cont)
    {
        // Three distinct points is the least for a closed ring of four coordinates.
        if (cont is null || cont.Count < 3) return null;
        var coords = cont.Select(p => new Coordinate(p.X, p.Y)).ToList();
        // Deduplica varfurile consecutive prea apropiate (sub 1 nanometru
        // nu poate exista in coordonate reale).
        for (int k = coords.Count - 1; k > 0; k--)
            if (coords[k].Distance(coords[k - 1]) < 1e-9) coords.RemoveAt(k);
        // Removing near-duplicates can shrink the list under three, e.g. a triangle with two
        // coincident corners.
        if (coords.Count < 3) return null;
        // Closes the ring only when the input is open; an already closed input is not closed
        // twice.
        if (coords[0].Distance(coords[coords.Count - 1]) > 1e-9)
            coords.Add(coords[0].Copy());
        // A closed ring of one repeated point and one other has three coordinates, which the
        // factory would reject.
        if (coords.Count < 4) return null;
        try
        {
            // Construction does not check validity; self-intersecting rings pass and are handled
            // by Repara.
            return Fabrica.CreatePolygon(coords.ToArray());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Repara poligonul invalid prin Buffer(0) si il descompune in piesele
    /// poligonale rezultate. Un poligon valid este returnat neschimbat.
    /// La esec se returneaza o lista goala.
    /// </summary>
    private static List<Polygon> Repara(Polygon poligon, ref RezultatPostprocesare rezultat)
    {
        // A valid polygon is not counted as repaired.
        if (poligon.IsValid) return new List<Polygon> { poligon };
        // Counted even when the buffer below throws and the polygon is lost.
        rezultat.Reparate++;
        try
        {
            // Buffer(0) can split a bow-tie into several polygons or drop a lobe with opposite
            // orientation.
            return Descompune(poligon.Buffer(0));
        }
        catch
        {
            return new List<Polygon>();
        }
    }

    /// <summary>
    /// Desparte un poligon legat printr-un gat ingust: erodeaza cu jumatate
    /// din latimea gatului si, daca raman cel putin doua piese peste aria
    /// minima, le rediliata in limitele poligonului original. Altfel
    /// poligonul ramane intact.
    /// </summary>
    private static List<Polygon> Desface(Polygon poligon, OptiuniPostprocesare optiuni,
                                         RezultatPostprocesare rezultat)
    {
        double raza = optiuni.LatimeGat / 2.0;
        // A zero or negative neck width turns splitting off.
        if (raza <= 0) return new List<Polygon> { poligon };
        try
        {
            // Erosion by half the neck width cuts necks narrower than LatimeGat; e.g. LatimeGat 2
            // erodes by 1 and severs a 1.8 wide neck.
            var pieseErodate = Descompune(poligon.Buffer(-raza)).Where(p => p.Area >= optiuni.AriaMinima).ToList();
            if (pieseErodate.Count < 2)
                return new List<Polygon> { poligon };

            // Fiecare piesa erodata se rediliata putin peste raza si se
            // decupeaza la poligonul original, ca sa nu depaseasca conturul.
            var piese = new List<Polygon>();
            foreach (var eliberata in pieseErodate)
            {
                // Dilating by 1.1 times the radius slightly overshoots what erosion removed, so
                // pieces reach back to the neck; clipping to the original keeps them inside the
                // outline.
                var extinsa = eliberata.Buffer(raza * 1.1).Intersection(poligon);
                piese.AddRange(Descompune(extinsa).Where(p => p.Area >= optiuni.AriaMinima));
            }
            // Dilated pieces can overlap, and small fragments are filtered out, so the split is
            // checked again.
            if (piese.Count < 2) return new List<Polygon> { poligon };

            rezultat.Desfacute++;
            rezultat.BucatiNoi += piese.Count;
            return piese;
        }
        catch
        {
            return new List<Polygon> { poligon };
        }
    }

    /// <summary>
    /// Keeps only non-empty polygons; lines and points from overlays are dropped.
    /// </summary>
    private static List<Polygon> Descompune(Geometry geometrie)
    {
        var piese = new List<Polygon>();
        for (int k = 0; k < geometrie.NumGeometries; k++)
            if (geometrie.GetGeometryN(k) is Polygon p && !p.IsEmpty)
                piese.Add(p);
        return piese;
    }

    private static Polygon? Simplifica(Polygon poligon, double tolerantaM)
    {
        // A non-positive tolerance skips simplification.
        if (tolerantaM <= 0) return poligon;
        try
        {
            var simplific = TopologyPreservingSimplifier.Simplify(poligon, tolerantaM);
            var pieseSimplificate = Descompune(simplific).OrderByDescending(p => p.Area).ToList();
            // Only the largest piece survives when simplification splits the polygon; smaller
            // pieces are dropped without counting.
            return pieseSimplificate.FirstOrDefault() ?? poligon;
        }
        catch
        {
            return poligon; // simplificarea esuata nu distruge conturul.
        }
    }

    // ---------------------------------------------------------------------
    // Inchidere de goluri interne microscopice.
    // ---------------------------------------------------------------------

    /// <summary>
    /// Inchide golurile inguste dintre poligoane, vectorial. Golurile sunt
    /// inelele interioare ale reuniunii tuturor poligoanelor; fiecare gol mai
    /// ingust decat latimea maxima este alipit poligonului vecin cu cel mai
    /// lung hotar comun. Golurile mai late raman deschise.
    /// </summary>
    private static List<List<Point>> InchideGoluri(
        List<List<Point>> contururi, OptiuniPostprocesare optiuni, RezultatPostprocesare rezultat)
    {
        // Poligoanele trebuie sa fie toate valide; altfel contururile raman
        // nemodificate.
        var poligoane = new List<Polygon>();
        foreach (var cont in contururi)
        {
            var p = ConversieInvalid(cont);
            if (p is not null && p.IsValid) poligoane.Add(p);
            else return contururi; // nepregatit; nu modifica
        }
        // Gaps between polygons need at least two neighbours to be enclosed.
        if (poligoane.Count < 2) return contururi;

        // Golurile sunt inelele interioare ale retelei reunite. Indexul spatial
        // limiteaza cautarea poligonului absorbant la vecinii apropiati.
        Geometry reteaua;
        // Holes in the union are areas fully surrounded by polygons; open gaps reaching the
        // outside are never closed.
        try { reteaua = UnaryUnionOp.Union(poligoane.Cast<Geometry>().ToList()); }
        catch { return contururi; }
        var noduri = ExtrageGoluriInterne(reteaua);
        if (noduri.Count == 0)
        {
            return contururi;
        }
        var spatiu = new STRtree<int>();
        for (int k = 0; k < poligoane.Count; k++)
            spatiu.Insert(poligoane[k].EnvelopeInternal, k);
        spatiu.Build();

        // Erosion by half the maximum width empties any gap narrower than LatimeMaximaGol, e.g. a
        // 0.8 wide strip with a limit of 1.
        double minimGol = optiuni.LatimeMaximaGol / 2.0;
        foreach (var gol in noduri)
        {
            try
            {
                // Un gol care supravietuieste eroziunii cu jumatate din
                // latimea maxima este prea lat si ramane deschis.
                if (!gol.Buffer(-minimGol).IsEmpty) { rezultat.GoluriLasate++; continue; }
            }
            catch { rezultat.GoluriLasate++; continue; }
            // Cautare indexata: absorbantul este vecinul cu cel mai lung
            // hotar comun cu golul.
            int absorbant = -1;
            double hotarMaxim = 0;
            var cautare = gol.EnvelopeInternal.Copy();
            // Expanding by the full gap width lets polygons that only touch the gap edge fall
            // inside the search box.
            cautare.ExpandBy(optiuni.LatimeMaximaGol);
            foreach (int indice in spatiu.Query(cautare))
            {
                try
                {
                    // Shared boundary length is the tie-breaker; neighbours touching only at a
                    // point give zero and are never chosen.
                    double l = poligoane[indice].Boundary.Intersection(gol.Boundary).Length;
                    if (l > hotarMaxim) { hotarMaxim = l; absorbant = indice; }
                }
                catch { }
            }
            if (absorbant < 0 || hotarMaxim <= 0) { rezultat.GoluriLasate++; continue; }
            // Golul se reuneste cu absorbantul; se pastreaza piesa cea mai mare.
            try
            {
                // Only the largest piece of the union is kept; an absorber changed by an earlier
                // gap is used for later ones.
                var alipit = Descompune(poligoane[absorbant].Union(gol)).OrderByDescending(p => p.Area).FirstOrDefault();
                if (alipit is null || !alipit.IsValid) { rezultat.GoluriLasate++; continue; }
                poligoane[absorbant] = alipit;
                rezultat.GoluriInchise++;
                rezultat.AriaGolurilor += gol.Area;
            }
            catch
            {
                rezultat.GoluriLasate++;
            }
        }

        // Holes inside polygons are discarded, since only the exterior ring is returned.
        return poligoane.Select(CoordonatePlanig).ToList();
    }

    /// <summary>
    /// Extrage inelele interne ale poligoanelor drept Polygon-uri fara gol,
    /// pentru a fi testate ca goluri si supuse absorbtiei.
    /// </summary>
    private static List<Polygon> ExtrageGoluriInterne(Geometry geometrie)
    {
        var rezultat = new List<Polygon>();
        for (int k = 0; k < geometrie.NumGeometries; k++)
        {
            if (geometrie.GetGeometryN(k) is not Polygon p) continue;
            for (int h = 0; h < p.NumInteriorRings; h++)
            {
                try
                {
                    var inel = p.GetInteriorRingN(h);
                    rezultat.Add(Fabrica.CreatePolygon(inel.Coordinates));
                }
                catch { }
            }
        }
        return rezultat;
    }

    /// <summary>
    /// Drops the closing coordinate so output rings are open like the input.
    /// </summary>
    private static List<Point> CoordonatePlanig(Polygon poligon)
    {
        var ext = poligon.ExteriorRing.Coordinates;
        return ext.Take(ext.Length - 1).Select(c => new Point(c.X, c.Y)).ToList();
    }

    // ---------------------------------------------------------------------
    // Generalizare cartografica conservatoare.
    // Eliminare prioritara a microcolturilor; niciodata sub trei colturi.
    // ---------------------------------------------------------------------

    /// <summary>
    /// Elimina pe rand varful cu cea mai mica arie a triunghiului format cu
    /// vecinii, cat timp aria e sub prag² si distanta fata de coarda vecinilor
    /// nu depaseste dublul pragului. Daca rezultatul nu e valid, se pastreaza
    /// varfurile initiale.
    /// </summary>
    private static List<Point> Generalizeaza(List<Point> varfuri, double pragM, RezultatPostprocesare rezultat)
    {
        // Triangles and non-positive thresholds are returned unchanged.
        if (pragM <= 0 || varfuri.Count <= 3) return varfuri;
        double prag2 = pragM * pragM;
        // Distanta maxima a varfului fata de coarda vecinilor.
        double unghiMaxLegatura = pragM * 2;
        var curent = new List<Point>(varfuri);
        while (curent.Count > 3)
        {
            int indiceMin = -1;
            double devMin = double.MaxValue;
            for (int k = 0; k < curent.Count; k++)
            {
                var p0 = curent[(k - 1 + curent.Count) % curent.Count];
                var p1 = curent[k];
                var p2 = curent[(k + 1) % curent.Count];
                // Half the absolute cross product is the triangle area; e.g. (0,0),(1,0),(0,1)
                // gives 0.5.
                double area = Math.Abs((p1.X - p0.X) * (p2.Y - p0.Y) - (p2.X - p0.X) * (p1.Y - p0.Y)) / 2.0;
                // se cauta varful cu aria minima.
                if (area >= devMin) continue;
                // un colt clar distinct (suprafata > prag²) este protejat ferm.
                if (area > prag2) continue;
                double dist = DistantaLaPunct(p1, p0, p2);
                if (dist > unghiMaxLegatura) continue;
                devMin = area;
                indiceMin = k;
            }
            // Stops once every remaining vertex is a protected corner.
            if (indiceMin < 0) break;
            curent.RemoveAt(indiceMin);
            // Counted even if the result is later rejected as invalid and the input returned.
            rezultat.VarfuriGeneralizate++;
        }
        // Poligonul generalizat trebuie sa ramana valid.
        if (!EstePoligonValid(curent))
            return varfuri;
        return curent;
    }

    private static double DistantaLaPunct(Point p, Point a, Point b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double l = Math.Sqrt(dx * dx + dy * dy);
        // When both neighbours coincide, the point distance stands in for the distance to the
        // chord.
        if (l < 1e-9) return Math.Sqrt((p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y));
        return Math.Abs((p.X - a.X) * dy - (p.Y - a.Y) * dx) / l;
    }

    private static bool EstePoligonValid(List<Point> pasi)
    {
        var poligon = ConversieInvalid(pasi);
        return poligon is not null && poligon.IsValid;
    }

    /// <summary>
    /// Elimina progresiv varfurile duplicate si tepii mai ascutiti decat
    /// unghiul minim dat (in grade).
    /// </summary>
    private static List<Point> EliminaIntermediare(Polygon poligon, double unghiMinimGrade,
        RezultatPostprocesare rezultat)
    {
        var ext = poligon.ExteriorRing.Coordinates;
        var pasi = ext.Take(ext.Length - 1).Select(c => new Point(c.X, c.Y)).ToList();
        if (unghiMinimGrade <= 0) return pasi;
        // Angle converted to a cosine threshold; e.g. 15 degrees gives about 0.966, so tips
        // sharper than 15 degrees are removed.
        double cos = Math.Cos(unghiMinimGrade * Math.PI / 180.0);
        bool modificat = true;
        // Repeats passes because removing a spike can sharpen the angle at its neighbours.
        while (modificat && pasi.Count > 3)
        {
            modificat = false;
            for (int k = 0; k < pasi.Count && pasi.Count > 3; k++)
            {
                var a = pasi[(k - 1 + pasi.Count) % pasi.Count];
                var b = pasi[k];
                var c = pasi[(k + 1) % pasi.Count];
                double ux = a.X - b.X, uy = a.Y - b.Y, vx = c.X - b.X, vy = c.Y - b.Y;
                double la = Math.Sqrt(ux * ux + uy * uy), lc = Math.Sqrt(vx * vx + vy * vy);
                // Zero-length edges have no angle, so the duplicate vertex is removed without
                // counting it as a spike.
                if (la < 1e-9 || lc < 1e-9)
                {
                    pasi.RemoveAt(k);
                    modificat = true;
                    // Stepping back rechecks the new vertex at this index whose neighbour changed.
                    k--;
                    continue;
                }
                double cosTeta = (ux * vx + uy * vy) / (la * lc);
                if (cosTeta >= cos)
                {
                    pasi.RemoveAt(k);
                    rezultat.TepiTaiati++;
                    modificat = true;
                    k--;
                }
            }
        }
        return pasi;
    }
}
