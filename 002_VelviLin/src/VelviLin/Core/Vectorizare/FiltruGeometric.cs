using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using Point = System.Windows.Point;

namespace VelviLin.Core.Vectorizare;

/// <summary>
/// Pastreaza doar contururile care ating o referinta, in limita tolerantei; cele care
/// nu ating nicio referinta se arunca. Fara referinte utilizabile se pastreaza totul.
/// </summary>
public static class FiltruGeometric
{
    public static List<List<Point>> PastreazaCeleCareAting(
        IReadOnlyList<List<Point>> contururi,
        IReadOnlyList<List<Point>> referinte,
        double toleranta)
    {
        var pastrate = new List<List<Point>>();
        // No contours means nothing to keep, even when references exist.
        if (contururi.Count == 0)
            return pastrate;

        // References too short or degenerate to build a geometry are skipped.
        var referinta = referinte.Select(CaGeometrie).Where(a => a != null).Select(a => a!).ToList();
        if (referinta.Count == 0)
            return contururi.ToList();  // nimic cu care sa triem: pastram totul

        var index = new STRtree<Geometry>();
        foreach (var geom in referinta)
            index.Insert(geom.EnvelopeInternal, geom);
        index.Build();

        double toler = Math.Max(0, toleranta);
        foreach (var cale in contururi)
        {
            var geom = CaGeometrie(cale);     // poate fi o linie sau un poligon
            if (geom == null) continue;

            // The envelope is copied because expanding it in place would alter the geometry's own
            // cached box.
            var caseta = geom.EnvelopeInternal.Copy();
            caseta.ExpandBy(toler);

            bool atinge = false;
            // The tree only narrows candidates by box; the exact distance test decides.
            foreach (var vecin in index.Query(caseta))
            {
                try
                {
                    // A distance test that throws counts as no contact for that reference and the
                    // search goes on.
                    if (geom.Distance(vecin) <= toler) { atinge = true; break; }
                }
                catch { /* par degenerat: il sarim */ }
            }
            if (atinge)
                pastrate.Add(cale);
        }
        return pastrate;
    }

    private static Geometry? CaGeometrie(List<Point> conturLocal)
    {
        if (conturLocal == null || conturLocal.Count < 2)
            return null;
        var fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();
        var coords = conturLocal.Select(p => new Coordinate(p.X, p.Y)).ToList();

        // Punctele consecutive dublate se scot.
        for (int i = coords.Count - 1; i > 0; i--)
            if (coords[i].Distance(coords[i - 1]) < 1e-9)
                coords.RemoveAt(i);
        if (coords.Count < 2)
            return null;

        bool inchis = coords.Count >= 3 && coords.First().Distance(coords.Last()) < 1e-9;
        // Three or more open points are closed into a ring, so any such contour is treated as an
        // area unless that area comes out empty.
        if (!inchis && coords.Count >= 3)
        {
            coords.Add(coords[0].Copy());
            inchis = true;
        }

        try
        {
            // A ring needs four coordinates with the repeated first; fewer stays a line.
            if (inchis && coords.Count >= 4)
            {
                var poligon = fabrica.CreatePolygon(coords.ToArray());
                // Buffer(0) is the usual way to rebuild an invalid polygon, e.g. a self-crossing
                // one.
                var reparat = poligon.IsValid ? poligon : poligon.Buffer(0);
                return reparat.IsEmpty ? fabrica.CreateLineString(coords.ToArray()) : reparat;
            }
            return fabrica.CreateLineString(coords.ToArray());
        }
        catch
        {
            return null;
        }
    }
}
