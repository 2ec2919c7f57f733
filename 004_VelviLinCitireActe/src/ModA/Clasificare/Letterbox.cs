namespace VelviLin.CitireActe.ModA.Clasificare;

using Microsoft.ML.OnnxRuntime.Tensors;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Modele;

/// <summary>
/// Pregătirea intrării modelelor: aducerea paginii la o <b>latură fixă</b> prin <b>letterbox</b>
/// (redimensionare cu păstrarea proporțiilor, completare neutră) și conversia în tensor.
/// </summary>
public static class Letterbox
{
    /// <summary>Letterbox pe panză pătrată, fără a întoarce așezarea
    /// (vezi <see cref="Panza"/>).</summary>
    public static Raster Patrat(Raster sursa, int latura, byte completare)
        => Panza(sursa, latura, latura, completare, out _);

    /// <summary>
    /// Letterbox pe panză <b>dreptunghiulară</b>:
    /// imaginea e scalată uniform cât să <i>încapă</i> în panză (min pe axe, proporțiile păstrate)
    /// și centrată; restul panzei cade pe <paramref name="completare"/>.
    /// Întoarce rasterul de panză + asezarea (<see cref="Asezare"/>) cu care se aliniază
    /// rezultatul înapoi.
    /// </summary>
    public static Raster Panza(Raster sursa, int latime, int inaltime, byte completare, out Asezare asezare)
    {
        // The smaller axis ratio makes the whole page fit. A 2000x1000 page on a 640x640 canvas
        // gets scale 0.32 and becomes 640x320.
        double scala = Math.Min((double)latime / sursa.Latime, (double)inaltime / sursa.Inaltime);
        // The floor of 1 keeps a very thin page from rounding to a zero-sized image.
        int scLatime = Math.Max(1, (int)Math.Round(sursa.Latime * scala));
        int scInaltime = Math.Max(1, (int)Math.Round(sursa.Inaltime * scala));
        using var redim = Redimensionare.Imagine(sursa, scLatime, scInaltime);

        var panza = new Raster(latime, inaltime, 3, 0, null);
        // Fill the whole canvas first; the copy below then overwrites only the image area.
        panza.Pixeli.Fill(completare);
        // Integer halving puts any odd leftover pixel on the right or bottom. In the 640x320
        // example, y0 = 160.
        int x0 = (latime - scLatime) / 2, y0 = (inaltime - scInaltime) / 2;
        var dest = panza.Pixeli;
        for (int r = 0; r < scInaltime; r++)
        {
            var sr = redim.Rand(r);
            var dr = dest.Slice(((r + y0) * latime + x0) * 3, scLatime * 3);
            // Three-channel rows copy straight across. Any other source is read as one channel per
            // pixel and repeated into R, G and B.
            if (redim.Canale == 3) sr.CopyTo(dr);
            else
                for (int c = 0; c < scLatime; c++)
                    dr[c * 3] = dr[c * 3 + 1] = dr[c * 3 + 2] = sr[c];
        }
        // The placement maps document to canvas as x * scala + x0, which HartaText applies before
        // dividing by its step.
        asezare = new Asezare(scala, x0, y0);
        return panza;
    }

    /// <summary>Panza RGB → tensorul NCHW [1, 3, H, W], fiecare intensitate normalizată ca în
    /// recunoaștere: i × Scala + Deplasare.</summary>
    public static DenseTensor<float> CaTensor(Raster panza, NormalizareIntrare n)
    {
        int h = panza.Inaltime, w = panza.Latime, c = panza.Canale;
        var tensor = new DenseTensor<float>([1, 3, h, w]);
        var t = tensor.Buffer.Span;
        var px = panza.Pixeli;
        for (int k = 0; k < 3; k++)
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    t[(k * h + y) * w + x] = (float)(px[(y * w + x) * c + (c == 3 ? k : 0)] * n.Scala + n.Deplasare);
        return tensor;
    }

    /// <summary>Transformarea letterbox: scala uniformă + deplasarea centrală. Inversa sa
    /// aliniază harta de probabilități înapoi la spațiul documentului.</summary>
    public sealed record Asezare(double Scala, int DeplasareX, int DeplasareY);
}
