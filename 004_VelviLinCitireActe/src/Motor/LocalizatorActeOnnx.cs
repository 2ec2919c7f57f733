/*
 * Finds the acts on a page with an ONNX model that outputs a map of act logits. The page is
 * letterboxed to the model's input size, the logits go through a sigmoid, and each connected
 * component above the threshold becomes an oriented rectangle. That rectangle is mapped from map
 * cells back to page pixels. The session passed to the constructor is disposed with this object.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.ModA.Clasificare;
using VelviLin.CitireActe.ModA.Detectie;
using VelviLin.CitireActe.Modele;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Localizatorul de acte ca model (pachetul <c>loc-acte</c>, ieșire <c>harta_acte</c>): harta de
/// logits «act prezent» pe panza letterbox, cu pasul din manifest. Sigmoidul trece pragul,
/// componentele conexe dau actele, iar dreptunghiul orientat al fiecăreia se aduce înapoi pe pagină.
/// </summary>
public sealed class LocalizatorActeOnnx : ILocalizatorActe, IDisposable
{
    private readonly PachetModel _pachet;
    private readonly SesiuneModel _sesiune;

    public LocalizatorActeOnnx(PachetModel pachet, SesiuneModel sesiune)
    {
        // The constructor rejects any package whose output type is not harta_acte.
        if (pachet.Manifest.Iesire.Tip != "harta_acte")
            throw new PachetModelInvalidException(pachet.Manifest.Id, "nu e un localizator de acte");
        _pachet = pachet;
        _sesiune = sesiune;
    }

    /// <summary>
    /// When the manifest has no threshold, 0.5 is used.
    /// </summary>
    public IReadOnlyList<ActLocalizat> Localizeaza(Raster pagina)
        => Localizeaza(pagina, (float)(_pachet.Manifest.Iesire.Prag ?? 0.5));

    /// <summary>Actele cu probabilitatea peste <paramref name="prag"/>.</summary>
    public IReadOnlyList<ActLocalizat> Localizeaza(Raster pagina, float prag)
    {
        var prob = Probabilitati(pagina, out var asezare);
        int pas = _pachet.Manifest.Iesire.PasOrizontal;
        var acte = new List<ActLocalizat>();
        foreach (var (puncte, medie) in DetectorRanduriOnnx.Componente(prob, prag))
        {
            // Components with fewer than three cells are skipped before a rectangle is fitted.
            if (puncte.Count < 3) continue;
            var (c, ux, uy, lung, lat) = DetectorRanduriOnnx.DreptunghiOrientat(puncte);
            // Each corner is the centre plus half the length along ux and half the width along uy,
            // in map cells. It is multiplied by the stride to get canvas pixels, then the
            // letterbox offset is removed and the result divided by the scale. Example: cell x 10,
            // stride 4, offset 8, scale 0.5 gives (40 − 8) / 0.5 = 64 page px.
            var colturi = new[] { (-lung / 2, -lat / 2), (lung / 2, -lat / 2), (lung / 2, lat / 2), (-lung / 2, lat / 2) }
                .Select(p => new Punct(
                    ((c.X + ux.X * p.Item1 + uy.X * p.Item2) * pas - asezare.DeplasareX) / asezare.Scala,
                    ((c.Y + ux.Y * p.Item1 + uy.Y * p.Item2) * pas - asezare.DeplasareY) / asezare.Scala))
                .ToList();
            acte.Add(new ActLocalizat(colturi, medie));
        }
        return acte;
    }

    /// <summary>Probabilitatea maximă de «act prezent» pe imagine.</summary>
    public double ProbabilitateMaxima(Raster pagina)
        => Probabilitati(pagina, out _).Cast<float>().DefaultIfEmpty(0f).Max();

    private float[,] Probabilitati(Raster pagina, out Letterbox.Asezare asezare)
    {
        var m = _pachet.Manifest;
        // The input shape is read as NCHW: index 3 is the width and index 2 the height.
        using var panza = Letterbox.Panza(pagina, m.Intrare.Forma[3], m.Intrare.Forma[2], (byte)m.Intrare.Completare, out asezare);
        var tensor = Letterbox.CaTensor(panza, m.Intrare.Normalizare);
        using var iesiri = _sesiune.Sesiune.Run([NamedOnnxValue.CreateFromTensor(m.Intrare.Nume, tensor)]);
        var t = iesiri.First(o => o.Name == m.Iesire.Nume).AsTensor<float>();
        int h = t.Dimensions[2], w = t.Dimensions[3];
        // Only the first h×w values of the buffer are read, which is the map of the first batch
        // item and channel.
        var dense = (t as DenseTensor<float> ?? t.ToDenseTensor()).Buffer.Span;
        var prob = new float[h, w];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) prob[y, x] = 1f / (1f + MathF.Exp(-dense[y * w + x]));
        return prob;
    }

    /// <summary>
    /// The session is disposed here; the package is not.
    /// </summary>
    public void Dispose() => _sesiune.Dispose();
}
