/*
 * Loads model packages from a directory, builds a pipeline of page localization, rectification,
 * reading and document building, and runs PDF pages or single images through it. DinPachete picks
 * a hardware profile and provider and opens one inference session per package. It wraps them in a
 * CititorAct and an optional localizer, which the instance then owns. Every processing entry point
 * turns its input into a sequence of (page, ROI list) pairs and hands it to ProceseazaPaginiAsync.
 * That method and CitesteRandAsync both hold the one-slot semaphore for their whole run, and
 * localizer calls also take their own lock.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Configurare.Hardware;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Documente.Pdf;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.ModA.Clasificare;
using VelviLin.CitireActe.ModA.Detectie;
using VelviLin.CitireActe.ModA.Extragere;
using VelviLin.CitireActe.ModA.Recunoastere;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.Modele;

namespace VelviLin.CitireActe.Motor;

/// <summary>Încarcă pachetele, construiește pipeline-ul și procesează documente.</summary>
/// <remarks>NU e thread-safe (§12.6): o instanță = un apel în zbor la un moment dat.</remarks>
public sealed class MotorCitireActe : IAsyncDisposable
{
    private readonly CititorAct _cititor;
    private readonly CatalogTipuriActe _catalog;
    private readonly ILocalizatorActe? _localizator;
    private readonly ConstructorDocument _constructor;
    private readonly Politici _politici;

    /// <summary>
    /// One-slot gate held for the whole of ProceseazaPaginiAsync and CitesteRandAsync, so a second
    /// call waits until the first releases it.
    /// </summary>
    private readonly SemaphoreSlim _unul = new(1, 1);

    // localizatorul nu poate rula din mai multe fire în paralel
    // (lock separat de semaforul global).
    private readonly object _localizare = new();

    /// <summary>Folderul cu modelele livrate lângă aplicație.</summary>
    public const string FolderModeleLivrate = "Modele";

    /// <summary>
    /// Takes ownership of resurse: DisposeAsync disposes each element. The document builder is
    /// created here from the policies, the calibrator and the recognition engine label.
    /// </summary>
    public MotorCitireActe(CititorAct cititor, CatalogTipuriActe catalog,
        ILocalizatorActe? localizator, ICalibratorIncredere calibrator, Politici politici,
        InfoMotor info, string motorRecunoastere, IDisposable[] resurse)
    {
        _cititor = cititor;
        _catalog = catalog;
        _localizator = localizator;
        _politici = politici;
        _constructor = new ConstructorDocument(politici, calibrator, motorRecunoastere);
        _info = info;
        _resurse = resurse;
    }

    /// <summary>DPI la care se decupajează paginile pentru citire (punctele fuzionate
    /// sunt în puncte PDF, 72 dpi, §10.8).</summary>
    public const double DpiDecupaj = 300;

    /// <summary>Încarcă pachetele din director și construiește pipeline-ul.</summary>
    /// <exception cref="PachetModelInvalidException">pachet lipsă/corupt.</exception>
    public static MotorCitireActe DinPachete(string director, ICatalogUat? nomenclator = null,
        Provider? preferat = null, ICalibratorIncredere? calibrator = null,
        ConfigurareIncarcata? configurare = null)
    {
        // With no configuration argument, it is loaded here, and its Sha256 later goes into
        // InfoMotor.
        configurare ??= IncarcatorConfigurare.Incarca();
        var detectie = DetectorHardware.Detecteaza();
        var alegere = SelectorProfil.Alege(configurare.Config, detectie);
        // An explicit provider overrides the profile's first provider. Provideri must be non-empty
        // when no preference is given, or indexing throws.
        var provider = preferat ?? alegere.Profil.Provideri[0];
        // Device index of the main GPU, or 0 when detection reports none.
        int device = detectie.GpuPrincipal?.Index ?? 0;

        // Classification, detection and recognition packages are mandatory. A missing one throws
        // with the prefix and the directory in the message.
        var pClasificare = UltimulPachet(director, "cls-acte")
            ?? throw new PachetModelInvalidException("cls-acte", $"nu există în {director}");
        var pDetectie = UltimulPachet(director, "det-randuri")
            ?? throw new PachetModelInvalidException("det-randuri", $"nu există în {director}");
        var pRecunoastere = UltimulPachet(director, "rec-randuri")
            ?? throw new PachetModelInvalidException("rec-randuri", $"nu există în {director}");
        var pLocalizare = UltimulPachet(director, "loc-acte");   // opțional

        // All sessions share the same provider, device index and thread count from the chosen
        // profile.
        var sClasificare = FabricaSesiuni.Creeaza(pClasificare, provider, device, alegere.Profil.Fire);
        var sDetectie = FabricaSesiuni.Creeaza(pDetectie, provider, device, alegere.Profil.Fire);
        var sRecunoastere = FabricaSesiuni.Creeaza(pRecunoastere, provider, device, alegere.Profil.Fire);

        var clasificator = new ClasificatorOnnx(pClasificare, sClasificare);
        var detector = new DetectorRanduriOnnx(pDetectie, sDetectie);
        var recunoastere = new RecunoastereCtc(pRecunoastere, sRecunoastere);

        // Collects the model wrappers that the engine will dispose. The localizer is appended only
        // when its package exists.
        var resurse = new List<IDisposable> { clasificator, detector, recunoastere };

        // Localizatorul de acte e OPȚIONAL: fără pachetul `loc-acte-*` în director,
        // actul e imaginea întreagă a paginii.
        LocalizatorActeOnnx? localizator = null;
        if (pLocalizare is not null)
        {
            var sLocalizare = FabricaSesiuni.Creeaza(pLocalizare, provider, device, alegere.Profil.Fire);
            localizator = new LocalizatorActeOnnx(pLocalizare, sLocalizare);
            resurse.Add(localizator);
        }

        // Precedence: the explicit argument, then the isotonic calibrator from the directory if
        // DinDirector returns one, else FaraCalibrare. The cast gives both ?? operands the
        // interface type.
        calibrator ??= (ICalibratorIncredere?)CalibratorIzoton.DinDirector(director) ?? new FaraCalibrare();

        // The null localization package is filtered out. Each entry records id, version and the
        // Sha256 of the manifest's first file; First throws if a manifest lists no files.
        var pachete = new[] { pClasificare, pDetectie, pRecunoastere, pLocalizare }
            .Where(p => p is not null)
            .Select(p => new PachetFolosit(p!.Manifest.Id, p.Manifest.Versiune,
                p.Manifest.Fisiere.Values.First().Sha256))
            .ToList();

        // The reported provider comes from the detection session's actual provider, not the
        // requested one. Any value other than DirectML, CUDA or OpenVINO is reported as CPU.
        var info = new InfoMotor
        {
            VersiuneModul = InformatiiModul.Versiune,
            Build = InformatiiModul.Build,
            ConfigSha256 = configurare.Sha256,
            ProfilHardware = alegere.Nume,
            Provider = sDetectie.Provider switch
            {
                Provider.DirectMl => ProviderInferenta.DirectMl,
                Provider.Cuda => ProviderInferenta.Cuda,
                Provider.OpenVino => ProviderInferenta.OpenVino,
                _ => ProviderInferenta.Cpu,
            },
            PacheteModel = pachete,
            ModPrecizieMaxima = configurare.Config.Politici.ModPrecizieMaxima,
        };

        // The reader and the engine's catalog each get their own load of the act-type directory.
        // The catalog is what grouping and document building use.
        var cititor = new CititorAct(clasificator, detector, recunoastere,
            IncarcatorTipuriActe.IncarcaDirector(configurare.Config.TipuriActe.Director), nomenclator);
        var catalog = IncarcatorTipuriActe.IncarcaDirector(configurare.Config.TipuriActe.Director);

        // The recognition engine label has the form "id@version".
        return new MotorCitireActe(cititor, catalog, localizator, calibrator,
            configurare.Config.Politici, info, $"{pRecunoastere.Manifest.Id}@{pRecunoastere.Manifest.Versiune}",
            resurse.ToArray());
    }

    public InfoMotor Info => _info;
    private readonly InfoMotor _info;
    private readonly IDisposable[] _resurse;

    internal CititorAct Cititor => _cititor;

    internal CatalogTipuriActe Catalog => _catalog;

    /// <summary>Dacă motorul are localizator de acte. Fără el, actul e imaginea
    /// întreagă a paginii.</summary>
    public bool AreLocalizator => _localizator is not null;

    /// <summary>Localizează actele pe o pagină cu localizatorul de acte; fără
    /// localizator, lista e goală. Serializat cu celelalte localizări.</summary>
    public IReadOnlyList<ActLocalizat> LocalizeazaActe(Raster pagina)
    {
        // Without a localizer the result is an empty list, not the whole page;
        // ProceseazaPaginiAsync handles that case separately.
        if (_localizator is null) return [];
        lock (_localizare) { return _localizator.Localizeaza(pagina); }
    }

    /// <summary>Localizare cu prag de probabilitate explicit (antrenare, §11.6).</summary>
    internal IReadOnlyList<ActLocalizat> LocalizeazaActe(Raster pagina, double prag)
    {
        // The threshold overload works only when the localizer is the ONNX implementation. Any
        // other ILocalizatorActe yields an empty list.
        if (_localizator is not LocalizatorActeOnnx localizatorOnnx) return [];
        lock (_localizare) { return localizatorOnnx.Localizeaza(pagina, (float)prag); }
    }

    /// <summary>Probabilitatea maximă de «act prezent» pe imagine (antrenare, §11.6).</summary>
    public double? ProbabilitateMaximaAct(Raster pagina)
    {
        // Null when there is no ONNX localizer, so callers can tell "no model" from a zero
        // probability.
        if (_localizator is not LocalizatorActeOnnx localizatorOnnx) return null;
        lock (_localizare) { return localizatorOnnx.ProbabilitateMaxima(pagina); }
    }

    /// <summary>Ca <see cref="ProceseazaPaginaAsync"/>, dar întoarce și citirile brute
    /// per id act («detalii»).</summary>
    internal async Task<(RezultatModA Rezultat, IReadOnlyDictionary<string, ActCitit> Citiri)>
        ProceseazaCuDetaliiAsync(Raster pagina, IReadOnlyList<IReadOnlyList<Punct>> acte,
            OptiuniProcesare? optiuni = null, CancellationToken ct = default, bool esteDecupaj = false)
    {
        // A non-positive raster DPI falls back to 300. Pixels become PDF points by ×72/dpi: at 300
        // dpi, x = 600 px becomes 144 pt.
        double dpi = pagina.Dpi > 0 ? pagina.Dpi : DpiDecupaj;
        // A null act list is treated as empty here, which leaves the pipeline to localize acts
        // itself.
        var roi = (acte ?? []).Select(a => new RoiPagina(0,
            a.Select(p => new Punct(p.X * 72 / dpi, p.Y * 72 / dpi)).ToList())).ToList();
        // The source hash is taken over the raw pixel buffer, so identical pixels give the same
        // document hash.
        string hash = Convert.ToHexStringLower(SHA256.HashData(pagina.Pixeli));
        // The raster is cloned because the pipeline disposes each page's raster after use. Page
        // size is in points: 2480 px at 300 dpi gives 595.2 pt.
        var pagVir = new PaginaSursa(0, pagina.Cloneaza(), SursaRaster.ImagineIncorporata,
            pagina.Latime * 72 / dpi, pagina.Inaltime * 72 / dpi, 0);

        var citiri = new Dictionary<string, ActCitit>();
        // For a crop the ROIs are dropped, so the whole image becomes the single act. The
        // collector receives the raw readings keyed by act id.
        var rez = await ProceseazaPaginiAsync(
            new SursaDocument(TipSursa.Imagine, hash, 1), 1, [(pagVir, esteDecupaj ? [] : roi)],
            esteDecupaj: esteDecupaj, optiuni ?? new OptiuniProcesare(),
            null, ct, detalii: true, colector: citiri);
        return (rez, citiri);
    }

    /// <summary>Procesează o imagine ca pagină, cu actele date ca poligoane în
    /// pixelii imaginii (convertite în puncte PDF după DPI-ul imaginii).</summary>
    public Task<RezultatModA> ProceseazaPaginaAsync(Raster pagina, IReadOnlyList<IReadOnlyList<Punct>> acte,
        OptiuniProcesare? optiuni = null, CancellationToken ct = default)
    {
        // Same conversion as ProceseazaCuDetaliiAsync, but acte must not be null here.
        double dpi = pagina.Dpi > 0 ? pagina.Dpi : DpiDecupaj;
        var roi = acte.Select(a => new RoiPagina(0,
            a.Select(p => new Punct(p.X * 72 / dpi, p.Y * 72 / dpi)).ToList())).ToList();
        string hash = Convert.ToHexStringLower(SHA256.HashData(pagina.Pixeli));
        var pagVir = new PaginaSursa(0, pagina.Cloneaza(), SursaRaster.ImagineIncorporata,
            pagina.Latime * 72 / dpi, pagina.Inaltime * 72 / dpi, 0);
        return ProceseazaPaginiAsync(
            new SursaDocument(TipSursa.Imagine, hash, 1), 1, [(pagVir, roi)],
            esteDecupaj: false, optiuni ?? new OptiuniProcesare(), null, ct);
    }

    /// <summary>Procesează o imagine ca pagină unică: actele se
    /// localizează pe imagine, iar pentru un decupaj actul e toată imaginea;
    /// apoi același pipeline ca pentru PDF.</summary>
    public Task<RezultatModA> ProceseazaImagineAsync(Raster imagine, bool esteDecupaj,
        OptiuniProcesare? optiuni = null, CancellationToken ct = default)
    {
        // DPI is clamped to at least 1 for the page size, so a raster with DPI 0 gets a size of
        // pixels × 72 points. The pipeline itself still falls back to 300 dpi for such a raster.
        string hash = Convert.ToHexStringLower(SHA256.HashData(imagine.Pixeli));
        var pagVir = new PaginaSursa(0, imagine.Cloneaza(), SursaRaster.ImagineIncorporata,
            imagine.Latime * 72 / Math.Max(1, imagine.Dpi), imagine.Inaltime * 72 / Math.Max(1, imagine.Dpi), 0);
        // An empty ROI list lets the pipeline choose: the whole image for a crop or when there is
        // no localizer, else the localizer.
        return ProceseazaPaginiAsync(
            new SursaDocument(TipSursa.Imagine, hash, 1), 1, [(pagVir, Array.Empty<RoiPagina>())],
            esteDecupaj: esteDecupaj, optiuni ?? new OptiuniProcesare(), null, ct);
    }

    /// <summary>Citește un singur rând dintr-un act rectificat. Serializat (§12.6).</summary>
    internal async Task<(string, double)> CitesteRandAsync(Raster actDrept, IReadOnlyList<Punct> poligon,
        CancellationToken ct = default)
    {
        // Same semaphore as document processing, so reading a row waits for any document in
        // flight.
        await _unul.WaitAsync(ct);
        try
        {
            return await _cititor.CitesteRandAsync(actDrept, poligon, ct);
        }
        finally { _unul.Release(); }
    }

    /// <summary>Caută directorul cu pachetele de modele: întâi în datele aplicației,
    /// apoi în folderul livrat lângă aplicație. Null dacă nu există niciunul.</summary>
    public static string? CautaPachete(string directorDate, string? directorAplicatie = null)
    {
        // Candidates are tried in this order. The first that exists and holds at least one
        // rec-randuri-* subfolder wins; the other packages are checked only in DinPachete.
        foreach (var candidat in new[]
        {
            Path.Combine(directorDate, "pachete"),
            Path.Combine(directorDate, "pachete-bootstrap"),
            Path.Combine(directorAplicatie ?? AppContext.BaseDirectory, FolderModeleLivrate),
        })
        {
            if (Directory.Exists(candidat) && Directory.EnumerateDirectories(candidat, "rec-randuri-*").Any())
                return candidat;
        }
        return null;
    }

    /// <summary>Procesează un document PDF până la DTO-uri. Serializat (§12.6).</summary>
    public async Task<RezultatModA> ProceseazaAsync(
        IntrarePdf intrare, OptiuniProcesare? optiuni = null,
        IProgress<ProgresProcesare>? progres = null, CancellationToken ct = default)
    {
        // The PDF stays open until the awaited pipeline finishes, because the generator below
        // reads pages from it lazily.
        using var pdf = DocumentPdf.Deschide(intrare.Continut.Span);

        // Pages are rendered at 300 dpi one at a time as the pipeline enumerates them. Pages the
        // budget skips are still rendered before being skipped.
        IEnumerable<(PaginaSursa, IReadOnlyList<RoiPagina>)> Generator()
        {
            for (int i = 0; i < pdf.NumarPagini; i++)
            {
                var pag = pdf.CitestePagina(i, DpiDecupaj);
                // ROIs are matched by zero-based page index. A null Roi list means every page
                // relies on localization.
                var r = intrare.Roi?.Where(x => x.Pagina == i).ToList() ?? new List<RoiPagina>();
                yield return (pag, r);
            }
        }

        return await ProceseazaPaginiAsync(
            new SursaDocument(TipSursa.Pdf, pdf.Sha256, pdf.NumarPagini),
            pdf.NumarPagini, Generator(), esteDecupaj: false,
            optiuni ?? new OptiuniProcesare(), progres, ct);
    }

    /// <summary>Pipeline-ul comun PDF/imagine: localizare acte → rectificare →
    /// citire → grupare fețe → documente.</summary>
    /// <param name="detalii">Păstrează citirile brute ale rândurilor pe act.</param>
    /// <param name="colector">acumulează citirile brute per id act (antrenare/diagnoză).</param>
    private async Task<RezultatModA> ProceseazaPaginiAsync(
        SursaDocument sursa, int numarPagini,
        IEnumerable<(PaginaSursa Pagina, IReadOnlyList<RoiPagina> Roi)> pagini,
        bool esteDecupaj, OptiuniProcesare optiuni,
        IProgress<ProgresProcesare>? progres, CancellationToken ct,
        bool detalii = false, Dictionary<string, ActCitit>? colector = null)
    {
        await _unul.WaitAsync(ct);
        try
        {
        var cronometru = Stopwatch.StartNew();
        // A per-call BugetMs wins over the policy, whose value is in seconds: 30 s gives 30000 ms.
        // Null means no limit.
        double? buget = optiuni.BugetMs ?? (_politici.BugetTimpS is { } secunde ? secunde * 1000 : null);
        var etape = new Dictionary<string, double>();
        // Adds time under a stage name across pages and acts, rounding to 0.1 ms after each
        // addition.
        void Etapa(string nume, double ms) =>
            etape[nume] = Math.Round(etape.GetValueOrDefault(nume) + ms, 1);

        // Holds the rectified act crops. On success it leaves with the result; on any exception it
        // is disposed in the catch below.
        var depozit = new DepozitDecupaje();
        // The ?? is evaluated before the ?:, so a per-call PrecizieMaxima overrides the policy
        // flag. When the flag is false, the reader gets null precision options.
        var precizieCitire = optiuni.PrecizieMaxima ?? _politici.ModPrecizieMaxima
            ? new OptiuniPrecizie(_politici.Tta.RotiriFineGrade, OptiuniPrecizie.CampuriCritice, 0.9999)
            : null;
        // Per accepted act: the act, its geometry, its measured quality and the key returned by
        // the crop store.
        var acte = new List<(ActPePagina, GeometrieAct, Calitate, string)>();
        var pagRezultat = new List<PaginaRezultat>();
        var avertismente = new List<Motiv>();
        bool bugetDepasit = false;

        try
        {
        foreach (var (pagina, roi) in pagini)
        {
            // Disposes the page raster at the end of each iteration, which is why callers pass
            // clones.
            using var raster = pagina.Raster;
            ct.ThrowIfCancellationRequested();
            // Cancellation is checked first. Once the budget is exceeded, remaining pages are
            // still enumerated but skipped, so they are missing from Pagini.
            if (!bugetDepasit && buget is { } b
                && cronometru.Elapsed.TotalMilliseconds > b) bugetDepasit = true;
            if (bugetDepasit) continue;

            progres?.Report(new ProgresProcesare(pagina.Index, numarPagini, "localizare", acte.Count));
            double dpi = raster.Dpi > 0 ? raster.Dpi : DpiDecupaj;
            // The page record is added before localization, so a page with no acts still appears
            // in the result.
            pagRezultat.Add(new PaginaRezultat
            {
                Index = pagina.Index,
                LatimePx = raster.Latime,
                InaltimePx = raster.Inaltime,
                Dpi = dpi,
                SursaRaster = pagina.Sursa,
                Calitate = CalitateImagine.Masoara(raster, raster.Dpi > 0 ? raster.Dpi : null),
                StratText = new StratText(pagina.CaractereStratText > 0, null),
            });

            var t0 = cronometru.Elapsed.TotalMilliseconds;
            // Explicit ROIs win and are converted back from points to pixels: 144 pt at 300 dpi
            // gives 600 px, with confidence 1.0. Otherwise a crop or a missing localizer yields
            // the whole image, and anything else goes through the locked localizer.
            var locuri = roi.Count > 0
                ? roi.Select(r => new ActLocalizat(r.PoligonPt.Select(p =>
                    new Punct(p.X * dpi / 72, p.Y * dpi / 72)).ToList(), 1.0)).ToList()
                : esteDecupaj || _localizator is null
                    ? new LocalizatorImagineIntreaga().Localizeaza(raster)
                    : LocalizeazaActe(raster);
            Etapa("localizare", cronometru.Elapsed.TotalMilliseconds - t0);

            int nrAct = 0;
            // The budget is checked again before each act. The break ends this page, and the outer
            // loop then skips every later page.
            foreach (var loc in locuri)
            {
                if (buget is { } b4 && cronometru.Elapsed.TotalMilliseconds > b4)
                {
                    bugetDepasit = true;
                    break;
                }
                progres?.Report(new ProgresProcesare(pagina.Index, numarPagini, "citire", acte.Count));
                t0 = cronometru.Elapsed.TotalMilliseconds;
                // The code below treats ordered corners 0-1 and 3-2 as the width sides and 0-3 and
                // 1-2 as the height sides.
                var colturi = Geometrie.OrdoneazaColturi(loc.Colturi);
                // && binds tighter than ||. A whole-image crop without ROIs is accepted even when
                // degenerate; any other degenerate quad is dropped without taking an act number.
                if (esteDecupaj && roi.Count == 0 || !Geometrie.EsteDegenerat(colturi))
                {
                    // Width and height average two opposite sides, in the page raster's pixels.
                    double latPt = (Dist(colturi[0], colturi[1]) + Dist(colturi[3], colturi[2])) / 2;
                    double inaPt = (Dist(colturi[0], colturi[3]) + Dist(colturi[1], colturi[2])) / 2;
                    // Crops keep their size. Other acts scale by 300/dpi capped at 2: dpi 150 → 2,
                    // dpi 100 → 2, dpi 600 → 0.5. Each side is at least 8 px.
                    double factor = esteDecupaj ? 1 : Math.Min(2, DpiDecupaj / dpi);
                    int latPx = Math.Max(8, (int)Math.Round(latPt * factor));
                    int inaPx = Math.Max(8, (int)Math.Round(inaPt * factor));

                    Raster actDrept;
                    Omografie omografie;
                    // The uncut crop path copies the raster with an identity homography. All other
                    // acts are perspective-warped to latPx × inaPx.
                    if (esteDecupaj && roi.Count == 0)
                    {
                        actDrept = raster.Cloneaza();
                        omografie = new Omografie(new[] { 1.0, 0, 0, 0, 1, 0, 0, 0, 1 });
                    }
                    else (actDrept, omografie) = Geometrie.Rectifica(raster, colturi, latPx, inaPx);

                    // Quality is measured on the rectified act, passing the source DPI only when
                    // the raster has one.
                    var calitate = CalitateImagine.Masoara(actDrept,
                        raster.Dpi > 0 ? raster.Dpi : null);
                    Etapa("rectificare", cronometru.Elapsed.TotalMilliseconds - t0);

                    // The reader's own stage timings are merged into the engine's stage totals.
                    var actCitit = await _cititor.CitesteAsync(actDrept, optiuni.Azi, ct,
                        detalii: detalii, precizie: precizieCitire);
                    foreach (var (nume, ms) in actCitit.TimpiMs) Etapa(nume, ms);

                    // One-based page and act numbers: the second accepted act on the first page is
                    // "p1-a2".
                    var idAct = $"p{pagina.Index + 1}-a{++nrAct}";
                    var geometrie = new GeometrieAct(pagina.Index, colturi, omografie,
                        actDrept.Latime, actDrept.Inaltime);
                    acte.Add((new ActPePagina(idAct, pagina.Index, actCitit), geometrie,
                        calitate, depozit.Adauga(actDrept)));
                }
            }
        }

        var t1 = cronometru.Elapsed.TotalMilliseconds;
        progres?.Report(new ProgresProcesare(numarPagini - 1, numarPagini, "grupare", acte.Count));
        // Documents are built by pairing position i of actePerPagina with acte, so grouping must
        // return one entry per input act in the same order.
        var (actePerPagina, grupuri) = GrupareFete.Grupeaza(
            acte.Select(a => a.Item1).ToList(), _catalog, optiuni.Azi);
        // The collector is keyed by act id, and a repeated id overwrites the earlier reading.
        if (colector is not null)
            foreach (var a in actePerPagina) colector[a.Id] = a.Act;

        // The type definition is looked up in the catalog only when the act has a type. An unknown
        // type name gives null.
        var documente = actePerPagina.Select((a, i) => _constructor.Construieste(
            a.Id, a.Act, a.Act.Tip is { } t ? _catalog.Tipuri.GetValueOrDefault(t) : null,
            acte[i].Item2,
            acte[i].Item3, acte[i].Item4)).ToList();
        Etapa("grupare", cronometru.Elapsed.TotalMilliseconds - t1);

        if (bugetDepasit) avertismente.Add(CoduriMotive.Motiv("BUGET_TIMP_DEPASIT"));
        // Budget overrun always yields Partial. Otherwise, at least one accepted document gives
        // Complet, and no accepted documents, including none at all, gives Respins.
        var stare = documente.Any(d => !d.Respins)
            ? bugetDepasit ? StareProcesare.Partial : StareProcesare.Complet
            : bugetDepasit ? StareProcesare.Partial : StareProcesare.Respins;

        // The engine info reports the precision mode actually used for this call.
        return new RezultatModA
        {
            Motor = _info with { ModPrecizieMaxima = optiuni.PrecizieMaxima ?? _info.ModPrecizieMaxima },
            Sursa = sursa,
            Stare = stare,
            Timp = new TimpProcesare
            {
                TotalMs = Math.Round(cronometru.Elapsed.TotalMilliseconds, 1),
                EtapeMs = etape,
                BugetMs = buget,
                BugetDepasit = bugetDepasit,
            },
            Pagini = pagRezultat,
            Documente = documente,
            Grupuri = grupuri,
            Avertismente = avertismente,
            Decupaje = depozit,
        };
        }
        catch
        {
            // Covers cancellation as well as failures: crops built so far are released before the
            // exception propagates.
            depozit.Dispose();
            throw;
        }
        }
        finally { _unul.Release(); }
    }

    /// <summary>Cheia de ordonare a versiunii unui pachet: baza numerică, dacă e
    /// versiune finală (fără sufix «-…») și sufixul. La aceeași bază, versiunea
    /// finală urmează după cele pre (ex. «3.0.0-rc1» e mai veche decât «3.0.0»).</summary>
    public static (Version Baza, bool EPostRelease, string Sufix) CheieVersiune(string versiune)
    {
        // "3.0.0-rc1" gives (3.0.0, false, "rc1") and "3.0.0" gives (3.0.0, true, ""). Tuples
        // compare in order, so false sorts first and the final release wins. An unparsable base
        // becomes 0.0.
        int cratima = versiune.IndexOf('-');
        var nucleu = cratima < 0 ? versiune : versiune[..cratima];
        if (!Version.TryParse(nucleu, out var baza)) baza = new Version(0, 0);
        return (baza, cratima < 0, cratima < 0 ? "" : versiune[(cratima + 1)..]);
    }

    /// <summary>
    /// Returns null when the directory is missing or nothing matches. Every folder named prefix-*
    /// is loaded, only manifests whose Id equals the prefix exactly are kept, and the highest
    /// version key is taken.
    /// </summary>
    public static PachetModel? UltimulPachet(string director, string prefix)
    {
        if (!Directory.Exists(director)) return null;
        // versiuni semantice direct: «1.10.0» bate «1.9.0», iar la aceeași bază
        // versiunea finală bate o versiune pre («3.0.0» > «3.0.0-rc1»).
        return Directory.EnumerateDirectories(director, prefix + "-*").Select(PachetModel.Incarca)
            .Where(p => p.Manifest.Id == prefix)
            .OrderBy(p => CheieVersiune(p.Manifest.Versiune)).LastOrDefault();
    }

    /// <summary>
    /// Euclidean distance, used for the side lengths of an act's quadrilateral.
    /// </summary>
    private static double Dist(Punct a, Punct b)
        => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>
    /// Disposes the owned model wrappers and the semaphore, then completes synchronously.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        foreach (var r in _resurse) r.Dispose();
        _unul.Dispose();
        return ValueTask.CompletedTask;
    }
}
