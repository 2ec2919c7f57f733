using System.Windows;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Index spațial pe grilă uniformă peste dreptunghiurile de încadrare ale entităților.
///
/// Fiecare entitate e trecută în toate celulele pe care le atinge încadrarea ei. Entitățile
/// fără încadrare validă sau care ating mai mult de MaximCelulePeEntitate celule stau într-o
/// listă separată, returnată la orice interogare.
/// </summary>
public sealed class IndexEntitati
{
    /// <summary>Maxim celule per entitate — peste aceasta, entitatea vine în <see cref="_preaMari"/>.</summary>
    private const int MaximCelulePeEntitate = 64;

    /// <summary>
    /// Cheia celulei: coordonata grilă (x, y) a celulei,
    /// codată pe 64 biți — 32 pentru coloană, 32 pentru rând.
    /// </summary>
    private readonly Dictionary<long, List<EditorEntity>> _celule = new();

    /// <summary>
    /// Entitățile fără încadrare validă sau care ating mai mult de MaximCelulePeEntitate celule.
    /// Le returnăm mereu.
    /// </summary>
    private readonly List<EditorEntity> _preaMari = new();

    /// <summary>Latura unei celule în unități CAD — evaluată pe mărimea medie a entităților.</summary>
    private double _latura = 1.0;
    private double _originX;
    private double _originY;
    private bool _construit;

    /// <summary>
    /// Construiește indexul pornind de la lista de entități.
    /// Latura celulei e cea mai mare dintre mărimea medie a unei entități și
    /// a 512-a parte din întinderea totală a desenului.
    /// </summary>
    public void Construieste(IReadOnlyList<EditorEntity> entitati)
    {
        _celule.Clear();
        _preaMari.Clear();
        _construit = false;

        if (entitati.Count == 0)
        {
            return;
        }

        // Determină încadrarea globală și mărimea medie a unei entități,
        // ca să stabilească latura celulei: max(medie, global / 512).
        var xMin = double.MaxValue;
        var yMin = double.MaxValue;
        var xMax = double.MinValue;
        var yMax = double.MinValue;
        var sumaMarimi = 0.0;
        var valide = 0;

        foreach (EditorEntity e in entitati)
        {
            Rect b = e.Bounds;
            // Entities with NaN or empty bounds do not count toward the global extent or the mean
            // size.
            if (double.IsNaN(b.X) || double.IsNaN(b.Y) || b.IsEmpty)
            {
                continue;
            }
            xMin = Math.Min(xMin, b.Left);
            xMax = Math.Max(xMax, b.Right);
            yMin = Math.Min(yMin, b.Top);
            yMax = Math.Max(yMax, b.Bottom);
            sumaMarimi += (b.Width + b.Height) / 2.0;
            valide++;
        }

        if (valide == 0)
        {
            return;
        }

        var marimeMedie = sumaMarimi / valide;
        var marimeGlobala = Math.Max(xMax - xMin, yMax - yMin);
        // The side is the larger of the mean size and 1/512 of the extent. For a 10,000-unit
        // drawing with a mean size of 4, the side is 19.53, which caps the grid at about 512 cells
        // per axis.
        _latura = Math.Max(marimeMedie, marimeGlobala / 512.0);

        // If every valid entity has zero size, the side is 0, and 1 is used instead.
        if (_latura <= 0 || double.IsNaN(_latura) || double.IsInfinity(_latura))
        {
            _latura = 1.0;
        }

        // The grid starts at the minimum corner, so valid entities have non-negative cell
        // coordinates.
        _originX = xMin;
        _originY = yMin;

        foreach (EditorEntity e in entitati)
        {
            Rect b = e.Bounds;
            if (double.IsNaN(b.X) || double.IsNaN(b.Y) || b.IsEmpty)
            {
                _preaMari.Add(e);
                continue;
            }

            var col0 = CoordSpatiu(b.Left, _originX);
            var col1 = CoordSpatiu(b.Right, _originX);
            var row0 = CoordSpatiu(b.Top, _originY);
            var row1 = CoordSpatiu(b.Bottom, _originY);

            var numarColoane = (long)col1 - col0 + 1;
            var numarRanduri = (long)row1 - row0 + 1;

            // The multiplication is done in long, so huge spans clamped to int.MaxValue cannot
            // overflow.
            if (numarColoane * numarRanduri > MaximCelulePeEntitate)
            {
                _preaMari.Add(e);
                continue;
            }

            for (long col = col0; col <= col1; col++)
            {
                for (long row = row0; row <= row1; row++)
                {
                    var cheie = Cheie((int)col, (int)row);
                    if (!_celule.TryGetValue(cheie, out List<EditorEntity>? lista))
                    {
                        _celule[cheie] = lista = new List<EditorEntity>();
                    }
                    lista.Add(e);
                }
            }
        }

        _construit = true;
    }

    /// <summary>
    /// Colectează în <paramref name="rezultat"/> entitățile din celulele atinse de zona dată,
    /// plus toate entitățile din <see cref="_preaMari"/>.
    /// Returnează <c>false</c> dacă indexul nu e construit încă.
    /// </summary>
    public bool Colecteaza(Rect zona, HashSet<EditorEntity> rezultat)
    {
        // The index is not built when there are no entities or none has valid bounds. False then
        // tells the caller to search some other way.
        if (!_construit)
        {
            return false;
        }

        // Entitățile din lista separată intră în orice rezultat.
        foreach (EditorEntity e in _preaMari)
        {
            rezultat.Add(e);
        }

        // Celulele acoperite de zonă.
        var col0 = CoordSpatiu(zona.Left, _originX);
        var col1 = CoordSpatiu(zona.Right, _originX);
        var row0 = CoordSpatiu(zona.Top, _originY);
        var row1 = CoordSpatiu(zona.Bottom, _originY);

        for (var col = col0; col <= col1; col++)
        {
            for (var row = row0; row <= row1; row++)
            {
                if (_celule.TryGetValue(Cheie(col, row), out List<EditorEntity>? celula))
                {
                    foreach (EditorEntity e in celula)
                    {
                        rezultat.Add(e);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>Index-ul de coloană sau rând pentru coordonata x/y relativă la origine.</summary>
    private int CoordSpatiu(double valoare, double origine)
    {
        var idx = Math.Floor((valoare - origine) / _latura);
        // Clamping stops a distant or infinite coordinate from overflowing the int cast; NaN
        // passes both tests.
        if (idx < int.MinValue)
        {
            return int.MinValue;
        }
        if (idx > int.MaxValue)
        {
            return int.MaxValue;
        }
        return (int)idx;
    }

    /// <summary>Cheie de 64 biți pentru coordonate grilă (col, row).</summary>
    private static long Cheie(int col, int row) => ((long)col << 32) ^ (uint)row;
}
