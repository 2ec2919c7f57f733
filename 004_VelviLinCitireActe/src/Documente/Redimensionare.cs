/*
 * Resizes a raster in two separable passes. Precomputed 1-D weight tables map each destination
 * column and row to source indices. A horizontal pass writes float rows at destination width, and
 * a vertical pass blends those rows into bytes. Area averaging is used only when neither axis
 * grows; otherwise both axes use bilinear weights. Gri converts colour input to one channel first
 * and disposes the temporary copy.
 */
namespace VelviLin.CitireActe.Documente;

/// <summary>
/// Scalarea imaginilor: bilineară la mărire, pe arie la micșorare (pixelii sursă
/// acoperiți contribuie proporțional — filtru box, se evită aliasing-ul).
/// </summary>
public static class Redimensionare
{
    /// <summary>Imaginea convertită în gri și scalată.</summary>
    public static Raster Gri(Raster sursa, int latime, int inaltime)
    {
        // For a single-channel source gri stays null, so using disposes nothing and the caller's
        // raster is resized directly.
        using var gri = sursa.Canale == 1 ? null : sursa.InGri();
        return Imagine(gri ?? sursa, latime, inaltime);
    }

    public static Raster Imagine(Raster sursa, int latime, int inaltime)
    {
        var canale = sursa.Canale;
        var latimeSursa = sursa.Latime;
        var inaltimeSursa = sursa.Inaltime;
        // Pe arie doar dacă nicio dimensiune nu se mărește; altfel bilinear pe ambele axe.
        var decimeaza = latimeSursa >= latime && inaltimeSursa >= inaltime;

        var ponderiLatimea  = Tabel(latimeSursa, latime,  decimeaza);
        var ponderiInaltime = Tabel(inaltimeSursa, inaltime, decimeaza);

        // DPI scales with the horizontal ratio only; e.g. 300 dpi at 1000→500 px becomes 150.
        var rezultat = new Raster(latime, inaltime, canale, sursa.Dpi * latime / latimeSursa);
        var latimeRand = latime * canale;
        // Holds every source row at destination width, so the vertical pass can read any source
        // row the height table names.
        var orizontal = new float[inaltimeSursa * latimeRand];
        var linie    = new float[latimeRand];
        try
        {
            var sursaPixeli   = sursa.Pixeli;
            var pasSursa = sursa.Pas;

            // Trecere 1 — orizontal: fiecare linie a sursei → rând scalat pe orizontală
            for (var linieSursa = 0; linieSursa < inaltimeSursa; linieSursa++)
            {
                var rand  = sursaPixeli.Slice(linieSursa * pasSursa, pasSursa);
                var randScalat = orizontal.AsSpan(linieSursa * latimeRand, latimeRand);
                for (var xd = 0; xd < latime; xd++)
                {
                    for (var c = 0; c < canale; c++)
                    {
                        float sum = 0;
                        // Weights for destination column xd occupy the Index/Pondere entries from
                        // Inceput[xd] up to, but not including, Inceput[xd + 1].
                        for (int s = ponderiLatimea.Inceput[xd]; s < ponderiLatimea.Inceput[xd + 1]; s++)
                            sum += rand[ponderiLatimea.Index[s] * canale + c] * ponderiLatimea.Pondere[s];
                        randScalat[xd * canale + c] = sum;
                    }
                }
            }

            // Trecere 2 - vertical: câte un rând destinație, din rândurile buffer-ului orizontal
            var destinatie = rezultat.Pixeli;
            for (var yd = 0; yd < inaltime; yd++)
            {
                // linie accumulates across several source rows, so it must be zeroed before each
                // destination row.
                Array.Clear(linie);
                for (int s = ponderiInaltime.Inceput[yd]; s < ponderiInaltime.Inceput[yd + 1]; s++)
                {
                    var randOrizontal = orizontal.AsSpan(ponderiInaltime.Index[s] * latimeRand, latimeRand);
                    var pondere = ponderiInaltime.Pondere[s];
                    for (var x = 0; x < latimeRand; x++) linie[x] += randOrizontal[x] * pondere;
                }
                var randDestinatie = destinatie.Slice(yd * latimeRand, latimeRand);
                for (var x = 0; x < latimeRand; x++)
                    randDestinatie[x] = (byte)Math.Clamp((int)MathF.Round(linie[x]), 0, 255);
            }
        }
        finally
        {
            // Buffers are cleared even when an exception is thrown, so intermediate pixel values
            // do not linger in memory.
            Array.Clear(orizontal);
            Array.Clear(linie);
        }
        return rezultat;
    }

    /// <summary>
    /// Compressed-row layout: Inceput has dest + 1 offsets into the parallel Index and Pondere
    /// arrays.
    /// </summary>
    private sealed record TabelPonderi(int[] Inceput, int[] Index, float[] Pondere);

    /// <summary>
    /// Ponderi 1-D. Pe arie: fiecare pixel sursă contribuie proporțional cu acoperirea lui;
    /// bilinear: cei doi vecini ai centrului pixelului destinație.
    /// </summary>
    private static TabelPonderi Tabel(int sursa, int dest, bool arie)
    {
        var scara = (double)sursa / dest;
        var inceput  = new int[dest + 1];
        var index   = new List<int>(dest * 2);
        var ponderi = new List<float>(dest * 2);
        var acoperiri = new List<double>(); // reutilizat

        for (var i = 0; i < dest; i++)
        {
            inceput[i] = index.Count;
            if (arie)
            {
                double inceputArie = i * scara;
                double sfirsitArie = inceputArie + scara;
                double acoperireTotala = 0;
                acoperiri.Clear();
                // Example: 5 source, 2 dest, scara 2.5; pixel 1 spans 2.5–5.0, so j = 2, 3, 4 with
                // coverage 0.5, 1, 1, normalised to 0.2, 0.4, 0.4.
                for (var j = (int)inceputArie; j < Math.Min(sursa, (int)Math.Ceiling(sfirsitArie)); j++)
                {
                    var acoperire = Math.Min(sfirsitArie, j + 1) - Math.Max(inceputArie, j);
                    if (acoperire <= 0) continue;
                    index.Add(j);
                    acoperiri.Add(acoperire);
                    acoperireTotala += acoperire;
                }
                // Dividing by the total makes each destination pixel's weights sum to 1; the 1e-9
                // floor avoids division by zero.
                foreach (var w in acoperiri) ponderi.Add((float)(w / Math.Max(acoperireTotala, 1e-9)));
            }
            else
            {
                // Maps the destination pixel centre into source coordinates; e.g. 2→4 px, i=1:
                // centru = 1.5·0.5 − 0.5 = 0.25, giving weight 0.75 on pixel 0 and 0.25 on pixel
                // 1.
                double centru = (i + 0.5) * scara - 0.5;
                centru = Math.Clamp(centru, 0, sursa - 1);
                var x0 = (int)centru;
                // At the last source index x1 equals x0, so both weights land on the same pixel.
                var x1 = Math.Min(x0 + 1, sursa - 1);
                var frac = centru - x0;
                index.Add(x0); ponderi.Add((float)(1 - frac));
                index.Add(x1); ponderi.Add((float)frac);
            }
        }
        inceput[dest] = index.Count;
        return new TabelPonderi(inceput, index.ToArray(), ponderi.ToArray());
    }
}
