using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DxfClasses;
using netDxf;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;
using NetTopologySuite;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;

namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Logica de calcul a utilitarului care generează geometriile IE: citește fișierele IE dintr-un
/// folder, păstrează terenurile care se suprapun cu imobilele desenului și pregătește contururi și
/// etichete pe straturi dedicate. Nu are interfață, ca să se poată testa separat de fereastră.
/// </summary>
public static class GenereazaGeometriiIeTool
{
    /// <summary>Straturile etichetelor, ale contururilor terenurilor și ale clădirilor.</summary>
    public const string LayerTexte = "LABEL_ACTIVE";
    public const string LayerTeren = "POLY_IE_ACTIV";
    public const string LayerCladiri = "POLY_IE_ACTIV_CLADIRI";

    /// <summary>Înălțimea textului etichetelor puse pe hartă, în unitățile desenului.</summary>
    public const double InaltimeText = 5.0;

    /// <summary>Peste această arie comună cu imobilele desenului, terenul e considerat în zona de lucru.</summary>
    private const double ArieMinimaSuprapunere = 1e-4;

    /// <summary>Pasul vertical, în înălțimi de text, între etichetele clădirilor fără geometrie.</summary>
    private const double PasRand = 1.6;

    /// <summary>Fabrica comună tuturor geometriilor construite aici.</summary>
    private static readonly GeometryFactory Factory =
        NtsGeometryServices.Instance.CreateGeometryFactory();

    /// <summary>
    /// Distanța sub care capetele unei polilinii deschise sunt considerate confundate, în unitățile desenului.
    /// </summary>
    private const double TolerantaInchidere = 1e-6;

    /// <summary>
    /// Adună din desen contururile imobilelor existente — poliliniile închise de pe stratul
    /// <paramref name="layerImobile"/>. Geometriile sunt construite din coordonate, ca să nu lege
    /// nimic de obiectele documentului.
    /// </summary>
    public static List<Geometry> CitesteImobile(DxfDocument document, string layerImobile)
    {
        var rezultat = new List<Geometry>();
        foreach (Polyline2D p in document.Entities.Polylines2D)
        {
            if (!string.Equals(p.Layer?.Name, layerImobile, StringComparison.OrdinalIgnoreCase) || !EsteInchis(p))
            {
                continue;
            }
            Geometry? geometrie = Poligon(Contur(p.Vertexes.Select(v => new Coordinate(v.Position.X, v.Position.Y))));
            if (geometrie != null)
            {
                rezultat.Add(geometrie);
            }
        }
        return rezultat;
    }

    /// <summary>
    /// Parcurge folderul fișierelor IE, citește fiecare fișier și calculează geometriile terenurilor
    /// și ale clădirilor. Imobilele primite decid care terenuri sunt în zona de lucru.
    /// </summary>
    public static RezultatGeometriiIe Calculeaza(string folderIe, IReadOnlyList<Geometry> imobile,
        IProgress<(int Gata, int Total)>? progres = null)
    {
        Stopwatch cronometru = Stopwatch.StartNew();
        var rezultat = new RezultatGeometriiIe();
        // Only files with the .ups extension in the folder itself are read; subfolders are not
        // searched.
        string[] fisiere = Directory.GetFiles(folderIe, "*.ups");
        // Sorting by name gives the results, errors and labels the same order on every run,
        // whatever order the file system lists them in.
        Array.Sort(fisiere, StringComparer.OrdinalIgnoreCase);
        rezultat.Fisiere = fisiere.Length;

        // Citirea fișierelor e paralelizată; fiecare fișier își are locul lui în tablou.
        var citite = new IeCitit[fisiere.Length];
        int gata = 0;
        // Each iteration writes only its own slot of the array, so no lock is needed; the counter
        // is shared and advanced with Interlocked.
        Parallel.For(0, fisiere.Length, i =>
        {
            citite[i] = CitestePreset(fisiere[i]);
            int terminate = Interlocked.Increment(ref gata);
            // Progress is reported every 100 files and once at the end, so 250 files give reports
            // at 100, 200 and 250. Reports can arrive out of order.
            if (progres != null && (terminate % 100 == 0 || terminate == fisiere.Length))
            {
                progres.Report((terminate, fisiere.Length));
            }
        });

        // The index is built once after all files are read, and Build must run before the first
        // Query.
        var index = new STRtree<Geometry>();
        foreach (Geometry g in imobile)
        {
            index.Insert(g.EnvelopeInternal, g);
        }
        index.Build();

        // Files are checked in sorted order. Each one lands in exactly one bucket: error, too few
        // vertices, invalid polygon, outside the zone or kept.
        foreach (IeCitit p in citite)
        {
            if (p.Eroare != null)
            {
                rezultat.Erori.Add(p.NumeFisier + ": " + p.Eroare);
                continue;
            }
            // Fewer than three distinct vertices counts as no geometry; three or more that still
            // fail to make a polygon count as invalid.
            if (p.ConturTeren.Count < 3)
            {
                rezultat.TerenuriFaraGeometrie++;
                continue;
            }
            if (p.Teren is not { } teren)
            {
                // Conturul nu formează un poligon valid.
                rezultat.TerenuriInvalide.Add(p.Id);
                continue;
            }
            // Un teren care nu acoperă niciun imobil al desenului e în afara zonei de lucru.
            if (!AcopereImobilul(teren, index))
            {
                rezultat.TerenuriInAfaraZonei++;
                continue;
            }
            rezultat.Terenuri.Add(FinalizeazaTeren(p, rezultat));
        }

        cronometru.Stop();
        rezultat.DurataMs = cronometru.ElapsedMilliseconds;
        return rezultat;
    }

    /// <summary>
    /// Citește un fișier IE: identificatorul, conturul terenului și contururile clădirilor,
    /// construite direct din coordonate. O eroare la citire e reținută, nu aruncată.
    /// </summary>
    private static IeCitit CitestePreset(string cale)
    {
        var p = new IeCitit
        {
            NumeFisier = Path.GetFileName(cale),
            Id = Path.GetFileNameWithoutExtension(cale)
        };
        try
        {
            var preset = new PresetManager.IEPreset { ShowMessages = false };
            preset.Load(cale);

            if (!string.IsNullOrWhiteSpace(preset.electronicID))
            {
                p.Id = preset.electronicID.Trim();
            }
            p.ConturTeren = Contur(preset.land?.Vertices);
            p.Teren = Poligon(p.ConturTeren);
            foreach (Building b in preset.buildings)
            {
                List<Coordinate> contur = Contur(b.Vertices);
                p.Cladiri.Add((b.buildNo, contur, Poligon(contur)));
            }
        }
        catch (Exception e)
        {
            // The method name is appended when known, so the same message can be told apart by
            // where it was raised.
            p.Eroare = e.TargetSite == null ? e.Message : e.Message + " (" + e.TargetSite.Name + ")";
        }
        return p;
    }

    /// <summary>
    /// Indică dacă un teren se suprapune peste imobilele desenului pe o arie mai mare decât
    /// <see cref="ArieMinimaSuprapunere"/>.
    /// </summary>
    private static bool AcopereImobilul(Geometry teren, STRtree<Geometry> index)
    {
        var suprapunere = 0.0;
        // The envelope query returns only candidates; the exact test is the Intersects and overlay
        // below.
        foreach (Geometry imb in index.Query(teren.EnvelopeInternal))
        {
            try
            {
                if (imb.Intersects(teren))
                {
                    // Overlaps are added across several properties, so a parcel sharing 0.00006
                    // with each of two properties passes the 1e-4 threshold.
                    suprapunere += OverlayNGRobust.Overlay(imb, teren, SpatialFunction.Intersection).Area;
                }
            }
            catch
            {
                // A parcel whose overlap cannot be computed is kept instead of silently dropped.
                return true; // la o eroare de calcul, terenul e păstrat
            }
            // The search stops at the first moment the sum exceeds the threshold; the remaining
            // properties are not examined.
            if (suprapunere > ArieMinimaSuprapunere)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Definitivează datele unui teren: eticheta lui e identificatorul, iar ale clădirilor
    /// identificatorul urmat de numărul clădirii. Eticheta terenului cade într-un punct al
    /// terenului din afara clădirilor.
    /// </summary>
    private static TerenIe FinalizeazaTeren(IeCitit p, RezultatGeometriiIe rezultat)
    {
        // Only parcels with a valid polygon reach this point, so Teren is never null here.
        Geometry teren = p.Teren!;
        Coordinate pozitieTeren = PozitieText(teren, p.Cladiri);
        var terenIe = new TerenIe
        {
            Eticheta = p.Id,
            Contur = p.ConturTeren,
            PozitieText = pozitieTeren
        };

        var cladiriPozitiiFaraGeometrie = 0;
        foreach ((int bloc, List<Coordinate> contur, Geometry? geometrie) in p.Cladiri)
        {
            string eticheta = p.Id + " | " + bloc;
            if (geometrie != null)
            {
                terenIe.Cladiri.Add(new CladireIe { Eticheta = eticheta, Contur = contur, PozitieText = PunctInterior(geometrie) });
                rezultat.CladiriCuGeometrie++;
            }
            else
            {
                // Clădire fără contur valid: punem doar eticheta, sub cea a terenului.
                cladiriPozitiiFaraGeometrie++;
                // The n-th building without geometry sits n × 1.6 × 5 = 8n units below the parcel
                // label.
                var pozitie = new Coordinate(pozitieTeren.X, pozitieTeren.Y - cladiriPozitiiFaraGeometrie * PasRand * InaltimeText);
                // A position that would fall outside the parcel goes back onto the parcel label,
                // so several labels may overlap there.
                if (!teren.Covers(Factory.CreatePoint(pozitie)))
                {
                    pozitie = pozitieTeren.Copy();
                }
                terenIe.Cladiri.Add(new CladireIe { Eticheta = eticheta, PozitieText = pozitie });
                rezultat.CladiriFaraGeometrie.Add(eticheta);
            }
        }
        return terenIe;
    }

    /// <summary>
    /// Poziția etichetei unui teren: un punct al terenului din afara clădirilor lui; dacă nu
    /// rămâne nimic în afara lor, un punct al întregului teren.
    /// </summary>
    private static Coordinate PozitieText(Geometry teren, List<(int Bloc, List<Coordinate> Contur, Geometry? Geometrie)> cladiri)
    {
        Geometry rest = teren;
        try
        {
            foreach ((int _, List<Coordinate> _, Geometry? geometrie) in cladiri)
            {
                if (geometrie != null)
                {
                    // Each building is subtracted in turn, so the label avoids all of them.
                    // Buildings outside the parcel leave the rest unchanged.
                    rest = OverlayNGRobust.Overlay(rest, geometrie, SpatialFunction.Difference);
                }
            }
        }
        catch
        {
            // Poziția etichetei e doar cosmetică.
            rest = teren;
        }
        // If the buildings cover the whole parcel, the label is placed inside the whole parcel.
        return PunctInterior(rest.IsEmpty || rest.Area <= 0 ? teren : rest);
    }

    /// <summary>
    /// Un punct în interiorul geometriei, sau centroidul ei când acesta nu se poate calcula.
    /// </summary>
    private static Coordinate PunctInterior(Geometry geometrie)
    {
        try
        {
            return InteriorPoint.GetInteriorCoord(geometrie) ?? geometrie.Centroid.Coordinate;
        }
        catch
        {
            return geometrie.Centroid.Coordinate;
        }
    }

    /// <summary>
    /// Conturul unei liste de vârfuri IE; lipsa vârfurilor dă un contur gol.
    /// </summary>
    private static List<Coordinate> Contur(IEnumerable<Vertex>? vertexuri) => vertexuri?.Select(v => new Coordinate(v.X, v.Y)) is { } g ? Contur(g) : [];

    /// <summary>
    /// Conturul din coordonate, fără vârfurile consecutive duplicate și fără repetarea vârfului de închidere.
    /// </summary>
    private static List<Coordinate> Contur(IEnumerable<Coordinate> coordonate)
    {
        var inchis = new List<Coordinate>();
        foreach (Coordinate c in coordonate)
        {
            // Consecutive points closer than 1e-9 are merged. Only neighbours are compared, so a
            // vertex that comes back later is kept.
            if (inchis.Count == 0 || inchis[^1].Distance(c) > 1e-9)
            {
                inchis.Add(c);
            }
        }
        // All trailing copies of the first point are dropped, so an explicitly closed ring and an
        // open one give the same contour.
        while (inchis.Count > 1 && inchis[0].Distance(inchis[^1]) <= 1e-9)
        {
            inchis.RemoveAt(inchis.Count - 1);
        }
        return inchis;
    }

    /// <summary>Poligonul unui contur, sau null dacă n-are 3 vârfuri sau e degenerat.</summary>
    private static Geometry? Poligon(IReadOnlyList<Coordinate> contur)
    {
        if (contur.Count < 3)
        {
            return null;
        }
        // NTS requires the ring to repeat its first coordinate at the end; copies keep the
        // contour's coordinates separate from the polygon.
        var inel = new Coordinate[contur.Count + 1];
        for (var i = 0; i < contur.Count; i++)
        {
            inel[i] = contur[i].Copy();
        }
        inel[^1] = contur[0].Copy();
        try
        {
            Geometry g = Factory.CreatePolygon(inel);
            if (!g.IsValid)
            {
                // Buffer(0) repairs self-intersecting rings, but it can drop lobes or return an
                // empty result, which is then rejected.
                g = g.Buffer(0);
            }
            return !g.IsEmpty && g.Area > 0 ? g : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Polilinie închisă, sau deschisă cu capătul confundat cu începutul.
    /// </summary>
    private static bool EsteInchis(Polyline2D p)
    {
        List<Polyline2DVertex> v = p.Vertexes;
        if (v.Count < 3)
        {
            return false;
        }
        if (p.IsClosed)
        {
            return true;
        }
        Vector2 primul = v[0].Position;
        Vector2 ultimul = v[^1].Position;
        return Math.Abs(primul.X - ultimul.X) <= TolerantaInchidere
            && Math.Abs(primul.Y - ultimul.Y) <= TolerantaInchidere;
    }

    /// <summary>
    /// Entitățile existente de pe straturile utilitarului, care vor fi înlocuite, entitățile noi
    /// și straturile care trebuie create pentru ele.
    /// </summary>
    public static EntitatiGeometriiIe PregatesteEntitati(DxfDocument document, RezultatGeometriiIe rezultat)
    {
        var entitati = new EntitatiGeometriiIe();
        var layereUnealta = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            LayerTexte, LayerTeren, LayerCladiri
        };
        // Every entity already on the tool's three layers is listed for replacement, not just the
        // ones created by this tool.
        entitati.Inlocuite.AddRange(document.Entities.Polylines2D.Where(p => p.Layer != null && layereUnealta.Contains(p.Layer.Name)));
        entitati.Inlocuite.AddRange(document.Entities.Texts.Where(e => e.Layer != null && layereUnealta.Contains(e.Layer.Name)));
        entitati.Inlocuite.AddRange(document.Entities.MTexts.Where(e => e.Layer != null && layereUnealta.Contains(e.Layer.Name)));
        entitati.Inlocuite.AddRange(document.Entities.Lines.Where(e => e.Layer != null && layereUnealta.Contains(e.Layer.Name)));
        entitati.Inlocuite.AddRange(document.Entities.Points.Where(e => e.Layer != null && layereUnealta.Contains(e.Layer.Name)));
        entitati.Inlocuite.AddRange(document.Entities.Inserts.Where(e => e.Layer != null && layereUnealta.Contains(e.Layer.Name)));

        // Existing layers are reused with their current colour; the colour given here applies only
        // to a new layer.
        Layer stratTexte = StratulDesen(document, LayerTexte, AciColor.Cyan, entitati);
        Layer stratTeren = StratulDesen(document, LayerTeren, AciColor.Green, entitati);
        Layer stratCladiri = StratulDesen(document, LayerCladiri, AciColor.Yellow, entitati);

        foreach (TerenIe t in rezultat.Terenuri)
        {
            entitati.Noi.Add(Poligon(t.Contur, stratTeren));
            entitati.Noi.Add(Text(t.Eticheta, t.PozitieText, stratTexte));
            foreach (CladireIe c in t.Cladiri)
            {
                // Buildings without a contour get only a label, with no outline.
                if (c.Contur != null)
                {
                    entitati.Noi.Add(Poligon(c.Contur, stratCladiri));
                }
                entitati.Noi.Add(Text(c.Eticheta, c.PozitieText, stratTexte));
            }
        }

        return entitati;
    }

    /// <summary>
    /// Stratul cu numele dat din desen; dacă lipsește, e creat cu culoarea dată și trecut printre straturile noi.
    /// </summary>
    private static Layer StratulDesen(DxfDocument document, string nume, AciColor culoare, EntitatiGeometriiIe entitati)
    {
        if (document.Layers.Contains(nume))
        {
            return document.Layers[nume];
        }
        var strat = new Layer(nume) { Color = culoare };
        // New layers are only collected here; adding them to the document is left to the caller.
        entitati.LayereNoi.Add(strat);
        return strat;
    }

    /// <summary>Polilinie închisă pe conturul dat, pe stratul dat.</summary>
    private static Polyline2D Poligon(IReadOnlyList<Coordinate> contur, Layer strat)
    {
        // The contour holds no repeated closing vertex, so the closed flag is what closes the
        // outline.
        var polilinie = new Polyline2D(contur.Select(c => new Polyline2DVertex(c.X, c.Y)).ToList(), true);
        polilinie.Layer = strat;
        return polilinie;
    }

    /// <summary>Eticheta dată, în poziția dată, pe stratul dat.</summary>
    private static netDxf.Entities.Text Text(string eticheta, Coordinate pozitie, Layer strat)
    {
        var text = new netDxf.Entities.Text(eticheta, new Vector3(pozitie.X, pozitie.Y, 0), InaltimeText);
        text.Layer = strat;
        return text;
    }

    /// <summary>Datele citite dintr-un fișier IE.</summary>
    private sealed class IeCitit
    {
        public string NumeFisier = "";
        public string Id = "";
        public string? Eroare;
        public List<Coordinate> ConturTeren = [];
        public Geometry? Teren;
        public List<(int Bloc, List<Coordinate> Contur, Geometry? Geometrie)> Cladiri = [];
    }
}
