using VelviLin.Core.PdfEditor.Adnotari;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Adaugarea unei adnotari noi, create in editorul nativ, pe o pagina.
/// Merge pe canalul PaginaDesenata (adnotarea traieste in PdfPageItem.Adnotari).
/// </summary>
public class AdaugaAdnotareCommand : PdfCommand
{
    private PdfPageItem _pagina;
    private Adnotare _adnotare;

    public AdaugaAdnotareCommand(PdfPageItem pagina, Adnotare adnotare)
    {
        _pagina = pagina;
        _adnotare = adnotare;
    }

    /// <summary>
    /// Pagina afectata de comanda.
    /// </summary>
    public override PdfPageItem PaginaDesenata => _pagina;

    /// <summary>
    /// Comanda afecteaza doar adnotarile paginii.
    /// </summary>
    public override bool DoarAdnotari => true;

    /// <summary>
    /// Adds at the end of the page's list; Undo removes by reference, so the same instance must be
    /// kept and no equal copy may be on the list before it.
    /// </summary>
    public override void Execute() => _pagina.Adnotari.Add(_adnotare);

    /// <summary>
    /// Undo assumes Execute ran and the annotation is still on this page; otherwise Remove finds
    /// nothing and changes nothing.
    /// </summary>
    public override void Undo() => _pagina.Adnotari.Remove(_adnotare);
}
