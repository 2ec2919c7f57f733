using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.Documente;

/// <summary>
/// Omografie 3×3, pentru corecția perspectivei.
/// </summary>
public sealed class Omografie
{
    public double[] H { get; } // pe linii: [m00, m01, m02, m10, ..., m22]

    public Omografie(double[] h)
    {
        if (h.Length != 9) throw new ArgumentException("O omografie are 9 coeficienți.", nameof(h));
        H = (double[])h.Clone();
    }

    /// <summary>Aplică omografia unui punct (împărțire cu homogenizare).</summary>
    public Punct Aplica(Punct p)
    {
        // Points where w is 0 lie at infinity and give infinite or NaN coordinates.
        var w = H[6] * p.X + H[7] * p.Y + H[8];
        return new Punct((H[0] * p.X + H[1] * p.Y + H[2]) / w,
                         (H[3] * p.X + H[4] * p.Y + H[5]) / w);
    }

    /// <summary>Calculează omografia care mapează EXACT 4 corespondențe din → în (rezolvare 8×8).</summary>
    public static Omografie DinPatruPuncte(IReadOnlyList<Punct> din, IReadOnlyList<Punct> in_)
    {
        // Each pair gives two linear equations, so four pairs fill the 8×9 augmented system
        // exactly.
        if (din.Count != 4 || in_.Count != 4) throw new ArgumentException("Sunt necesare exact 4 perechi de puncte.");

        var sistem = new double[8, 9];
        for (var i = 0; i < 4; i++)
        {
            var (x, y, u, v) = (din[i].X, din[i].Y, in_[i].X, in_[i].Y);
            // u·(g·x+h·y+1) = a·x+b·y+c ; v·(g·x+h·y+1) = d·x+e·y+f
            double[] r0 = [x, y, 1, 0, 0, 0, -u * x, -u * y, u];
            // The last column holds the right-hand side, because h22 is fixed to 1.
            double[] r1 = [0, 0, 0, x, y, 1, -v * x, -v * y, v];
            for (var j = 0; j < 9; j++) { sistem[2 * i, j] = r0[j]; sistem[2 * i + 1, j] = r1[j]; }
        }
        var sol = RezolvaGauss(sistem);
        // Fixing h22 = 1 fails for mappings whose true h22 is 0; the solver then throws on a
        // singular pivot.
        return new Omografie([sol[0], sol[1], sol[2], sol[3], sol[4], sol[5], sol[6], sol[7], 1]);
    }

    /// <summary>Omografia inversă (adjuncta împărțită la determinant).</summary>
    public Omografie Inversa()
    {
        // Determinant 3×3 clasic; o omografie singulară nu are inversă.
        var h = H;
        var det = h[0] * (h[4] * h[8] - h[5] * h[7])
                - h[1] * (h[3] * h[8] - h[5] * h[6])
                + h[2] * (h[3] * h[7] - h[4] * h[6]);
        // The 1e-12 threshold is absolute, so a matrix with very small coefficients can be
        // rejected even though it is invertible.
        if (Math.Abs(det) < 1e-12)
            throw new InvalidOperationException("Omografia nu este inversabilă (puncte coliniare).");
        return new Omografie([
            (h[4] * h[8] - h[5] * h[7]) / det, (h[2] * h[7] - h[1] * h[8]) / det, (h[1] * h[5] - h[2] * h[4]) / det,
            (h[5] * h[6] - h[3] * h[8]) / det, (h[0] * h[8] - h[2] * h[6]) / det, (h[2] * h[3] - h[0] * h[5]) / det,
            (h[3] * h[7] - h[4] * h[6]) / det, (h[1] * h[6] - h[0] * h[7]) / det, (h[0] * h[4] - h[1] * h[3]) / det]);
    }

    private static double[] RezolvaGauss(double[,] a)
    {
        const int n = 8;
        for (var c = 0; c < n; c++)
        {
            var piv = c;
            // Partial pivoting picks the row with the largest magnitude to limit rounding error.
            for (var r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
            if (Math.Abs(a[piv, c]) < 1e-12) throw new InvalidOperationException("Puncte degenerate (trei coliniare?).");
            if (piv != c) for (var k = 0; k <= n; k++) (a[c, k], a[piv, k]) = (a[piv, k], a[c, k]);
            // Gauss-Jordan elimination clears above and below the pivot, so each solution is read
            // directly as rhs divided by the diagonal.
            for (var r = 0; r < n; r++)
            {
                if (r == c) continue;
                var f = a[r, c] / a[c, c];
                if (f == 0) continue;
                for (var k = c; k <= n; k++) a[r, k] -= f * a[c, k];
            }
        }
        var sol = new double[n];
        for (var i = 0; i < n; i++) sol[i] = a[i, n] / a[i, i];
        return sol;
    }
}

/// <summary>Rectificarea (warping) imaginii prin interpolare bilineară.</summary>
public static class Geometrie
{
    /// <summary>
    /// Rectifică imaginea: pentru fiecare pixel destinație, citește sursa prin
    /// omografia dreptunghi destinație → colțuri, cu interpolare bilineară.
    /// </summary>
    public static (Raster Imagine, Omografie Omografie) Rectifica(Raster sursa, IReadOnlyList<Punct> colturi, int latime, int inaltime)
    {
        // A non-positive height is also reported under the width parameter's name.
        if (latime <= 0 || inaltime <= 0) throw new ArgumentOutOfRangeException(nameof(latime));

        // Destinația: dreptunghiul de ieșire.
        var omografie = Omografie.DinPatruPuncte(
            [new Punct(0, 0), new Punct(latime, 0), new Punct(latime, inaltime), new Punct(0, inaltime)],
            colturi);
        var dest = new Raster(latime, inaltime, sursa.Canale, sursa.Dpi);
        var s = sursa.Pixeli;
        var d = dest.Pixeli;
        var canale = sursa.Canale;
        var w = sursa.Latime;
        var h = sursa.Inaltime;
        var pasS = sursa.Pas;
        var pasD = dest.Pas;
        var invH = omografie.H;
        var a = invH[0]; var b = invH[1]; var c = invH[2];
        var dd = invH[3]; var e = invH[4]; var f = invH[5];
        var g = invH[6]; var i = invH[7]; var k = invH[8];
        for (var yd = 0; yd < inaltime; yd++)
        {
            // Sampling at the pixel centre (+0.5) and subtracting 0.5 in the source keeps a
            // half-pixel shift out of the result.
            var syd = yd + 0.5;
            for (var xd = 0; xd < latime; xd++)
            {
                var sxd = xd + 0.5;
                var wg = g * sxd + i * syd + k;
                // xSursa and ySursa are the source x and y of the destination pixel centre.
                var xSursa = (a * sxd + b * syd + c) / wg - 0.5;
                var ySursa = (dd * sxd + e * syd + f) / wg - 0.5;

                var x0 = (int)Math.Floor(xSursa);
                var y0 = (int)Math.Floor(ySursa);
                var fx = xSursa - x0;             // Ponderi ale celor patru vecini
                var fy = ySursa - y0;

                var iDest = yd * pasD + xd * canale;
                // The fast path requires all four neighbours to be inside; anything touching the
                // edge goes through Pixel.
                if (x0 >= 0 && y0 >= 0 && x0 + 1 < w && y0 + 1 < h)
                {
                    // Cale rapidă: toți cei 4 vecini sunt în imagine, indexare directă.
                    var i00 = y0 * pasS + x0 * canale;
                    var i10 = i00 + pasS;
                    for (var cx = 0; cx < canale; cx++)
                    {
                        var v00 = s[i00 + cx];
                        var v01 = s[i00 + canale + cx];
                        var v10 = s[i10 + cx];
                        var v11 = s[i10 + canale + cx];
                        var valoare = v00 * (1 - fx) * (1 - fy) + v01 * fx * (1 - fy) + v10 * (1 - fx) * fy + v11 * fx * fy;
                        d[iDest + cx] = (byte)Math.Clamp(Math.Round(valoare), 0, 255);
                    }
                }
                else
                {
                    for (var cx = 0; cx < canale; cx++)
                    {
                        var v00 = Pixel(sursa, s, x0, y0, cx);
                        var v01 = Pixel(sursa, s, x0 + 1, y0, cx);
                        var v10 = Pixel(sursa, s, x0, y0 + 1, cx);
                        var v11 = Pixel(sursa, s, x0 + 1, y0 + 1, cx);
                        var valoare = v00 * (1 - fx) * (1 - fy) + v01 * fx * (1 - fy) + v10 * (1 - fx) * fy + v11 * fx * fy;
                        d[iDest + cx] = (byte)Math.Clamp(Math.Round(valoare), 0, 255);
                    }
                }
            }
        }
        return (dest, omografie);
    }

    // În afara imaginii: alb. La un pixel dincolo de margine se repetă pixelul de pe margine;
    // mai departe, alb.
    private static double Pixel(Raster r, Span<byte> p, int x, int y, int k)
    {
        // A sample one pixel outside the border repeats the border pixel; further out it is white
        // (255).
        if (x < -1 || y < -1 || x > r.Latime || y > r.Inaltime) return 255;
        x = Math.Clamp(x, 0, r.Latime - 1);
        y = Math.Clamp(y, 0, r.Inaltime - 1);
        return p[y * r.Pas + x * r.Canale + k];
    }

    /// <summary>Rotește imaginea cu multipli de 90°.</summary>
    public static Raster Roteste(Raster s, int grade)
    {
        // Normalises negative angles: -90 becomes 270.
        var g = ((grade % 360) + 360) % 360;
        if (g % 90 != 0) throw new ArgumentException("Doar multipli de 90 de grade.", nameof(grade));
        // A rotation of 0 still returns a new copy, so the caller always owns the result.
        if (g == 0) return s.Cloneaza();
        var laturiInversate = g is 90 or 270;
        // For 90 and 270 the width and height are swapped.
        var l = laturiInversate ? s.Inaltime : s.Latime;
        var i = laturiInversate ? s.Latime : s.Inaltime;
        var canale = s.Canale;
        var dest = new Raster(l, i, canale, s.Dpi);
        var ss = s.Pixeli;
        var dd = dest.Pixeli;
        for (var y = 0; y < i; y++)
            for (var x = 0; x < l; x++)
            {
                var (xs, ys) = g switch
                {
                    90  => (y, s.Inaltime - 1 - x),
                    180 => (s.Latime - 1 - x, s.Inaltime - 1 - y),
                    _   => (s.Latime - 1 - y, x) // 270°: CCW
                };
                ss.Slice(ys * s.Pas + xs * canale, canale).CopyTo(dd.Slice(y * dest.Pas + x * canale, canale));
            }
        return dest;
    }

    /// <summary>Ordonează cele 4 colțuri: SS, SD, JD, JS.</summary>
    public static Punct[] OrdoneazaColturi(IReadOnlyList<Punct> p)
    {
        if (p.Count != 4) throw new ArgumentException("Sunt necesare 4 colțuri.", nameof(p));
        var (cx, cy) = (p.Average(t => t.X), p.Average(t => t.Y));
        // Sorting by angle around the centroid gives a consistent winding order; in image
        // coordinates, with y pointing down, that is clockwise on screen.
        var ordonate = p.OrderBy(t => Math.Atan2(t.Y - cy, t.X - cx)).ToArray();
        // The corner with the smallest x+y is taken as top-left, and the sequence is rotated to
        // start there.
        var start = Array.IndexOf(ordonate, ordonate.MinBy(t => t.X + t.Y));
        return Enumerable.Range(0, 4).Select(i => ordonate[(start + i) % 4]).ToArray();
    }

    /// <summary>
    /// Verifică dacă cele 4 colțuri ordonate formează un patrulater degenerat:
    /// arie sub 16 px², un unghi aplatizat sau un contur neconvex.
    /// </summary>
    public static bool EsteDegenerat(IReadOnlyList<Punct> colturi, double raportMinim = 0.02)
    {
        if (colturi.Count != 4) return true;

        var aria = Arie(colturi);
        // The negated comparison also rejects NaN area, which plain aria < 16 would let through.
        if (!(aria >= 16)) return true; // degenerat sau NaN

        var convex = 0; // +1 sau -1, odată ce a fost văzut un vârf nedegenerat
        for (var i = 0; i < 4; i++)
        {
            var prev = colturi[(i + 3) % 4];
            var pt = colturi[i];
            var next = colturi[(i + 1) % 4];
            // The sign of this cross product tells which way the corner turns; every corner must
            // turn the same way.
            var cross = (pt.X - prev.X) * (next.Y - pt.Y) - (pt.Y - prev.Y) * (next.X - pt.X);

            // `cross`/2 e aria triunghiului format de cele două muchii ale vârfului
            if (Math.Abs(cross) / 2.0 < raportMinim * aria) return true;

            var sign = Math.Sign(cross);
            // A sign of 0 cannot reach this point, because a zero cross product already fails the
            // area test above.
            if (convex != 0 && sign != convex) return true; // patrulater neconvex
            convex = sign;
        }
        return false;
    }

    // Aria poligonului (formula lui Gauss), indiferent de sensul de parcurgere.
    public static double Arie(IReadOnlyList<Punct> p)
    {
        double s = 0;
        for (var i = 0; i < p.Count; i++)
        {
            var a = p[i];
            var b = p[(i + 1) % p.Count];
            // The shoelace sum is signed; taking Abs at the end makes the result independent of
            // winding direction.
            s += a.X * b.Y - b.X * a.Y;
        }
        return Math.Abs(s) / 2.0;
    }
}
