using System.Collections.Generic;

namespace VelviLin.Core.PdfEditor;

/// <summary>Un pas anulabil al editorului PDF.</summary>
public abstract class PdfCommand
{
    public abstract void Execute();

    public abstract void Undo();

    /// <summary>Pagina redesenată de comandă; null când comanda schimbă paginile documentului.</summary>
    public virtual PdfPageItem PaginaDesenata => null;

    /// <summary>Paginile redesenate de comandă.</summary>
    public virtual IEnumerable<PdfPageItem> PaginiDesenate =>
        PaginaDesenata != null ? new[] { PaginaDesenata } : System.Array.Empty<PdfPageItem>();

    /// <summary>Comanda atinge doar adnotările, nu ordinea sau forma paginilor.</summary>
    public virtual bool DoarAdnotari => false;
}

/// <summary>Istoria de anulare/refacere a editorului PDF.</summary>
public sealed class PdfCommandManager
{
    private readonly Stack<PdfCommand> _anulare = new();
    private readonly Stack<PdfCommand> _refacere = new();

    public bool CanUndo => _anulare.Count > 0;

    public bool CanRedo => _refacere.Count > 0;

    /// <summary>Ultima comandă aplicată; null la începutul istoriei.</summary>
    public PdfCommand Ultima => _anulare.Count > 0 ? _anulare.Peek() : null;

    public void Execute(PdfCommand comanda)
    {
        comanda.Execute();
        _anulare.Push(comanda);
        // A new step drops the steps that were undone before it.
        _refacere.Clear();
    }

    /// <summary>Anulează ultima comandă și o întoarce; null când nu e nimic de anulat.</summary>
    public PdfCommand Undo()
    {
        if (_anulare.Count == 0) return null;
        var comanda = _anulare.Pop();
        comanda.Undo();
        _refacere.Push(comanda);
        return comanda;
    }

    /// <summary>Reface ultima comandă anulată și o întoarce; null când nu e nimic de refăcut.</summary>
    public PdfCommand Redo()
    {
        if (_refacere.Count == 0) return null;
        var comanda = _refacere.Pop();
        comanda.Execute();
        _anulare.Push(comanda);
        return comanda;
    }

    public void Goleste()
    {
        _anulare.Clear();
        _refacere.Clear();
    }
}
