/*
 * Runs a CTC text-recognition model over line images and turns its per-step log-probabilities into
 * text, per-character confidences and horizontal positions. RecunoasteAsync resizes each line to
 * the model's input height and groups lines of similar width into batches. RuleazaLot builds a
 * normalized, padded tensor for each batch and splits the model output into one matrix per line.
 * Decodeaza reads each matrix greedily, ignoring steps that only saw padding, and attaches a
 * DecodorRand that keeps the matrix and each character's step span. Positions come out in resized
 * pixels and are scaled back to the original width before each result is stored at its line's
 * original index.
 */
using System.Runtime.InteropServices;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Modele;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace VelviLin.CitireActe.ModA.Recunoastere;

/// <summary>Recunoaștere CTC greedy pe un pachet de model cu ieșire CTC.</summary>
public sealed class RecunoastereCtc : IRecunoastereText
{
    const int LotMaxim = 32;
    /// <summary>
    /// Batch widths are rounded up to a multiple of at least this, even when the manifest asks for
    /// a smaller multiple.
    /// </summary>
    const int MultipluLot = 32;

    private readonly PachetModel _pachet;
    private readonly SesiuneModel _sesiune;
    private readonly string _alfabet;
    private readonly int _inaltime;

    public string Nume => "recunoastere-ctc";
    public string Versiune => $"{_pachet.Manifest.Id}@{_pachet.Manifest.Versiune}";

    /// <exception cref="PachetModelInvalidException">Ieșirea nu e CTC.</exception>
    public RecunoastereCtc(PachetModel pachet, SesiuneModel sesiune)
    {
        if (pachet.Manifest.Iesire.Tip != "ctc")
            throw new PachetModelInvalidException(pachet.Manifest.Id, "ieșirea nu e CTC");
        _pachet = pachet;
        _sesiune = sesiune;
        // Decodeaza reads class c, for c other than blank, as character c - 1 of this text.
        _alfabet = File.ReadAllText(pachet.Cale(pachet.Manifest.Iesire.Alfabet ?? "alfabet.txt"), System.Text.Encoding.UTF8);
        // Index 2 is taken as the height, matching the [batch, 1, height, width] tensor built in
        // RuleazaLot.
        _inaltime = pachet.Manifest.Intrare.Forma[2];
    }

    public Task<IReadOnlyList<IpotezaText>> RecunoasteAsync(IReadOnlyList<Raster> linii, OptiuniRecunoastere optiuni, CancellationToken ct)
    {
        // Results are written by original index, so the output order matches linii even though
        // batches run in width order.
        IpotezaText[] rezultate = new IpotezaText[linii.Count];
        // Each entry is a new raster, resized or cloned, so disposing all of them in finally
        // leaves the caller's lines alone.
        Raster[] redimensionate = linii.Select(l => Redimensioneaza(l)).ToArray();
        try
        {
            List<int> index = Enumerable.Range(0, linii.Count).OrderBy(i => redimensionate[i].Latime).ToList();
            int start = 0;
            while (start < index.Count)
            {
                ct.ThrowIfCancellationRequested();
                int sfarsit = start + 1;
                // A batch grows while it has fewer than LotMaxim lines and the next line is at
                // most twice as wide as the first, narrowest one; e.g. widths 100, 180, 210 give
                // batches [100, 180] and [210].
                while (sfarsit < index.Count && sfarsit - start < LotMaxim
                    && redimensionate[index[sfarsit]].Latime <= 2 * redimensionate[index[start]].Latime)
                    sfarsit++;
                List<int> lot = index.GetRange(start, sfarsit - start);
                // The sort makes the batch's last line its widest, so every line fits this width.
                int latimeLot = RotunjesteLatimea(redimensionate[lot[^1]].Latime, MultipluLot);
                float[][,] iesiri = RuleazaLot(lot.Select(i => redimensionate[i]).ToList(), latimeLot);
                for (int j = 0; j < lot.Count; j++)
                {
                    // Passing the line's own resized width keeps steps produced over padding out
                    // of the decode.
                    IpotezaText ipoteza = Decodeaza(iesiri[j], redimensionate[lot[j]].Latime, optiuni.SetCaractere);
                    // Positions are in resized pixels; e.g. a 300 px line resized to 150 px gives
                    // factor 2.
                    double factor = (double)linii[lot[j]].Latime / redimensionate[lot[j]].Latime;
                    rezultate[lot[j]] = ipoteza with
                    {
                        PozitiiCaractere = ipoteza.PozitiiCaractere?.Select(x => x * factor).ToList()
                    };
                }
                start = sfarsit;
            }
        }
        finally
        {
            foreach (Raster r in redimensionate)
                r.Dispose();
        }
        return Task.FromResult<IReadOnlyList<IpotezaText>>(rezultate);
    }

    /// <summary>Rândul la înălțimea de intrare, latime proporțională, min 4 px.</summary>
    private Raster Redimensioneaza(Raster linie)
    {
        // E.g. a 300×64 line with input height 32 becomes 150 px wide.
        int latimeNoua = Math.Max(4, (int)Math.Round((double)linie.Latime * _inaltime / linie.Inaltime));
        return linie.Inaltime != _inaltime || linie.Latime != latimeNoua || linie.Canale != 1
            ? Redimensionare.Gri(linie, latimeNoua, _inaltime)
            : linie.Cloneaza();
    }

    /// <summary>Lățimea rotunjită în sus la un multiplu al LatimeMultiplu (și cel puțin al multipluMinim).</summary>
    private int RotunjesteLatimea(int latime, int multipluMinim)
    {
        int pas = Math.Max(Math.Max(1, _pachet.Manifest.Intrare.LatimeMultiplu), multipluMinim);
        // Integer round-up: width 150 with step 32 gives (150 + 31) / 32 * 32 = 160.
        return (latime + pas - 1) / pas * pas;
    }

    /// <summary>Așază rândul redimensionat la stânga pe lățimea rotunjită, umplând restul cu Completare.</summary>
    internal Raster Pregateste(Raster linie, out int latimeUtila)
    {
        using Raster redimensionat = Redimensioneaza(linie);
        latimeUtila = redimensionat.Latime;
        int latime = RotunjesteLatimea(latimeUtila, 1);
        Raster pregatit = new(latime, _inaltime, 1);
        // Padding is stored as a raw pixel value here; RuleazaLot normalizes it along with the
        // pixels.
        pregatit.Pixeli.Fill((byte)_pachet.Manifest.Intrare.Completare);
        for (int y = 0; y < _inaltime; y++)
            redimensionat.Rand(y).CopyTo(pregatit.Pixeli.Slice(y * latime, latimeUtila));
        return pregatit;
    }

    /// <summary>Un rând pregătit → matricea logp [pasi × clase] (pasul = pas_orizontal pixeli).</summary>
    internal float[,] Ruleaza(Raster pregatit) => RuleazaLot([pregatit], pregatit.Latime)[0];

    /// <summary>Mai multe rânduri pe lățimea comună a lotului → câte o matrice logp per rând.</summary>
    private float[][,] RuleazaLot(IReadOnlyList<Raster> randuri, int latime)
    {
        var manifest = _pachet.Manifest;
        NormalizareIntrare n = manifest.Intrare.Normalizare;
        // The padding byte is normalized like real pixels, so the columns left unwritten past
        // narrower lines hold the same value as padded pixels.
        float completareModel = (float)(manifest.Intrare.Completare * n.Scala + n.Deplasare);

        var tensor = new DenseTensor<float>([randuri.Count, 1, _inaltime, latime]);
        var tampon = tensor.Buffer.Span;
        tampon.Fill(completareModel);
        for (int b = 0; b < randuri.Count; b++)
        {
            Raster r = randuri[b];
            for (int y = 0; y < _inaltime; y++)
            {
                var rand = r.Rand(y);
                // Row y of line b starts at (b * height + y) * width in the flat buffer; only the
                // first r.Latime columns are overwritten.
                var zona = tampon.Slice((b * _inaltime + y) * latime, r.Latime);
                for (int x = 0; x < r.Latime; x++)
                    zona[x] = (float)(rand[x] * n.Scala + n.Deplasare);
            }
        }

        using var iesiri = _sesiune.Sesiune.Run([NamedOnnxValue.CreateFromTensor(manifest.Intrare.Nume, tensor)]);
        var t = iesiri.First(o => o.Name == manifest.Iesire.Nume).AsTensor<float>();
        int pasi = t.Dimensions[1];
        int clase = t.Dimensions[2];
        var tamponIesire = (t as DenseTensor<float> ?? t.ToDenseTensor()).Buffer.Span;
        float[][,] matrici = new float[randuri.Count][,];
        for (int b = 0; b < randuri.Count; b++)
        {
            matrici[b] = new float[pasi, clase];
            // Each line's block is copied straight into the row-major storage of a [steps,
            // classes] array.
            tamponIesire.Slice(b * pasi * clase, pasi * clase)
                  .CopyTo(MemoryMarshal.CreateSpan(ref matrici[b][0, 0], pasi * clase));
        }
        return matrici;
    }

    /// <summary>Decodare greedy: argmax per pas (restricționat la setCaractere dacă e dat), fuziune, blanks; Încredere = exp(Σ log p maxime). Poziții: mijlocul pașilor fiecărui caracter, înmulțit cu Iesire.PasOrizontal pixeli.</summary>
    internal IpotezaText Decodeaza(float[,] logp, int latimeUtila, string? setCaractere)
    {
        // Ceiling division drops trailing steps that only cover padding; e.g. useful width 150
        // with horizontal step 4 keeps 38 steps.
        int pasi = Math.Min(logp.GetLength(0), (latimeUtila + _pachet.Manifest.Iesire.PasOrizontal - 1) / _pachet.Manifest.Iesire.PasOrizontal);
        int clase = logp.GetLength(1);
        int blank = _pachet.Manifest.Iesire.Blank;
        System.Text.StringBuilder sb = new();
        List<double> increderi = [];
        List<(int Start, int Sfarsit)> pasiCaractere = [];
        double logSiguranta = 0;
        int precedent = blank;

        for (int t = 0; t < pasi; t++)
        {
            int optim = blank;
            float maxim = float.NegativeInfinity;
            for (int c = 0; c < clase; c++)
                if (c == blank || setCaractere is null || setCaractere.Contains(_alfabet[c - 1]))
                    if (logp[t, c] > maxim)
                    {
                        maxim = logp[t, c];
                        optim = c;
                    }

            // Every step's winning log-probability, blanks included, is added, so longer lines
            // tend to get lower confidence.
            logSiguranta += maxim;
            // A character is emitted when the winner is not blank and differs from the previous
            // winner; a blank between two equal winners makes the character appear twice.
            if (optim != blank && optim != precedent)
            {
                sb.Append(_alfabet[optim - 1]);
                increderi.Add(Math.Exp(maxim));
                pasiCaractere.Add((t, t));
            }
            else if (optim != blank && increderi.Count > 0)
            {
                // Repetiție fuzionată cu caracterul precedent: creditează caracterul păstrat
                // (încredere maximă, lărgirea limitelor de pas).
                increderi[^1] = Math.Max(increderi[^1], Math.Exp(maxim));
                pasiCaractere[^1] = (pasiCaractere[^1].Start, t);
            }
            precedent = optim;
        }

        int pas = _pachet.Manifest.Iesire.PasOrizontal;
        // Midpoint of the step span plus half a step, times the step width; e.g. steps 3 to 5 with
        // step 4 give (4 + 0.5) * 4 = 18 px.
        List<double> pozitii = pasiCaractere.Select(p => ((p.Start + p.Sfarsit) / 2d + 0.5) * pas).ToList();
        // The decoder gets the trimmed step count, so its slices leave out padding steps.
        return new(sb.ToString(), Math.Exp(logSiguranta), [], increderi, pozitii)
        {
            Decodor = new DecodorRand(logp, pasi, pasiCaractere, _alfabet, blank)
        };
    }

    /// <summary>
    /// Disposing the recognizer also disposes the session passed to its constructor.
    /// </summary>
    public void Dispose() => _sesiune.Dispose();
}
