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
    /// Builds the add menu lazily as an iterator: the items are created each time the sequence is
    /// enumerated, so every enumeration yields new menu objects and their order here is the order
    /// shown.
    /// </summary>
    private IEnumerable<object> ElementeMeniuAdaugare()
    {
        yield return A(baa.cal.BHT(), baa.cal.BHt(), new Action(S));
        yield return A(baa.cal.BHU(), baa.cal.BHu(), new Action(s));
        yield return A(baa.cal.aSb(), baa.cal.BHV(), new Action(T));
        yield return A(baa.cal.BHv(), baa.cal.BHW(), new Action(t));
        yield return A(baa.cal.BHw(), baa.cal.BHX(), new Action(U));
        yield return new Separator();
        yield return A(baa.cal.BHx(), baa.cal.BHY(), new Action(u));
        yield return A(baa.cal.BHy(), baa.cal.BHZ(), new Action(V));
        yield return new Separator();

        var meniuSabloane = new MenuItem { Header = baa.cal.BHz(), Icon = a(baa.cal.BhA()) };
        foreach (var (nume, xml) in Sabloane)
            meniuSabloane.Items.Add(A(nume, null, () => A(FisierReguli.DinFragment(xml).ToArray())));
        yield return meniuSabloane;

        yield return new Separator();
        yield return A(baa.cal.Bha(), baa.cal.aRx(), new Action(E));
    }

    #endregion
}
