namespace VelviLin.CitireActe.ModA.Detectie;

using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Clasificare;

/// <summary>
/// Harta de probabilități de text (grila tensorului) adusă în spațiul documentului
/// prin letterbox (<see cref="Letterbox.Asezare"/>) și prin pasul spațial.
/// </summary>
public sealed class HartaText
{
    /// <summary>Pragul implicit peste care o celulă a grilei e considerată text.</summary>
    public const float PragSlab = 0.3f;

    private readonly float[,] _prob;
    private readonly Letterbox.Asezare _asezare;
    private readonly int _pas;

    /// <param name="prob">Probabilitate(text) per celulă, forma [înălțime_grilă, lățime_grilă].</param>
    /// <param name="pas">Pixeli intrare per celulă.</param>
    public HartaText(float[,] prob, Letterbox.Asezare asezare, int pas)
    {
        _prob = prob;
        _asezare = asezare;
        _pas = pas;
    }

    /// <summary>Fracțiunea celulelor de probabilitate ≥ <paramref name="prag"/>
    /// dintre cele din interiorul poligonului (dat în spațiul documentului).</summary>
    public double Fractie(IReadOnlyList<Punct> poligon, float prag = PragSlab)
    {
        int inalt = _prob.GetLength(0), larg = _prob.GetLength(1);
        // Map each vertex from document space to grid cells: scale, add the letterbox offset, then
        // divide by the step. With Scala 0.5, offset 16 and step 4, x = 100 becomes (50 + 16) / 4
        // = 16.5.
        var peGrila = poligon.Select(p => new Punct(
            (p.X * _asezare.Scala + _asezare.DeplasareX) / _pas,
            (p.Y * _asezare.Scala + _asezare.DeplasareY) / _pas)).ToList();
        // Clamp the bounding box to the grid so a polygon that runs past the page reads no cell
        // out of range.
        int x0 = Math.Max(0, (int)Math.Floor(peGrila.Min(p => p.X)));
        int x1 = Math.Min(larg - 1, (int)Math.Ceiling(peGrila.Max(p => p.X)));
        int y0 = Math.Max(0, (int)Math.Floor(peGrila.Min(p => p.Y)));
        int y1 = Math.Min(inalt - 1, (int)Math.Ceiling(peGrila.Max(p => p.Y)));
        int total = 0, pozitive = 0;
        for (int r = y0; r <= y1; r++)
            for (int c = x0; c <= x1; c++)
            {
                // A cell counts only if its centre lies inside the polygon, so cells the edge
                // barely touches are left out.
                if (!InPoligon(peGrila, c + 0.5, r + 0.5)) continue;
                total++;
                if (_prob[r, c] >= prag) pozitive++;
            }
        // A polygon that covers no cell centre, such as one fully off the grid or degenerate,
        // gives 0 rather than a division by zero.
        return total == 0 ? 0 : (double)pozitive / total;
    }

    /// <summary>Ray-casting.</summary>
    internal static bool InPoligon(IReadOnlyList<Punct> q, double x, double y)
    {
        var inauntru = false;
        // j trails i, which closes the polygon through the last-to-first edge. Horizontal edges
        // fail the first test, so the slope division never divides by zero.
        for (int i = 0, j = q.Count - 1; i < q.Count; j = i++)
            if ((q[i].Y > y) != (q[j].Y > y)
                && x < (q[j].X - q[i].X) * (y - q[i].Y) / (q[j].Y - q[i].Y) + q[i].X)
                inauntru = !inauntru;
        return inauntru;
    }
}
