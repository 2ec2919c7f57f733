using VelviLin.Core.PdfEditor.Adnotari;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Modificarea in-place a unei adnotari existente (produs al editorului
/// nativ). Stocheaza COPII ale starii inainte/dupa si le copiaza in
/// adnotare la Execute/Undo.
/// </summary>
public class ModificaAdnotareCommand : PdfCommand
{
    private PdfPageItem _pagina;
    private Adnotare _adnotare;
    private readonly Adnotare _inainte;
    private readonly Adnotare _dupa;

    public ModificaAdnotareCommand(PdfPageItem pagina, Adnotare adnotare, Adnotare inainte, Adnotare dupa)
    {
        _pagina = pagina;
        _adnotare = adnotare;
        // Snapshots are cloned so later edits to the caller's objects cannot change what Undo and
        // Redo restore.
        _inainte = inainte.Cloneaza(false);
        _dupa = dupa.Cloneaza(false);
    }

    public override PdfPageItem PaginaDesenata => _pagina;

    public override bool DoarAdnotari => true;

    /// <summary>
    /// Pentru reselectarea dupa un eventual refresh al paginii.
    /// </summary>
    public Adnotare Adnotare => _adnotare;

    /// <summary>
    /// Copies state into the same instance instead of replacing it, so the page list and the
    /// selection keep their reference.
    /// </summary>
    public override void Execute() => _adnotare.CopiazaDin(_dupa);

    public override void Undo() => _adnotare.CopiazaDin(_inainte);
}
