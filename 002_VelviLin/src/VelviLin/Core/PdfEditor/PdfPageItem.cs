using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// O pagină din editor: sursa ei (originalul, un PDF extern sau o pagină albă), rotația, marcajul de
/// împărțire și adnotările aplicației. La salvare devine o <see cref="PaginaDeScris"/>.
/// </summary>
public sealed class PdfPageItem : INotifyPropertyChanged
{
    private BitmapSource _miniatura;

    public SursaPagina Source { get; init; }

    /// <summary>Indexul (0-based) paginii în documentul sursei ei.</summary>
    public int OriginalIndex { get; init; }

    /// <summary>Documentul extern al paginii, pentru <see cref="SursaPagina.Externa"/>.</summary>
    public SursaPdfExterna Externa { get; init; }

    /// <summary>Documentul deschis și indexul din care se randează pagina; null la pagina albă.</summary>
    public (DocumentPdfium, int)? SursaMotor { get; init; }

    /// <summary>Mărimea paginii în puncte, fără rotația din editor.</summary>
    public Size MarimePuncte { get; set; }

    /// <summary>Rotația adăugată în editor, în grade (0..359).</summary>
    public int Rotation { get; set; }

    public List<Adnotare> Adnotari { get; init; } = new();

    /// <summary>Indicii, pe pagina sursă, ai adnotărilor aplicației preluate în <see cref="Adnotari"/>;
    /// la salvare se scot și se scriu din nou din listă.</summary>
    public List<int> IndiciPreluate { get; init; } = new();

    /// <summary>Indicii adnotărilor altor programe șterse de pe pagină.</summary>
    public List<int> StraineSterse { get; init; } = new();

    /// <summary>Documentul se împarte după această pagină.</summary>
    public bool SplitDupa { get; set; }

    public int VersiuneMiniatura { get; set; }

    public bool AreAdnotari => Adnotari.Count > 0;

    public int NumarAdnotari => Adnotari.Count;

    public BitmapSource Miniatura
    {
        get => _miniatura;
        set
        {
            _miniatura = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Miniatura)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>O copie a paginii, cu adnotările ei copiate sub identificatori noi.</summary>
    public PdfPageItem Clone() => new()
    {
        Source = Source,
        OriginalIndex = OriginalIndex,
        Externa = Externa,
        SursaMotor = SursaMotor,
        MarimePuncte = MarimePuncte,
        Rotation = Rotation,
        Adnotari = Adnotari.Select(a => a.Cloneaza(true)).ToList(),
        IndiciPreluate = IndiciPreluate.ToList(),
        StraineSterse = StraineSterse.ToList(),
        Miniatura = Miniatura,
    };

    /// <summary>Pagina așa cum o scrie <see cref="ScriitorPdf.Construieste"/>; adnotările se copiază,
    /// ca scrierea în fundal să nu vadă editările de după.</summary>
    public PaginaDeScris PentruScriere() => new(
        Source, OriginalIndex, Externa, MarimePuncte, Rotation,
        Adnotari.Select(a => a.Cloneaza()).ToList(),
        IndiciPreluate.Concat(StraineSterse).Distinct().ToList());
}
