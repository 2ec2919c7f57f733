using VelviLin.Core.PdfEditor.Motor;
using System.Collections.Generic;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Stergerea unei adnotari care nu e in sistemul nostru (facute cu alte
/// programe): adnotarea e scoasa din document si indexul ei e retinut
/// in lista adnotarilor straine sterse a fiecarei pagini afectate.
/// </summary>
public class StergeAdnotareStrainaCommand : PdfCommand
{
    private DocumentPdfium _document;
    private int _indexPagina;
    private int _indexAdnotare;
    private IReadOnlyList<PdfPageItem> _pagini;

    public StergeAdnotareStrainaCommand(DocumentPdfium document, int indexPagina, int indexAdnotare, IReadOnlyList<PdfPageItem> pagini)
    {
        _document = document;
        _indexPagina = indexPagina;
        _indexAdnotare = indexAdnotare;
        _pagini = pagini;
    }

    /// <summary>
    /// Toate paginile afectate de stergere.
    /// </summary>
    public override IEnumerable<PdfPageItem> PaginiDesenate => _pagini;

    public override void Execute()
    {
        // The third argument picks the direction: true removes and false restores, which keeps
        // Execute and Undo symmetric.
        AdnotariStraine.SeteazaAscunsa(_document, _indexPagina, _indexAdnotare, true);
        // The annotation index is added to every affected page, not only to the page at
        // _indexPagina, so each one skips it when redrawn.
        foreach (var pagina in _pagini)
            pagina.StraineSterse.Add(_indexAdnotare);
    }

    public override void Undo()
    {
        AdnotariStraine.SeteazaAscunsa(_document, _indexPagina, _indexAdnotare, false);
        // Undo removes the index only once per page; if the same index was added twice, one copy
        // stays.
        foreach (var pagina in _pagini)
            pagina.StraineSterse.Remove(_indexAdnotare);
    }
}
