using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Modele;
using VelviLin.CitireActe.ModA.Clasificare;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace VelviLin.CitireActe.ModA.Detectie;

/// <summary>
/// Detectorul de rânduri de text ca model: modelul prezice logits de segmentare pe panza
/// letterbox, cu pasul din manifest. Sigmoidul lor trece pragul și componentele conexe dau
/// rânduri. Componentele unite pe verticală se împart în valea profilului de proiecție.
/// Unghiul comun al rândurilor alungite (mediana ponderată, cel mult 10°) aliniază
/// dreptunghiurile orientate. Fiecare dreptunghi e mărit după factorul de micșorare și
/// mapat înapoi pe imaginea originală.
/// </summary>
public sealed class DetectorRanduriOnnx : IDetectorRegiuni
{
    private readonly PachetModel _pachet;
    private readonly SesiuneModel _sesiune;

    public string Nume => "detector-randuri-onnx";
    public string Versiune => _pachet.Manifest.Id + "@" + _pachet.Manifest.Versiune;

    public DetectorRanduriOnnx(PachetModel pachet, SesiuneModel sesiune)
    {
        // Only a manifest whose output type is "harta_randuri" is accepted, so a model of another
        // kind fails at construction rather than at detection.
        if (pachet.Manifest.Iesire.Tip != "harta_randuri")
            throw new PachetModelInvalidException(pachet.Manifest.Id, "nu e un detector de rânduri");
        _pachet = pachet;
        _sesiune = sesiune;
    }

    /// <summary>
    /// Harta brută de logits a modelului pe panza letterbox. <c>latimePanza</c> și
    /// <c>inaltimePanza</c> înlocuiesc dimensiunile de intrare din manifest.
    /// </summary>
    internal float[,] Harta(Raster imagine, out Letterbox.Asezare asezare, int? latimePanza = null,
        int? inaltimePanza = null)
    {
        var m = _pachet.Manifest;
        // The input shape is read as NCHW, so index 3 is the width and index 2 the height.
        var panza = Letterbox.Panza(imagine, latimePanza ?? m.Intrare.Forma[3], inaltimePanza ?? m.Intrare.Forma[2],
            (byte)m.Intrare.Completare, out asezare);
        try
        {
            var tensor = Letterbox.CaTensor(panza, m.Intrare.Normalizare);
            using var iesiri = _sesiune.Sesiune.Run([NamedOnnxValue.CreateFromTensor(m.Intrare.Nume, tensor)]);
            var t = iesiri.First(o => o.Name == m.Iesire.Nume).AsTensor<float>();
            // The output is taken as NCHW and only the first batch and first channel are copied,
            // through the flat index y * w + x.
            int h = t.Dimensions[2], w = t.Dimensions[3];
            var dense = (t as DenseTensor<float> ?? t.ToDenseTensor()).Buffer.Span;
            var harta = new float[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) harta[y, x] = dense[y * w + x];
            return harta;
        }
        finally { panza?.Dispose(); }
    }

    public Task<IReadOnlyList<RegiuneDetectata>> DetecteazaAsync(Raster imagine, string context, CancellationToken ct)
        => Task.FromResult(Detecteaza(imagine, out _));

    /// <param name="latimePanza">Lățimea panzei, în locul celei din manifest.</param>
    /// <param name="inaltimePanza">Înălțimea panzei, în locul celei din manifest.</param>
    /// <param name="unghiLiber">Fără împărțirea componentelor și fără unghiul comun: fiecare
    /// rând își păstrează orientarea proprie.</param>
    public IReadOnlyList<RegiuneDetectata> Detecteaza(Raster imagine, out HartaText harta, int? latimePanza = null,
        int? inaltimePanza = null, bool unghiLiber = false)
    {
        var logits = Harta(imagine, out var asezare, latimePanza, inaltimePanza);
        int h = logits.GetLength(0), w = logits.GetLength(1);
        int pas = _pachet.Manifest.Iesire.PasOrizontal;

        var prob = new float[h, w];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) prob[y, x] = 1f / (1f + MathF.Exp(-logits[y, x]));

        double micsorare = _pachet.Manifest.Iesire.Micsorare ?? 0.5;
        var regiuni = new List<RegiuneDetectata>();
        // A cell whose probability equals the threshold is kept, because only values strictly
        // below it are rejected.
        var unitati = Componente(prob, (float)(_pachet.Manifest.Iesire.Prag ?? 0.5));
        if (!unghiLiber)
            unitati = unitati.SelectMany(k => ImparteRanduri(k.puncte)).Select(p => (p,
                p.Average(q => (double)prob[q.y, q.x]))).ToList();   // (puncte, medie prob)
        // NaN means the slant was too large to impose. Every line then keeps its own PCA
        // orientation, because aliniati is false.
        double unghi = unghiLiber ? double.NaN : UnghiComun(unitati.Select(k => k.puncte));
        bool aliniati = !double.IsNaN(unghi);
        foreach (var (puncte, medie) in unitati)
        {
            // Fewer than 3 cells give no usable orientation or extent, so such components are
            // skipped.
            if (puncte.Count < 3) continue;
            var (c, ux, uy, lung, lat) = DreptunghiOrientat(puncte, aliniati, aliniati ? unghi : 0);
            // dreptunghiul se mărește după factorul de micșorare: lățimea se împarte la el,
            // lungimea crește cu partea rămasă din lățimea mărită
            double r = lat / micsorare, s = lung + (1 - micsorare) * r;
            var colturi = new[] { (-s / 2, -r / 2), (s / 2, -r / 2), (s / 2, r / 2), (-s / 2, r / 2) };
            var patrulater = colturi.Select(p => new Punct(
                ((c.X + ux.X * p.Item1 + uy.X * p.Item2) * pas - asezare.DeplasareX) / asezare.Scala,
                ((c.Y + ux.Y * p.Item1 + uy.Y * p.Item2) * pas - asezare.DeplasareY) / asezare.Scala)).ToList();
            regiuni.Add(new RegiuneDetectata("rand", patrulater, medie));
        }
        harta = new HartaText(prob, asezare, pas);
        return regiuni;
    }

    internal static List<(List<(int x, int y)> puncte, double medie)> Componente(float[,] prob, float prag)
    {
        int h = prob.GetLength(0), w = prob.GetLength(1);
        var vazut = new bool[h, w];
        var rezultat = new List<(List<(int, int)>, double)>();
        var coada = new Queue<(int x, int y)>();
        for (int y0 = 0; y0 < h; y0++)
            for (int x0 = 0; x0 < w; x0++)
            {
                // Flood fill with 4-connectivity. Diagonal neighbours do not join components.
                if (vazut[y0, x0] || prob[y0, x0] < prag) continue;
                var puncte = new List<(int, int)>();
                double suma = 0;
                vazut[y0, x0] = true; coada.Enqueue((x0, y0));
                while (coada.Count > 0)
                {
                    var (x, y) = coada.Dequeue();
                    puncte.Add((x, y)); suma += prob[y, x];
                    foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                    {
                        int nx = x + dx, ny = y + dy;
                        if (nx < 0 || ny < 0 || nx >= w || ny >= h || vazut[ny, nx] || prob[ny, nx] < prag)
                            continue;
                        vazut[ny, nx] = true; coada.Enqueue((nx, ny));
                    }
                }
                rezultat.Add((puncte, suma / puncte.Count));
            }
        return rezultat;
    }

    /// <summary>
    /// Împarte recursiv o componentă prin valea profilului de proiecție orizontală,
    /// dacă valea e destul de adâncă (≤0.35× minimul dintre maximele de o parte și de alta);
    /// părțile cu cel puțin 3 puncte se împart mai departe.
    /// </summary>
    internal static List<List<(int x, int y)>> ImparteRanduri(List<(int x, int y)> puncte)
    {
        int y0 = puncte.Min(p => p.y);
        int hProiectie = puncte.Max(p => p.y) - y0 + 1;
        // Components fewer than 4 rows tall are never split.
        if (hProiectie < 4) return [puncte];
        var proiectie = new int[hProiectie];
        foreach (var p in puncte) proiectie[p.y - y0]++;
        int taietura = -1, val = int.MaxValue;
        // The first and last rows are excluded, so both sides of a valley always have at least one
        // row.
        for (int i = 1; i < hProiectie - 1; i++)
        {
            int maxStanga = proiectie.Take(i).Max(), maxDreapta = proiectie.Skip(i + 1).Max();
            // The comparison is strict, so among equally deep valleys the upper one wins.
            if (proiectie[i] > 0.35 * Math.Min(maxStanga, maxDreapta) || proiectie[i] >= val) continue;
            val = proiectie[i]; taietura = i;      // cea mai adâncă vale
        }
        if (taietura < 0) return [puncte];
        var rezultat = new List<List<(int, int)>>();
        // The valley row itself belongs to neither part, and its points are dropped.
        foreach (var parte in new[] { puncte.Where(p => p.y - y0 < taietura).ToList(),
                                      puncte.Where(p => p.y - y0 > taietura).ToList() })
            if (parte.Count >= 3)
                rezultat.AddRange(ImparteRanduri(parte));
        return rezultat;
    }

    /// <summary>
    /// Unghiul COMUN al rândurilor: PCA pe componentele cu cel puțin 20 de puncte, păstrând
    /// doar pe cele alungite (raport ≥25), unghiurile reduse mod 90°, apoi mediana ponderată
    /// cu numărul de puncte. Sub 0.3° dă 0, peste 10° dă NaN.
    /// </summary>
    internal static double UnghiComun(IEnumerable<List<(int x, int y)>> componente)
    {
        var unghiuri = new List<(double u, int n)>();
        foreach (var k in componente.Where(k => k.Count >= 20))
        {
            var (unghi, raport) = Pca(k);
            if (raport < 25) continue;
            // The angle is folded into [-45°, 45°], so vertical and horizontal axes agree. For
            // example, 88° becomes -2°.
            unghiuri.Add((unghi - Math.Round(unghi / (Math.PI / 2)) * (Math.PI / 2), k.Count));
        }
        if (unghiuri.Count == 0) return 0;
        var sortate = unghiuri.OrderBy(x => x.u).ToList();
        // This is a weighted median, and tinta uses integer division. For example, weights 30, 30
        // and 40 give tinta = 50. The cumulative sum reaches 60 > 50 at the second angle, so that
        // angle is chosen.
        int tinta = sortate.Sum(x => x.n) / 2, cum = 0;
        double u0 = sortate[^1].u;
        foreach (var (u, n) in sortate)
        {
            if ((cum += n) > tinta) { u0 = u; break; }
        }
        double grade = Math.Abs(u0) * 180 / Math.PI;
        // Below 0.3° the slant is treated as none. Above 10° it is rejected, and NaN is returned.
        return grade < 0.3 ? 0 : grade > 10 ? double.NaN : u0;
    }

    /// <summary>
    /// Axa principală (PCA, unghi în radiani + raportul valorilor proprii) a centrelor
    /// celulelor dintr-o componentă.
    /// </summary>
    private static (double unghi, double raport) Pca(List<(int x, int y)> puncte)
    {
        double mx = puncte.Average(p => p.x + 0.5), my = puncte.Average(p => p.y + 0.5);
        double a = 0, b = 0, c = 0;
        foreach (var (x, y) in puncte)
        {
            double dx = x + 0.5 - mx, dy = y + 0.5 - my;
            a += dx * dx; b += dy * dy; c += dx * dy;
        }
        double l1 = a + b, d = Math.Sqrt((a - b) * (a - b) + 4 * c * c);
        // The floor on lMin keeps the ratio finite when all points lie on one straight line.
        double lMax = (l1 + d) / 2, lMin = Math.Max(1e-9, (l1 - d) / 2);
        return (0.5 * Math.Atan2(2 * c, a - b), lMax / lMin);
    }

    /// <summary>
    /// Dreptunghi orientat al rândului: direcția PCA a centrelor celulelor (sau unghiul comun,
    /// la multiplu de 90°), axa lungă orientată spre dreapta, apoi întinderea punctelor în
    /// aceste coordonate.
    /// </summary>
    internal static (Punct c, Punct ux, Punct uy, double lung, double lat) DreptunghiOrientat(
        List<(int x, int y)> puncte, bool aliniat = false, double unghiComun = 0)
    {
        double mx = puncte.Average(p => p.x + 0.5), my = puncte.Average(p => p.y + 0.5);
        double a = 0, b = 0, c = 0;
        foreach (var (x, y) in puncte)
        {
            double dx = x + 0.5 - mx, dy = y + 0.5 - my;
            a += dx * dx; b += dy * dy; c += dx * dy;
        }
        double unghi = 0.5 * Math.Atan2(2 * c, a - b);
        // The line's own angle is snapped to the nearest value of the common angle plus k·90°,
        // which keeps its long axis.
        if (aliniat) unghi = unghiComun + Math.Round((unghi - unghiComun) / (Math.PI / 2)) * (Math.PI / 2);
        // With a zero common angle, the axis is rounded to an exact unit vector, so tiny cos/sin
        // errors do not tilt the box.
        var ux = aliniat && unghiComun == 0
            ? new Punct(Math.Round(Math.Cos(unghi)), Math.Round(Math.Sin(unghi)))
            : new Punct(Math.Cos(unghi), Math.Sin(unghi));
        // The long axis always points right, which gives the corners a consistent order.
        if (ux.X < 0) ux = new Punct(-ux.X, -ux.Y);
        var uy = new Punct(-ux.Y, ux.X);

        double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
        foreach (var (x, y) in puncte)
        {
            double dx = x + 0.5 - mx, dy = y + 0.5 - my;
            double pu = dx * ux.X + dy * ux.Y, pv = dx * uy.X + dy * uy.Y;
            minX = Math.Min(minX, pu); maxX = Math.Max(maxX, pu);
            minY = Math.Min(minY, pv); maxY = Math.Max(maxY, pv);
        }
        // The +1 counts whole cells, because the projections measure cell centres.
        double lung = maxX - minX + 1, lat = maxY - minY + 1;
        double v = (minY + maxY) / 2;
        if (aliniat)
        {
            // lățimea e înălțimea medie pe benzile de-a lungul axei, centrată pe media punctelor
            int benzi = puncte.Select(p => (int)Math.Floor((p.x + 0.5 - mx) * ux.X + (p.y + 0.5 - my) * ux.Y))
                .Distinct().Count();
            // Example: 60 points spread over 20 bands give a width of 3 cells.
            lat = (double)puncte.Count / Math.Max(1, benzi);
            // The box is centred on the mean of the points across the axis, not on the midpoint of
            // their extent.
            v = 0;
        }
        var centru = new Punct(mx + ux.X * (minX + maxX) / 2 + uy.X * v,
                               my + ux.Y * (minX + maxX) / 2 + uy.Y * v);
        return (centru, ux, uy, lung, lat);
    }

    public void Dispose() => _sesiune.Dispose();
}
