/*
 * Holds the tuning values for contour post-processing, each settable and preset to a default; this
 * class itself neither reads nor checks them, so any value is accepted.
 */
using System.Windows;

namespace VelviLin.Core.Vectorizare;

public sealed class OptiuniPostprocesare
{
    public double TolerantaSimplificare { get; set; } = 0.3;

    public double UnghiMinimColt { get; set; } = 8.0;

    public double PragGeneralizare { get; set; } = 4.0;

    public bool ReparaAutointersectii { get; set; } = true;

    public bool DesparteScurgerile { get; set; } = true;

    public double LatimeGat { get; set; } = 2.5;

    public double AriaMinima { get; set; } = 20.0;

    public double LatimeMaximaGol { get; set; } = 3.0;
}
