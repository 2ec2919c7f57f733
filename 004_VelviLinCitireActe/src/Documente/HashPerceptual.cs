using System.Numerics;

namespace VelviLin.CitireActe.Documente;

/// <summary>
/// dHash: imaginea în gri e împărțită în 8×9 blocuri mediate; bitul e 1 când
/// blocul din dreapta e mai luminos decât cel din stânga (64 de biți).
/// </summary>
public static class HashPerceptual
{
    public static ulong DHash(Raster imagine)
    {
        using var gri = imagine.InGri();
        var grid = new double[8, 9]; // linii × coloane
        var p = gri.Pixeli;
        for (var linie = 0; linie < 8; linie++)
        {
            for (var coloana = 0; coloana < 9; coloana++)
            {
                // Integer division spreads the remainder across blocks; e.g. a width of 20 gives
                // column edges 0,2,4,6,8,11,13,15,17,20.
                var x0 = coloana * gri.Latime / 9;
                // For images narrower than 9 pixels, Max keeps each block at least one pixel wide,
                // so blocks can overlap.
                var x1 = Math.Max(x0 + 1, (coloana + 1) * gri.Latime / 9);
                var y0 = linie * gri.Inaltime / 8;
                var y1 = Math.Max(y0 + 1, (linie + 1) * gri.Inaltime / 8);
                double suma = 0;
                int numar = 0;
                for (var y = y0; y < y1 && y < gri.Inaltime; y++)
                {
                    for (var x = x0; x < x1 && x < gri.Latime; x++)
                    {
                        suma += p[y * gri.Pas + x];
                        numar++;
                    }
                }
                grid[linie, coloana] = numar > 0 ? suma / numar : 0.0;
            }
        }
        ulong hash = 0;
        var bit = 0;
        for (var linie = 0; linie < 8; linie++)
        for (var coloana = 0; coloana < 8; coloana++)
        {
            // Bits are filled row by row, with bit 0 at the top-left pair; changing this order
            // changes every stored hash.
            if (grid[linie, coloana + 1] > grid[linie, coloana]) hash |= 1UL << bit;
            bit++;
        }
        return hash;
    }

    /// <summary>Distanța Hamming (număr diferențe de biți); 0 = același hash.</summary>
    public static int Distanta(ulong a, ulong b) => BitOperations.PopCount(a ^ b);
}
