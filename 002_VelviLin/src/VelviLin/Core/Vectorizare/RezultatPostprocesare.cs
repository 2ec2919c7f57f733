/*
 * Collects the counts and output contours of one post-processing run; every counter and the gap
 * area start at zero.
 */
using System.Windows;

namespace VelviLin.Core.Vectorizare;

public sealed class RezultatPostprocesare
{
    public int Reparate { get; set; }

    public int Desfacute { get; set; }

    public int BucatiNoi { get; set; }

    public int Aruncate { get; set; }

    public int VarfuriInainte { get; set; }

    public int VarfuriDupa { get; set; }

    public int TepiTaiati { get; set; }

    public int VarfuriGeneralizate { get; set; }

    public int GoluriInchise { get; set; }
    public double AriaGolurilor { get; set; }

    public int GoluriLasate { get; set; }
    /// <summary>
    /// The list reference cannot be replaced, so contours are added to it in place.
    /// </summary>
    public List<List<Point>> Contururi { get; } = new();
}
