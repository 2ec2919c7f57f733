/*
 * Removes a batch of annotations from their pages' lists as one undoable step, recording each
 * one's index during Execute so Undo can put it back in place.
 */
using VelviLin.Core.PdfEditor.Adnotari;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Stergerea uneia sau mai multor adnotari, dintr-o singura comanda -
/// pus/scos in/din aceeasi lista a paginii.
/// </summary>
public class StergeAdnotariCommand : PdfCommand
{
    private readonly List<(PdfPageItem Pagina, Adnotare Adnotare)> _sterse;
    private List<(PdfPageItem Pagina, int Pozitie, Adnotare Adnotare)> _pozitii;

    public StergeAdnotariCommand(IEnumerable<(PdfPageItem Pagina, Adnotare Adnotare)> sterse)
    {
        _sterse = sterse.ToList();
        _pozitii = new List<(PdfPageItem, int, Adnotare)>();
    }

    public override IEnumerable<PdfPageItem> PaginiDesenate => _sterse.Select(x => x.Pagina).Distinct();

    public override bool DoarAdnotari => true;

    public override void Execute()
    {
        // Positions are taken on each Execute, so a redo uses the current lists. Annotations no
        // longer in their list (index -1) are dropped and never reinserted.
        _pozitii = _sterse
            .Select(x => (x.Pagina, Pozitie: x.Pagina.Adnotari.IndexOf(x.Adnotare), x.Adnotare))
            .Where(x => x.Pozitie >= 0)
            .OrderBy(x => x.Pozitie)
            .ToList();
        foreach (var (pagina, _, adnotare) in _pozitii)
            pagina.Adnotari.Remove(adnotare);
    }

    public override void Undo()
    {
        // Ascending order rebuilds each list: [a,b,c,d] minus b(1) and d(3) gives [a,c], then
        // inserting b at 1 and d at 3 restores it. Math.Min clamps any index past the end.
        foreach (var (pagina, pozitie, adnotare) in _pozitii)
            pagina.Adnotari.Insert(Math.Min(pozitie, pagina.Adnotari.Count), adnotare);
    }
}
