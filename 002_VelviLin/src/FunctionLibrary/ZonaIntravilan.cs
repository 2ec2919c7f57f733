using netDxf;
using netDxf.Entities;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;

namespace FunctionLibrary;

/// <summary>
/// Zona construită din liniile unui strat DXF — reconstituire topologică a poligonului,
/// din care se calculează ce arie din orice contur cade în zonă.
/// </summary>
public sealed class ZonaIntravilan
{
    /// <summary>
    /// Distanța maximă dintre două capete de linie care se consideră același nod.
    /// </summary>
    public const double ToleranteCapete = 0.05;

    /// <summary>
    /// FabricaLucru snaps geometry to a 0.001 grid. This is the same step Rotund applies before the
    /// lines are built.
    /// </summary>
    private const double ScaraPrecizie = 1000.0;
    private const double ArieMinimaFata = 0.01; // 100 cm² — slivere rămase de lângă nod.

    private static readonly GeometryFactory FabricaLucru =
        NtsGeometryServices.Instance.CreateGeometryFactory(new PrecisionModel(ScaraPrecizie));

    /// <summary>
    /// Fabrica uses the default floating precision, for the final zone and for area tests.
    /// </summary>
    private static readonly GeometryFactory Fabrica = NtsGeometryServices.Instance.CreateGeometryFactory();

    /// <summary>
    /// Zona intravilan propriu-zisă: <b>toate ochiurile pline</b> purtate de liniile
    /// stratului.
    /// </summary>
    public Geometry Zona { get; }
    private readonly IPreparedGeometry _zonaPregatita;

    /// <summary>
    /// Ochiurile zonei, independente unele de altele.
    /// </summary>
    public int Trupuri => Zona.IsEmpty ? 0 : Zona.NumGeometries;

    /// <summary>Suprafața totală, toate ochiurile puse la un loc.</summary>
    public double Arie => Zona.Area;

    /// <summary>Informații despre ce s‑a găsit în strat — pentru raportare, nu pentru logică.</summary>
    public int LiniiCitite { get; private init; }
    public int LiniiInchise { get; private init; }
    public int LiniiDeschise { get; private init; }

    /// <summary>Fețele rezultate din poligonizare și câte dintre ele sunt goluri.</summary>
    public int Fete { get; private init; }
    public int Goluri { get; private init; }

    /// <summary>Bucățile de linie care nu închid niciun ochi (capete libere și punți).</summary>
    private IReadOnlyList<LineString> BucatiNeinchise { get; init; } = [];

    /// <summary>Noduri cu gradul 1 — capete care nu închid perimetrul.</summary>
    public IReadOnlyList<Coordinate> CapeteLibere { get; private init; } = [];

    /// <summary>Numărul entităților ignorate, pe tip.</summary>
    public IReadOnlyDictionary<string, int> EntitatiIgnorate { get; private init; } =
        new Dictionary<string, int>();

    /// <summary>
    /// Textele aflate în afara zonei, cu poziția lor.
    /// </summary>
    public IReadOnlyList<(string Text, Coordinate Punct)> TexteInAfara { get; private init; } = [];

    /// <summary>Numărul textelor aflate în zona intravilan.</summary>
    public int TexteInZona { get; private init; }

    private ZonaIntravilan(Geometry zona, IPreparedGeometry pregatita) { Zona = zona; _zonaPregatita = pregatita; }

    // ------------------------------------------------------------------ construire


    public static ZonaIntravilan DinDesen(DxfDocument desen)
    {
        // Null reads the lines from every layer of the drawing.
        var linii = LiniiDinDesen(desen, null);
        // Entitățile pe care zona nu le citește se numără pe tip.
        var ignorate = new Dictionary<string, int>();
        // These entity types are not read as zone outlines; they are only counted.
        Adaug(ignorate, SistemGeo.LN, desen.Entities.Arcs.Count());
        Adaug(ignorate, SistemGeo.Ln, desen.Entities.Circles.Count());
        Adaug(ignorate, SistemGeo.LO, desen.Entities.Splines.Count());
        Adaug(ignorate, SistemGeo.Lo, desen.Entities.Ellipses.Count());
        Adaug(ignorate, SistemGeo.LP, desen.Entities.Hatches.Count());
        var texte = desen.Entities.Texts.Select(d => (d.Value, d.Position.X, d.Position.Y))
            .Concat(desen.Entities.MTexts.Select(d => (d.PlainText(), d.Position.X, d.Position.Y)))
            .ToList();
        return DinLinii(linii, texte, ignorate);
    }

    /// <summary>
    /// Reface conturul stratului: șterge liniile care nu ating nicio bucată neînchisă și adaugă
    /// ochiurile zonei ca polilinii închise. Întoarce <c>true</c> dacă desenul s-a scris.
    /// </summary>
    public static bool ReparaLayer(DxfDocument desen, string layer)
    {
        bool Pe(EntityObject d) => d.Layer.Name == layer;
        // Repair only runs when the layer has open 2D polylines with at least two vertices, open
        // 3D polylines, or lines. A layer holding only closed polylines returns false here.
        var areLiniiDeschise = desen.Entities.Polylines2D.Any(d => Pe(d) && !d.IsClosed && d.Vertexes.Count >= 2) ||
            desen.Entities.Polylines3D.Any(d => Pe(d) && !d.IsClosed) ||
            desen.Entities.Lines.Any(Pe);
        if (!areLiniiDeschise) return false;
        var zona = DinLinii(LiniiDinDesen(desen, layer));
        if (zona.Zona.IsEmpty)
        {
            VelviLin.Helpers.MessageManager.SendMessage($"Layerul \"{layer}\" nu are nimic de reparat.", System.Windows.Media.Brushes.Orange);
            return false;
        }
        // Liniile stratului care nu ating nicio bucată neînchisă se șterg; celelalte rămân.
        var vechi = desen.Entities.Polylines2D.Cast<EntityObject>()
            .Concat(desen.Entities.Polylines3D).Concat(desen.Entities.Lines).Where(Pe).ToList();
        var goluriSterse = 0;
        foreach (var d in vechi)
            if (!AreDupaCe(d, zona.BucatiNeinchise)) { desen.Entities.Remove(d); goluriSterse++; }

        // Se adaugă conturul reconstituit, câte o polilinie închisă pe fiecare inel.
        var layerD = desen.Layers[layer];
        var noi = 0;
        for (var i = 0; i < zona.Zona.NumGeometries; i++)
        {
            if (zona.Zona.GetGeometryN(i) is not Polygon zonaFata || zonaFata.IsEmpty) continue;
            foreach (var inel in new[] { zonaFata.ExteriorRing }.Concat(zonaFata.InteriorRings))
            {
                // Inelul repetă primul punct la final; polilinia închisă nu are nevoie de el.
                var coordonate = inel.Coordinates.Take(inel.NumPoints - 1)
                    .Select(d => new Polyline2DVertex(d.X, d.Y));
                desen.Entities.Add(new Polyline2D(coordonate, true) { Layer = layerD });
                noi++;
            }
        }

        VelviLin.Helpers.MessageManager.SendMessage(
            $"Layerul \"{layer}\" a fost curățat: {goluriSterse} decupaje blocante șterse, {noi} linii noi.",
            System.Windows.Media.Brushes.Green);
        // Liniile rămase se raportează, nu se repară automat.
        var deschiseRamase = vechi.Count - goluriSterse;
        // Remaining lines exist only when unclosed pieces exist, so index 0 is present here.
        if (deschiseRamase > 0)
        {
            var cap = zona.BucatiNeinchise[0].GetCoordinateN(0);
            VelviLin.Helpers.MessageManager.SendMessage(
                $"Mai rămân {deschiseRamase} segmente deschise pe \"{layer}\" — conturul ar avea goluri la ele; " +
                $"lipește-le în centrul de rotație (ex. X={cap.X.ToString(SistemGeo.PrecizieXyz)}; Y={cap.Y.ToString(SistemGeo.PrecizieXyz)}).",
                System.Windows.Media.Brushes.Orange);
        }

        return true;
    }

    /// <summary>
    /// Verifică dacă entitatea trece pe lângă mijlocul primului segment al vreunei bucăți
    /// neînchise.
    /// </summary>
    private static bool AreDupaCe(EntityObject entitate, IReadOnlyList<LineString> taieri)
    {
        if (taieri.Count == 0) return false; // contur închis, nimic de decupat aici
        var (puncte, inchisa) = Coordonate(entitate);
        var coordonate = puncte.Select(p => new Coordinate(p.X, p.Y)).ToList();
        // A closed entity repeats its first point so its closing segment is included in the
        // distance test.
        if (inchisa && coordonate.Count > 2) coordonate.Add(coordonate[0].Copy());
        // An entity with fewer than two points is always kept.
        if (coordonate.Count < 2) return true;
        var linie = Fabrica.CreateLineString(coordonate.ToArray());
        return taieri.Any(d =>
        {
            var d0 = d.GetCoordinateN(0);
            var d1 = d.GetCoordinateN(1);
            // Only the midpoint of the first segment of each unclosed piece is tested, within
            // ToleranteCapete.
            return linie.IsWithinDistance(
                Fabrica.CreatePoint(new Coordinate((d0.X + d1.X) / 2, (d0.Y + d1.Y) / 2)),
                ToleranteCapete);
        });
    }

    // ==================================================================== liniile


    /// <summary>
    /// `layer` null = se iau liniile de pe toate straturile.
    /// </summary>
    private static List<(IReadOnlyList<(double X, double Y)> Coordinate, bool Inchisa)>
        LiniiDinDesen(DxfDocument desen, string? layer)
    {
        bool Pe(EntityObject d) => layer == null || d.Layer.Name == layer;
        return desen.Entities.Polylines2D.Cast<EntityObject>()
            .Concat(desen.Entities.Polylines3D).Concat(desen.Entities.Lines).Where(Pe)
            .Select(d => Coordonate(d)).ToList();
    }

    /// <summary>
    /// Puncte (x, y) ale unei entități ale căror coordonate cadastrale sunt în plan.
    /// Z se ignoră; arcele poliliniilor 2D se aproximează prin segmente.
    /// </summary>
    private static (IReadOnlyList<(double X, double Y)> Coordinate, bool Inchisa) Coordonate(EntityObject entitate) => entitate switch
    {
        Polyline2D p => (p.Vertexes.Any(d => Math.Abs(d.Bulge) > 1e-9)
                ? p.PolygonalVertexes(36, 1e-6, 1e-6).Select(d => (d.X, d.Y)).ToList()
                : p.Vertexes.Select(d => (d.Position.X, d.Position.Y)).ToList(),
            p.IsClosed),
        Polyline3D p => (p.Vertexes.Select(d => (d.X, d.Y)).ToList(), p.IsClosed),
        Line l => ([(l.StartPoint.X, l.StartPoint.Y), (l.EndPoint.X, l.EndPoint.Y)], false),
        _ => ([], false),
    };

    /// <summary>
    /// Construiește zona din linii: curăță coordonatele, sudează capetele apropiate,
    /// poligonizează și păstrează ochiurile care nu sunt goluri.
    /// </summary>
    public static ZonaIntravilan DinLinii(
        IEnumerable<(IReadOnlyList<(double X, double Y)> Coordinate, bool Inchisa)> linii,
        IEnumerable<(string Text, double X, double Y)>? texte = null,
        IReadOnlyDictionary<string, int>? entitatiIgnorate = null)
    {
        // 1) curăță coordonatele; liniile goale sau de un singur vertex nu țin loc la nimic
        var lanturi = new List<List<Coordinate>>();
        var lInch = 0; var lDesch = 0;
        foreach (var (coordonate, inchisa) in linii)
        {
            var lant = new List<Coordinate>();
            foreach (var (x, y) in coordonate)
            {
                // Points with NaN coordinates are skipped. Repeated consecutive points collapse
                // into one.
                if (double.IsNaN(x) || double.IsNaN(y)) continue;
                var c = new Coordinate(x, y);
                if (lant.Count == 0 || !lant[^1].Equals2D(c)) lant.Add(c);
            }
            // Chains with fewer than two usable points are not counted as read at all.
            if (lant.Count < 2) continue;

            // A chain of three or more points whose ends lie within ToleranteCapete counts as
            // closed even when the entity is not flagged closed. Two-point chains never count as
            // closed this way.
            var inchisaLaCapete = lant.Count > 2 && lant[0].Distance(lant[^1]) <= ToleranteCapete;
            // A chain flagged closed whose ends are still apart gets its first point repeated, so
            // the ring is closed explicitly. Two-point chains are left open.
            if (inchisa && !inchisaLaCapete && lant.Count > 2) lant.Add(lant[0].Copy()); // închide ring-ul
            if (inchisa || inchisaLaCapete) lInch++; else lDesch++;
            lanturi.Add(lant);
        }
        // 2) capetele apropiate se sudează în același nod
        SudeazaCapetele(lanturi);

        // 3) poligonize — un singur desen bun → exact perimetrul
        var segmente = lanturi.Select(d => d.Select(Rotund).ToList()).Select(EliminaRepetate)
            .Where(d => d.Count >= 2).Select(d => FabricaLucru.CreateLineString(d.ToArray())).ToArray();
        var fete = new List<Polygon>();
        IReadOnlyList<Coordinate> capete = [];
        IReadOnlyList<LineString> neinchise = [];
        if (segmente.Length > 0)
        {
            // Liniile oricum se suprapun cap la cap adesea — Union le fuzionează, apoi închid.
            var zona = FabricaLucru.CreateGeometryCollection(segmente).Union();
            var p = new Polygonizer(extractOnlyPolygonal: false);
            p.Add(zona);
            // Faces of 0.01 or less are dropped before the face/hole split, so they count neither
            // as faces nor as holes.
            fete.AddRange(p.GetPolygons().OfType<Polygon>().Where(d => d.Area > ArieMinimaFata));
            capete = CapeteCuGradUnu(zona);

            // Capetele libere și punțile rămân în afara oricărui ochi.
            neinchise = p.GetDangles().Concat(p.GetCutEdges()).OfType<LineString>()
                .Where(d => d.Length > ToleranteCapete).ToList();
        }

        var (fetePline, goluri) = ImparteFeteSiGoluri(fete);
        Geometry zonaInt = fetePline.Count == 0 ? Fabrica.CreateMultiPolygon()
            : Fabrica.CreateGeometry(CascadedPolygonUnion.Union(fetePline.Cast<Geometry>().ToList()));

        var pregatita = PreparedGeometryFactory.Prepare(zonaInt);
        var texteInZona = 0;
        var texteAfara = new List<(string Text, Coordinate Punct)>();
        // Blank texts are counted neither inside nor outside.
        foreach (var (text, x, y) in texte ?? [])
        {
            if (string.IsNullOrWhiteSpace(text)) continue;
            var c = new Coordinate(x, y);
            // Covers counts a text lying on the zone boundary as inside.
            if (pregatita.Covers(Fabrica.CreatePoint(c))) texteInZona++; else texteAfara.Add((text.Trim(), c));
        }

        return new ZonaIntravilan(zonaInt, pregatita)
        {
            LiniiCitite = lanturi.Count,
            LiniiInchise = lInch,
            LiniiDeschise = lDesch,
            Fete = fete.Count,
            Goluri = goluri,
            CapeteLibere = capete,
            BucatiNeinchise = neinchise,
            EntitatiIgnorate = entitatiIgnorate ?? new Dictionary<string, int>(),
            TexteInZona = texteInZona,
            TexteInAfara = texteAfara,
        };
    }

    // ------------------------------------------------------------------ arii

    /// <summary>
    /// Aria din contur care cade în zonă.
    /// </summary>
    public double ArieInZona(IReadOnlyList<(double X, double Y)> contur)
    {
        var p = PoligonDin(contur);
        if (p == null || Zona.IsEmpty) return 0;
        if (!_zonaPregatita.Intersects(p)) return 0;
        // When the contour lies wholly in the zone, its own area is returned and the intersection
        // is skipped. The two results match.
        return _zonaPregatita.Covers(p) ? p.Area : Zona.Intersection(p).Area;
    }

    /// <summary>Aria de zonă dintr-o <see cref="DxfClasses.Polyline"/>.</summary>
    public double ArieInZona(DxfClasses.Polyline? contur) =>
        contur?.Vertices == null ? 0
        : ArieInZona(contur.Vertices.Select(d => (d.X, d.Y)).ToList());

    // ==================================================================== detalii interne


    private static void SudeazaCapetele(List<List<Coordinate>> lanturi)
    {
        var grila = new Dictionary<(long, long), List<Coordinate>>();
        foreach (var lant in lanturi)
        {
            // Only the first and last point of each chain are welded; inner vertices keep their
            // own coordinates. The copy keeps chains from sharing one Coordinate instance.
            lant[0] = NodApropiat(lant[0], grila).Copy();
            lant[^1] = NodApropiat(lant[^1], grila).Copy();
        }
    }


    private static List<Coordinate> CapeteCuGradUnu(Geometry zona)
    {
        var grade = new Dictionary<Coordinate, int>();
        for (var i = 0; i < zona.NumGeometries; i++)
        {
            // Closed lines have no free ends. Degree is counted over the pieces produced by Union,
            // so an end shared by two pieces has degree 2.
            if (zona.GetGeometryN(i) is not LineString linie || linie.IsEmpty || linie.IsClosed) continue;
            foreach (var c in new[] { linie.StartPoint.Coordinate, linie.EndPoint.Coordinate })
                grade[c] = grade.TryGetValue(c, out var n) ? n + 1 : 1;
        }
        // Ends with degree 1 are the loose ends that leave the perimeter open.
        return grade.Where(d => d.Value == 1).Select(d => d.Key).ToList();
    }

    /// <summary>
    /// Ochiurile poligonizării împărțite în fețe și goluri: un ochi e gol dacă punctul lui
    /// interior cade în interiorul unui număr impar de alte ochiuri.
    /// </summary>
    private static (List<Polygon> Fete, int Goluri) ImparteFeteSiGoluri(List<Polygon> fete)
    {
        // Only the shells are kept here, without holes, so "inside another face" is judged by its
        // outer boundary alone.
        var contururi = fete.Select(d => Fabrica.CreatePolygon(
            (LinearRing)Fabrica.CreateGeometry(d.Shell))).ToList();
        var pregatite = contururi.Select(PreparedGeometryFactory.Prepare).ToList();

        var arbore = new NetTopologySuite.Index.Strtree.STRtree<int>();
        for (var i = 0; i < contururi.Count; i++) arbore.Insert(contururi[i].EnvelopeInternal, i);
        // The tree is built only when it has entries.
        if (contururi.Count > 0) arbore.Build();

        var rezultat = new List<Polygon>();
        var goluri = 0;
        for (var i = 0; i < fete.Count; i++)
        {
            // The face kept in the result is the original one, with its holes.
            var fata = (Polygon)Fabrica.CreateGeometry(fete[i]);
            // Punctul interior cade sigur în ochi; centroidul se folosește doar dacă acesta eșuează.
            Coordinate p;
            // If the interior point cannot be computed, the centroid is used. For concave faces
            // the centroid may fall outside the face.
            try { p = NetTopologySuite.Algorithm.InteriorPoint.GetInteriorCoord(fata); }
            catch { p = fata.Centroid.Coordinate; }
            // A face with no usable point is neither kept nor counted as a hole.
            if (p == null) continue;
            var punct = Fabrica.CreatePoint(p);
            var straturi = 0;
            foreach (var j in arbore.Query(punct.EnvelopeInternal))
                if (j != i && pregatite[j].Contains(punct)) straturi++;
            // An even count means the face is kept. A face inside one other shell is a hole; a
            // face inside two nested shells is filled again.
            if (straturi % 2 == 0) rezultat.Add(fata); else goluri++;
        }
        return (rezultat, goluri);
    }

    /// <summary>
    /// Întoarce nodul deja înregistrat aflat la cel mult <see cref="ToleranteCapete"/> de punct,
    /// altfel înregistrează o copie a punctului.
    /// </summary>
    private static Coordinate NodApropiat(Coordinate punct, Dictionary<(long, long), List<Coordinate>> grila)
    {
        // The grid cell is as wide as the tolerance, so any registered node within ToleranteCapete
        // lies in the 3×3 block of cells around the point. For example, X = 10.03 / 0.05 = 200.6
        // gives cell 200, and neighbours 199 to 201 are searched.
        var kx = (long)Math.Floor(punct.X / ToleranteCapete);
        var ky = (long)Math.Floor(punct.Y / ToleranteCapete);
        for (long dx = -1; dx <= 1; dx++)
            for (long dy = -1; dy <= 1; dy++)
                if (grila.TryGetValue((kx + dx, ky + dy), out var gasite))
                    foreach (var g in gasite)
                        if (g.Distance(punct) <= ToleranteCapete) return g;

        // The first point registered in a cell becomes the node for every later end near it. The
        // order of the chains therefore decides which position wins.
        if (!grila.TryGetValue((kx, ky), out var lista)) grila[(kx, ky)] = lista = [];
        var copie = punct.Copy();
        lista.Add(copie);
        return copie;
    }

    /// <summary>Rotunjire la 10⁻³, normalizare de reprezentare — nu se face asociere.</summary>
    private static Coordinate Rotund(Coordinate c) =>
        new(Math.Round(c.X * ScaraPrecizie) / ScaraPrecizie,
            Math.Round(c.Y * ScaraPrecizie) / ScaraPrecizie);

    /// <summary>Elimină coordonatele consecutive identice.</summary>
    private static List<Coordinate> EliminaRepetate(List<Coordinate> coordonate)
    {
        var r = new List<Coordinate>(coordonate.Count);
        foreach (var c in coordonate)
            if (r.Count == 0 || !r[^1].Equals2D(c)) r.Add(c);
        return r;
    }

    internal static void Adaug(Dictionary<string, int> dictionar, string cheie, int numar)
    {
        // Zero counts are left out, so the dictionary lists only types that actually occur.
        if (numar > 0) dictionar[cheie] = numar;
    }

    /// <summary>
    /// Poligonul unui contur; un poligon invalid se repară prin Buffer(0).
    /// </summary>
    private static Geometry? PoligonDin(IReadOnlyList<(double X, double Y)> contur)
    {
        var c = EliminaRepetate(contur.Select(d => new Coordinate(d.X, d.Y)).ToList());
        // Three distinct points are needed; after closing the ring, four coordinates are required.
        if (c.Count < 3) return null;
        if (!c[0].Equals2D(c[^1])) c.Add(c[0].Copy());
        if (c.Count < 4) return null;
        var p = Fabrica.CreatePolygon(c.ToArray());
        if (p.IsValid) return p;
        // Buffer(0) rebuilds a self-intersecting outline. The result is accepted only if it is a
        // non-empty polygon or multipolygon; otherwise the area is 0.
        var r = p.Buffer(0);
        return r is Polygon or MultiPolygon && !r.IsEmpty ? r : null;
    }
}
