/*
 * Lazily yields the entries of the rule editor's add menu. There is one entry per rule node kind,
 * each calling AdaugaNod with that kind, followed by separators, a submenu built from Sabloane,
 * and a final paste entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MenuItem = System.Windows.Controls.MenuItem;
using RuleEngine;

namespace VelviLin.Content;

public partial class RuleEditorView
{
    #region Fisiere reguli: arbore + stari

    /// <summary>
    /// Because this is an iterator, a fresh set of menu objects is built on each enumeration.
    /// </summary>
    private IEnumerable<object> ElementeMeniuAdaugare()
    {
        yield return Elem(baa.cal.BHT(), baa.cal.BHt(), () => AdaugaNod(TipNodRegula.Daca));
        yield return Elem(baa.cal.BHU(), baa.cal.BHu(), () => AdaugaNod(TipNodRegula.PentruFiecare));
        yield return Elem(baa.cal.aSb(), baa.cal.BHV(), () => AdaugaNod(TipNodRegula.Seteaza));
        yield return Elem(baa.cal.BHv(), baa.cal.BHW(), () => AdaugaNod(TipNodRegula.Apeleaza));
        yield return Elem(baa.cal.BHw(), baa.cal.BHX(), () => AdaugaNod(TipNodRegula.Mesaj));
        yield return new Separator();
        yield return Elem(baa.cal.BHx(), baa.cal.BHY(), () => AdaugaNod(TipNodRegula.Sectiune));
        yield return Elem(baa.cal.BHy(), baa.cal.BHZ(), () => AdaugaNod(TipNodRegula.Comentariu));
        yield return new Separator();

        var meniuSabloane = new MenuItem { Header = baa.cal.BHz(), Icon = Imagine(baa.cal.BhA()) };
        // The template XML is parsed inside the deferred action, not while the menu is built, and
        // all of its nodes are passed together as one array.
        foreach (var (nume, xml) in Sabloane)
            meniuSabloane.Items.Add(Elem(nume, null, () => InsereazaNoduri(FisierReguli.DinFragment(xml).ToArray())));
        yield return meniuSabloane;

        yield return new Separator();
        // Paste sits last, after its own separator.
        yield return Elem(baa.cal.Bha(), baa.cal.aRx(), Lipeste);
    }

    #endregion
}
