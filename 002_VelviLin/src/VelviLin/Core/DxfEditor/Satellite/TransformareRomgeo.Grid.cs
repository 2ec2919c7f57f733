using System;

namespace VelviLin.Core.DxfEditor.Satellite;

public sealed partial class TransformareRomgeo
{
  /// <summary>
  /// Interpolarea bicubică (convoluție cubică, a = −0,5) a corecției în fereastra 4×4 din jurul celulei
  /// (<paramref name="c0"/>, <paramref name="r0"/>); <c>false</c> dacă fereastra atinge o celulă fără date.
  /// </summary>
  private bool InterpoleazaBicubic(double[] grid, int c0, int r0, double fc, double fr, out double valoare)
  {
    valoare = 0;
    var fereastra = new FereastraGrid { grid = grid, r = r0, c = c0, coloane = _coloane };
    for (int r = 0; r < 4; r++)
    {
      double rand = 0;
      for (int c = 0; c < 4; c++)
      {
        double v = ValoareGrid(c, r, ref fereastra);
        if (double.IsNaN(v)) return false;
        rand += v * Nucleu(c - 1 - fc);
      }
      valoare += rand * Nucleu(r - 1 - fr);
    }
    return true;
  }

  private static double Nucleu(double x)
  {
    x = Math.Abs(x);
    if (x <= 1) return 1.5 * x * x * x - 2.5 * x * x + 1;
    if (x < 2) return -0.5 * x * x * x + 2.5 * x * x - 4 * x + 2;
    return 0;
  }
}
