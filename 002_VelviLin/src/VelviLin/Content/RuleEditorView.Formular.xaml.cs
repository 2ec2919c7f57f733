/*
 * Fills the right-hand form for the selected rule node and writes the user's edits back into that
 * node. ReconstruiesteFormular is the entry point: it hides every per-type panel and reveals the
 * one for the node's type through a Construieste* method, then refreshes the XML, the
 * plain-language reading and the problem list. The edit handlers return early while _fara is set
 * or when the file is not editable. Otherwise they call MementoPentruSchimbarea (text edits pass a
 * key from CheieNod, one-shot choices pass null), write into _selectat.Nod and finish in
 * ReimprospateazaDupaSchimbareaNodului, which refreshes the view and calls
 * TrateazaModificareaSursei. Any code that assigns control values has to set _fara first, or the
 * handlers would take those assignments for user edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VelviLin.Content.Reguli;
using MahApps.Metro.IconPacks;
using RuleEngine;
namespace VelviLin.Content;

public partial class RuleEditorView : UserControl
{
    /// <summary>Reflectă regula selectată în panoul din dreapta.</summary>
    private void ReconstruiesteFormular()
    {
        // Every control assignment below raises change events, and _fara makes those handlers
        // return early; the finally block clears it even if a builder throws.
        _fara = true;
        try
        {
            NodRegulaVM? vm = _selectat;
            pnlNimic.Visibility = vm == null ? Visibility.Visible : Visibility.Collapsed;
            pnlRegula.Visibility = vm == null ? Visibility.Collapsed : Visibility.Visible;
            if (vm == null)
            {
                // There are three placeholder texts: one for a document with no rules file
                // (_fisier is null), one that invites creating a rule when the file is editable,
                // and one for a file that cannot be saved.
                txtNimic.Text = _fisier == null ? @"Aici apare editorul regulii selectate.

Documentul activ nu este asociat cu un fișier de reguli — regulile componente tipului (ValidareTopografice) nu pot fi editate. Copiază un fișier de reguli alături de GPKG sau XML și editează-l aici." : _modificabil ? @"Aici apare editorul regulii selectate.
Apasă butonul pentru a crea prima regulă în acest fișier." : @"Aici apare editorul regulii selectate.
Fișierul nu poate fi salvat — citește-l separat de export (XML) sau de Setări (componenta)";
                return;
            }
            var nod = vm.Nod;
            insignaRegula.Content = vm.Insigna;
            txtTipRegula.Text = DescrieTipul(nod);
            // The active checkbox and its label appear only for element nodes.
            chkActiva.Visibility = lblActiva.Visibility = nod.EsteElement ? Visibility.Visible : Visibility.Collapsed;
            chkActiva.IsChecked = nod.Activ;
            // OnActivaChanged does not test _modificabil, because in read-only mode the checkbox
            // is disabled here.
            chkActiva.IsEnabled = _modificabil;
            // In read-only mode the header and description are still shown, but the editing form
            // is hidden.
            pnlFormular.Visibility = _modificabil ? Visibility.Visible : Visibility.Collapsed;
            pnlDescriere.Visibility = nod.EsteElement ? Visibility.Visible : Visibility.Collapsed;
            txtDescriere.Text = nod.Descriere ?? string.Empty;
            // All seven type panels are collapsed first so that a panel from the previous
            // selection cannot stay visible; the switch then shows at most one. Necunoscut has no
            // case, so no panel is shown for it.
            foreach (FrameworkElement panou in new FrameworkElement[] { pnlDaca, pnlPentruFiecare, pnlSeteaza, pnlApeleaza, pnlMesaj, pnlSectiune, pnlComentariu })
            {
                panou.Visibility = Visibility.Collapsed;
            }
            switch (nod.Tip)
            {
                case TipNodRegula.Daca:
                    ConstruiesteDaca(vm);
                    break;
                case TipNodRegula.PentruFiecare:
                    ConstruiesteColectie(vm);
                    break;
                case TipNodRegula.Seteaza:
                    ConstruiesteSeteaza(vm);
                    break;
                case TipNodRegula.Apeleaza:
                    ConstruiesteApeleaza(vm);
                    break;
                case TipNodRegula.Mesaj:
                    ConstruiesteMesaj(vm);
                    break;
                case TipNodRegula.Sectiune:
                    pnlSectiune.Visibility = Visibility.Visible;
                    txtTitluSectiune.Text = nod.Text;
                    break;
                case TipNodRegula.Comentariu:
                    pnlComentariu.Visibility = Visibility.Visible;
                    txtComentariu.Text = nod.Text;
                    break;
            }
            // For an unknown element the XML expander is forced open, because the XML is then the
            // only way to edit the node. For other types it keeps whatever state the user left it
            // in.
            expXmlRegula.IsExpanded = nod.Tip == TipNodRegula.Necunoscut || expXmlRegula.IsExpanded;
            ActualizeazaXmlRegula();
            ActualizeazaCitireaRegulii();
            ActualizeazaProblemele();
        }
        finally
        {
            _fara = false;
        }
    }

    /// <summary>
    /// The fallback arm covers Necunoscut and any other type by naming the XML element.
    /// </summary>
    private static string DescrieTipul(NodRegula nod)
        => nod.Tip switch
        {
            TipNodRegula.Daca => "Regulă DACA",
            TipNodRegula.PentruFiecare => "Regulă PENTRU FIECARE",
            TipNodRegula.Seteaza => "ACȚIUNE: Setează atribut",
            TipNodRegula.Apeleaza => "ACȚIUNE: Apelează",
            TipNodRegula.Mesaj => "MESAJ ÎN REZULTAT",
            TipNodRegula.Sectiune => "Secțiune",
            TipNodRegula.Comentariu => "Comentariu",
            _ => $"Element {nod.NumeElement} necunoscut",
        };

    /// <summary>Reconstruiește descrierea regulii în limbă omenească.</summary>
    private void ActualizeazaCitireaRegulii()
    {
        if (_selectat == null)
        {
            return;
        }
        // The sketch is capped at 30 lines. For example, a 45-line sketch shows its first 30 lines
        // followed by "…și încă 15 rânduri".
        string[] rinduri = DescriereRegula.Schita(_selectat.Nod, _selectat.Context).Split('\n');
        txtCitire.Text = rinduri.Length <= 30
            ? string.Join("\n", rinduri)
            : string.Join("\n", rinduri.Take(30)) + $"\n…și încă {rinduri.Length - 30} rânduri";
    }

    private void ActualizeazaProblemele()
    {
        if (_selectat == null)
        {
            return;
        }
        // Only the problems that belong to the selected rule are kept, ordered by ascending
        // Gravitate. ToList materializes them so the list box gets a fixed snapshot.
        lstProblemeRegula.ItemsSource = _probleme
            .Where(ProblemaRegulaSelectata)
            .OrderBy(p => p.Gravitate)
            .Select(CreeazaProblemaVM)
            .ToList();
    }

    /// <summary>
    /// Passing true rebuilds the whole tree and reselects the same node. Passing false refreshes in
    /// place the selected view model, its descendants, the badge, the reading and the XML. Both
    /// paths end in TrateazaModificareaSursei.
    /// </summary>
    private void ReimprospateazaDupaSchimbareaNodului(bool reconstruiesteArborele = false)
    {
        if (_selectat == null)
        {
            return;
        }
        if (reconstruiesteArborele)
        {
            ConstruiesteArbore(false, null, _selectat.Nod);
        }
        else
        {
            foreach (NodRegulaVM descendent in _selectat.CuDescendenti())
            {
                descendent.Reimprospateaza();
            }
            insignaRegula.Content = _selectat.Insigna;
            ActualizeazaCitireaRegulii();
            // The XML text is left alone while the user has unapplied edits in it; overwriting it
            // here would discard them.
            if (!_xmlRegulaEditat)
            {
                ActualizeazaXmlRegula();
            }
        }
        TrateazaModificareaSursei();
    }

    #region Antet

    /// <summary>Activează sau dezactivează regula selectată.</summary>
    private void OnActivaChanged(object sender, RoutedEventArgs e)
    {
        // This handler writes through SeteazaActiva rather than directly into the node.
        if (_fara || _selectat == null)
        {
            return;
        }
        SeteazaActiva(_selectat, chkActiva.IsChecked == true);
    }

    private void OnDescriereChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea descrierii regulii", _selectat.Nod));
        // A blank or whitespace-only description is stored as null, and anything else is trimmed,
        // so "  Verificare  " becomes "Verificare".
        _selectat.Nod.Descriere = string.IsNullOrWhiteSpace(txtDescriere.Text) ? null : txtDescriere.Text.Trim();
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region Daca

    private void ConstruiesteDaca(NodRegulaVM vm)
    {
        pnlDaca.Visibility = Visibility.Visible;
        // The condition text is parsed into rows. The tipCamp callback resolves each field label's
        // type in the node's context so that each row can choose a suitable editor.
        _conditie = ConditieSimpla.Din(vm.Nod.Conditie, tipCamp: eticheta => CatalogReguli.TipCale(eticheta, vm.Context));
        rbToate.IsChecked = _conditie.Toate;
        rbOricare.IsChecked = !_conditie.Toate;
        // The raw text is loaded as well, so switching to text mode needs no conversion.
        txtConditie.Text = vm.Nod.Conditie;
        ReconstruiesteRandurile();
        // This must run after ReconstruiesteRandurile because it overrides the row-related
        // visibilities according to the text-mode checkbox.
        AplicaModConditie();
    }

    private void ReconstruiesteRandurile()
    {
        // Old row views are discarded together with their event subscriptions. The early return
        // still leaves the list empty.
        lstRanduri.Children.Clear();
        if (_conditie == null || _selectat == null)
        {
            return;
        }
        foreach (RandConditie rand in _conditie.Randuri)
        {
            // One view per row. Rows are read-only when the file is not editable.
            RandConditieView view = new(rand, _selectat.Context, _modificabil);
            view.Schimbat += OnRandConditieSchimbat;
            view.CerereStergere += OnRandConditieStergere;
            lstRanduri.Children.Add(view);
        }
        // The ALL/ANY choice only matters with two or more rows, and the "no condition" text
        // appears only with zero rows.
        pnlLegatura.Visibility = _conditie.Randuri.Count >= 2 ? Visibility.Visible : Visibility.Collapsed;
        txtFaraConditie.Visibility = _conditie.Randuri.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Aplică modul de condiție selectat: randurile sau textul brut.</summary>
    private void AplicaModConditie()
    {
        bool text = chkConditieText.IsChecked == true;
        txtConditie.Visibility = text ? Visibility.Visible : Visibility.Collapsed;
        lstRanduri.Visibility = text ? Visibility.Collapsed : Visibility.Visible;
        btnAdaugaRand.Visibility = text ? Visibility.Collapsed : Visibility.Visible;
        // If _conditie is null, the lifted comparisons yield false, so both panels collapse.
        pnlLegatura.Visibility = !text && _conditie?.Randuri.Count >= 2 ? Visibility.Visible : Visibility.Collapsed;
        txtFaraConditie.Visibility = !text && _conditie?.Randuri.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Scrie condiția în text și reflectă schimbarea în editorul Text.</summary>
    private void ActualizeazaConditieDinRanduri()
    {
        if (_selectat == null || _conditie == null)
        {
            return;
        }
        // The rows are serialized back into the node, and the text box is updated under _fara so
        // that OnConditieTextChanged does not record a second change. _fara is reset without
        // try/finally.
        _selectat.Nod.Conditie = _conditie.CatreText();
        _fara = true;
        txtConditie.Text = _selectat.Nod.Conditie;
        _fara = false;
        ReimprospateazaDupaSchimbareaNodului();
    }

    private void OnRandConditieSchimbat(object? sender, EventArgs e)
    {
        if (_selectat == null || !_modificabil)
        {
            return;
        }
        // The key lets a row change be recorded under the same description as a text edit of the
        // condition.
        MementoPentruSchimbarea(CheieNod("schimbarea condiției regulii", _selectat.Nod));
        ActualizeazaConditieDinRanduri();
    }

    private void OnRandConditieStergere(object? sender, EventArgs e)
    {
        if (_selectat == null || _conditie == null || sender is not RandConditieView view)
        {
            return;
        }
        // A row deletion is recorded with a null key. The row is removed from the model and the
        // views are rebuilt before the condition text is rewritten.
        MementoPentruSchimbarea(null);
        _conditie.Randuri.Remove(view.Rand);
        ReconstruiesteRandurile();
        ActualizeazaConditieDinRanduri();
    }

    private void OnAdaugaRand(object sender, RoutedEventArgs e)
    {
        if (_conditie == null || !_modificabil)
        {
            return;
        }
        // The new row is added only to _conditie. The node's condition text and the undo record
        // change only when the row later raises Schimbat.
        _conditie.Randuri.Add(new RandConditie { Tip = TipRandConditie.Camp });
        ReconstruiesteRandurile();
        var nou = lstRanduri.Children.OfType<RandConditieView>().LastOrDefault();
        // LastOrDefault picks the view just added, because the rows are rebuilt in model order.
        if (nou != null)
        {
            // Dispatcher: după ce noua linie are dimensiuni reale.
            Dispatcher.BeginInvoke(() => nou.BringIntoView(), DispatcherPriority.Input);
        }
    }

    /// <summary>
    /// Toate is read from rbToate's state, not from the sender.
    /// </summary>
    private void OnToateChecked(object sender, RoutedEventArgs e)
    {
        if (_fara || _conditie == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        _conditie.Toate = rbToate.IsChecked == true;
        ActualizeazaConditieDinRanduri();
    }

    private void OnConditieModeChecked(object sender, RoutedEventArgs e)
    {
        // The conversion applies only to DACA nodes. Switching to row mode re-parses the current
        // text, so edits made in text mode show up as rows.
        if (_selectat?.Nod.Tip == TipNodRegula.Daca)
        {
            if (chkConditieText.IsChecked != true)
            {
                // Trecerea de la text la randuri: condiția textuală e convertită.
                _conditie = ConditieSimpla.Din(_selectat.Nod.Conditie,
                                               tipCamp: eticheta => CatalogReguli.TipCale(eticheta, _selectat.Context));
                // The radio buttons are set under _fara so that OnToateChecked does not record
                // this as a change.
                _fara = true;
                rbToate.IsChecked = _conditie.Toate;
                rbOricare.IsChecked = !_conditie.Toate;
                _fara = false;
                ReconstruiesteRandurile();
            }
        }
        // Switching to text mode needs no conversion, because ActualizeazaConditieDinRanduri and
        // the text handler keep txtConditie equal to the node's condition.
        AplicaModConditie();
    }

    private void OnConditieTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea condiției regulii", _selectat.Nod));
        // The text is stored as typed; _conditie is not re-parsed until the user switches back to
        // row mode.
        _selectat.Nod.Conditie = txtConditie.Text;
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region PentruFiecare

    private void ConstruiesteColectie(NodRegulaVM vm)
    {
        pnlPentruFiecare.Visibility = Visibility.Visible;
        // The known collections come from the catalog, and the current one is matched by an exact
        // string comparison of Cale.
        List<ColectieVM> optiuni = CatalogReguli.OptiuniColectii(vm.Context)
            .Select(o => new ColectieVM(o)).ToList();
        ColectieVM? curenta = optiuni.FirstOrDefault(o => o.Cale == vm.Nod.Colectie);
        // A non-blank path that the catalog does not know is kept, trimmed, as the first option
        // with a suffix. Without it, no option would be selected and the value could not be seen.
        if (curenta == null && !string.IsNullOrWhiteSpace(vm.Nod.Colectie))
        {
            // O cale inventată de un alt program: se înscrie fidel, ca opțiune.
            curenta = new ColectieVM(vm.Nod.Colectie.Trim(), vm.Nod.Colectie.Trim() + " (in acest context)");
            optiuni.Insert(0, curenta);
        }
        cmbColectie.ItemsSource = optiuni;
        cmbColectie.SelectedItem = curenta;
        ContextRegula interior = vm.ContextInterior;
        // An inner element type that is null or object counts as unrecognized. Otherwise the text
        // combines the collection's description with the articled element type.
        txtColectie.Text = interior.TipElement == null || interior.TipElement == typeof(object)
            ? "Colecția nu a fost recunoscută — regulile ei interioare nu pot fi afișate în detaliu."
            : $"{CatalogReguli.DescriereColectie(vm.Nod.Colectie, vm.Context)} — pentru fiecare {CatalogReguli.Articulat(interior.TipElement)}.";
    }

    private void OnColectieChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        if (cmbColectie.SelectedItem is not ColectieVM optiune)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        _selectat.Nod.Colectie = optiune.Cale;
        // A collection change goes through a full tree rebuild that reselects this node, instead
        // of an in-place refresh.
        ReimprospateazaDupaSchimbareaNodului(reconstruiesteArborele: true);
    }

    #endregion

    #region Seteaza

    private void ConstruiesteSeteaza(NodRegulaVM vm)
    {
        pnlSeteaza.Visibility = Visibility.Visible;
        // The selector and the value editor share the node's context. The expected value type is
        // derived from the target path's type.
        selTinta.Context = vm.Context;
        selTinta.Cale = vm.Nod.Tinta;
        editorValoareSeteaza.Context = vm.Context;
        editorValoareSeteaza.TipAsteptat = CatalogReguli.TipCale(vm.Nod.Tinta, vm.Context);
        editorValoareSeteaza.Expresie = vm.Nod.Valoare;
    }

    private void OnTintaChanged(object? sender, EventArgs e)
    {
        if (_selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        _selectat.Nod.Tinta = selTinta.Cale;
        // The expected type is recomputed from the new target so that the value editor matches it.
        editorValoareSeteaza.TipAsteptat = CatalogReguli.TipCale(selTinta.Cale, _selectat.Context);
        ReimprospateazaDupaSchimbareaNodului();
    }

    private void OnValoareSeteazaChanged(object? sender, EventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea valorii", _selectat.Nod));
        _selectat.Nod.Valoare = editorValoareSeteaza.Expresie;
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region Apeleaza

    private void ConstruiesteApeleaza(NodRegulaVM vm)
    {
        pnlApeleaza.Visibility = Visibility.Visible;
        // The stored arguments are parsed first so that the function variant can be chosen by
        // them. If none matches, the first variant is used; an unknown function gives null.
        List<Expresie> argumente = ExpresieRegula.CitesteArgumentele(vm.Nod.Argumente);
        FunctieRegula? functia = CatalogReguli.Functie(vm.Nod.Functie);
        VariantaFunctie? varianta = functia?.Varianta(argumente)
                        ?? functia?.Variante.FirstOrDefault();
        // The combo selection stays null when the combo's items are not variants or when none of
        // them matches.
        cmbActiune.SelectedItem = cmbActiune.ItemsSource is IEnumerable<VariantaFunctie> variante
            ? variante.FirstOrDefault(v => v == varianta)
            : null;
        // The parsed arguments are written back to text with Scrie, one string per editor.
        ConstruiesteArgumenteActiune(vm, varianta, argumente.Select(ExpresieRegula.Scrie).ToList());
    }

    private void ConstruiesteArgumenteActiune(NodRegulaVM vm, VariantaFunctie? varianta,
                                              List<string> textele)
    {
        // _argumenteActiune must stay parallel to the parameters: editor i holds parameter i, and
        // OnArgumentActiuneChanged joins them in that order.
        lstArgumenteActiune.Children.Clear();
        _argumenteActiune.Clear();
        if (varianta == null)
        {
            // With no variant, no editors are built and the node's function and arguments are left
            // as they are.
            txtDescriereActiune.Text = string.IsNullOrWhiteSpace(vm.Nod.Functie)
                ? "Alege ce se execută, din listă"
                : $"Acțiune necunoscută: {vm.Nod.Functie} — va rămâne așa cum este în fișier.";
            return;
        }
        txtDescriereActiune.Text = varianta.Descriere
            + (varianta.DeschideFereastra ? " Deschide o fereastră." : string.Empty)
            + (varianta.Categorie == CategorieFunctie.Main ? " (Doar din macheta de reguli.)" : string.Empty);
        // Each parameter gets a label and an editor. Missing texts become empty and extra texts
        // get no editor; for example, 3 parameters with 2 texts leave the third editor empty.
        for (int i = 0; i < varianta.Parametri.Count; i++)
        {
            ParametruFunctie parametru = varianta.Parametri[i];
            TextBlock eticheta = new() { Text = parametru.Eticheta.ToUpperInvariant() };
            eticheta.SetResourceReference(FrameworkElement.StyleProperty, "EticText");
            lstArgumenteActiune.Children.Add(eticheta);
            EditorValoare editor = new()
            {
                PermiteFunctii = false,
                TipAsteptat = parametru.Tip,
                Context = vm.Context,
                Expresie = i < textele.Count ? textele[i] : string.Empty,
            };
            editor.ExpresieSchimbata += OnArgumentActiuneChanged;
            lstArgumenteActiune.Children.Add(editor);
            _argumenteActiune.Add(editor);
        }
    }

    private void OnActiuneChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        if (cmbActiune.SelectedItem is not VariantaFunctie varianta)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        // A new action replaces the arguments with the variant's example values, joined by '|'.
        List<string> argumente = EditorValoare.ArgumenteDupaExemplu(varianta);
        _selectat.Nod.Functie = varianta.Nume;
        _selectat.Nod.Argumente = string.Join("|", argumente);
        // _fara is set while the editors are built so that their ExpresieSchimbata events do not
        // reach OnArgumentActiuneChanged.
        _fara = true;
        try
        {
            ConstruiesteArgumenteActiune(_selectat, varianta, argumente);
        }
        finally
        {
            _fara = false;
        }
        ReimprospateazaDupaSchimbareaNodului();
    }

    private void OnArgumentActiuneChanged(object? sender, EventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea argumentelor", _selectat.Nod));
        // The arguments are re-joined with '|' in editor order, which follows the parameter order.
        _selectat.Nod.Argumente = string.Join("|", _argumenteActiune.Select(a => a.Expresie));
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region Mesaj

    private void ConstruiesteMesaj(NodRegulaVM vm)
    {
        pnlMesaj.Visibility = Visibility.Visible;
        txtMesaj.Text = vm.Nod.Text;
        selInsereazaCamp.Context = vm.Context;
        // The severity is normalized to a name, and exactly the radio button that matches it is
        // checked. _fara is already set at this point, so OnGravitateChecked does not fire an
        // edit.
        string gravitate = DescriereRegula.Gravitate(vm.Nod.Severitate);
        rbEroare.IsChecked = gravitate == "eroare";
        rbAvertisment.IsChecked = gravitate == "avertisment";
        rbInformare.IsChecked = gravitate == "informare";
        ActualizeazaPrevizualizarea();
    }

    /// <summary>Textul efectiv al mesajului, jos, colorat după gravitate.</summary>
    private void ActualizeazaPrevizualizarea()
    {
        if (_selectat == null)
        {
            return;
        }
        // An empty or whitespace message shows a placeholder. Otherwise the text is rendered
        // through DescriereRegula.Mesaj in the node's context.
        string mesajul = string.IsNullOrWhiteSpace(_selectat.Nod.Text)
            ? "— mesajul este gol, nu va apărea nimic —"
            : DescriereRegula.Mesaj(_selectat.Nod.Text, _selectat.Context);
        txtPrevizualizareMesaj.Text = "În rezultat, regula va scrie: " + mesajul;
        string gravitate = DescriereRegula.Gravitate(_selectat.Nod.Severitate);
        // A resource reference is used, so the colour follows the resource: errors use
        // MaterieTopograficaBrush, warnings use RuleTestGold50Brush, and everything else uses
        // TextColorBrush.
        txtPrevizualizareMesaj.SetResourceReference(TextBlock.ForegroundProperty,
            gravitate == "eroare" ? "MaterieTopograficaBrush" : gravitate == "avertisment" ? "RuleTestGold50Brush" : "TextColorBrush");
    }

    private void OnMesajChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea mesajului", _selectat.Nod));
        _selectat.Nod.Text = txtMesaj.Text;
        ActualizeazaPrevizualizarea();
        ReimprospateazaDupaSchimbareaNodului();
    }

    private void OnInsereazaCamp(object sender, EventArgs e)
    {
        if (_selectat == null || !_modificabil)
        {
            return;
        }
        // Locația selectată e o cale seacă ({Inaltime}); în mesaj ea e ${Inaltime}.
        string aleasa = selInsereazaCamp.CaleUltimaAlegere.Trim();
        // "$X" and "#X" are kept as they are, "_ctx.Inaltime" becomes "$Inaltime" (5 is the length
        // of "_ctx."), and "Inaltime" becomes "$Inaltime".
        string camp = aleasa.StartsWith("$", StringComparison.OrdinalIgnoreCase)
                      || aleasa.StartsWith("#", StringComparison.OrdinalIgnoreCase)
            ? aleasa
            : aleasa.StartsWith("_ctx.", StringComparison.OrdinalIgnoreCase)
                ? "$" + aleasa[5..]
                : "$" + aleasa;
        int index = txtMesaj.CaretIndex;
        string text = txtMesaj.Text ?? string.Empty;
        // Spaces are added only where the neighbouring character is not whitespace. For "abc def"
        // with the caret at 3, 'c' gets a leading space and the existing space needs no trailing
        // one, giving "abc $X def" with the caret at 6.
        string inainte = index > 0 && !char.IsWhiteSpace(text[index - 1]) ? " " : string.Empty;
        string dupa = index < text.Length && !char.IsWhiteSpace(text[index]) ? " " : string.Empty;
        // This method writes only to the text box; nothing here writes the node directly.
        txtMesaj.Text = text.Insert(index, inainte + camp + dupa);
        txtMesaj.CaretIndex = index + inainte.Length + camp.Length + dupa.Length;
        txtMesaj.Focus();
    }

    private void OnGravitateChecked(object sender, RoutedEventArgs e)
    {
        // The severity name comes from the radio button's Tag string.
        if (_fara || _selectat == null || !_modificabil || sender is not RadioButton rb || rb.Tag is not string gravitate)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        _selectat.Nod.Severitate = gravitate;
        ActualizeazaPrevizualizarea();
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region Sectiune si Comentariu

    private void OnTitluSectiuneChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea titlului", _selectat.Nod));
        _selectat.Nod.Text = txtTitluSectiune.Text;
        ReimprospateazaDupaSchimbareaNodului();
    }

    private void OnComentariuChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || _selectat == null || !_modificabil)
        {
            return;
        }
        MementoPentruSchimbarea(CheieNod("schimbarea comentariului", _selectat.Nod));
        _selectat.Nod.Text = txtComentariu.Text;
        ReimprospateazaDupaSchimbareaNodului();
    }

    #endregion

    #region XML-ul regulii

    private void ActualizeazaXmlRegula()
    {
        if (_selectat == null)
        {
            return;
        }
        // The previous _fara is restored rather than cleared, because ReconstruiesteFormular calls
        // this while _fara is already set, and clearing it would end that suppression early.
        bool era = _fara;
        _fara = true;
        // The fragment holds only the selected node, serialized by FisierReguli.
        txtXmlRegula.Text = FisierReguli.CatreFragment(new[] { _selectat.Nod });
        _fara = era;
        txtXmlRegula.IsReadOnly = !_modificabil;
        // After a reload the text matches the node, so the edited flag, the Apply button and the
        // error are all reset.
        _xmlRegulaEditat = false;
        btnAplicaXmlRegula.IsEnabled = false;
        txtEroareXmlRegula.Text = string.Empty;
    }

    private void OnReincarcaXmlRegula(object sender, RoutedEventArgs e)
        => ActualizeazaXmlRegula();

    /// <summary>
    /// Every change re-parses the text to validate it. Apply is enabled only when at least one rule
    /// is parsed, and an XmlException is shown with its line number.
    /// </summary>
    private void OnXmlRegulaChanged(object sender, TextChangedEventArgs e)
    {
        if (_fara || !_modificabil)
        {
            return;
        }
        // This flag stops ReimprospateazaDupaSchimbareaNodului from overwriting the pending text.
        _xmlRegulaEditat = true;
        try
        {
            List<NodRegula> noduri = FisierReguli.DinFragment(txtXmlRegula.Text);
            txtEroareXmlRegula.Text = noduri.Count == 0 ? "XML-ul nu cuprinde nicio regulă." : string.Empty;
            btnAplicaXmlRegula.IsEnabled = noduri.Count > 0;
        }
        catch (System.Xml.XmlException ex)
        {
            txtEroareXmlRegula.Text = $"Regulă incompletă: linia {ex.LineNumber} — {ex.Message}";
            btnAplicaXmlRegula.IsEnabled = false;
        }
    }

    private void OnAplicaXmlRegula(object sender, RoutedEventArgs e)
    {
        if (_selectat == null || !_modificabil)
        {
            return;
        }
        List<NodRegula> noduri;
        try
        {
            // The text is parsed again here instead of reusing the result from the text handler.
            noduri = FisierReguli.DinFragment(txtXmlRegula.Text);
        }
        catch (System.Xml.XmlException ex)
        {
            txtEroareXmlRegula.Text = $"Regulă incompletă: linia {ex.LineNumber} — {ex.Message}";
            return;
        }
        if (noduri.Count == 0)
        {
            return;
        }
        MementoPentruSchimbarea(null);
        // The selected node is replaced in its sibling list by all the parsed nodes at the same
        // position. For example, [A,B,C] with B selected and a fragment [X,Y] becomes [A,X,Y,C],
        // and the tree is rebuilt selecting X.
        List<NodRegula> frati = GasesteSeturiFrate(_selectat);
        int index = frati.IndexOf(_selectat.Nod);
        frati.RemoveAt(index);
        frati.InsertRange(index, noduri);
        _xmlRegulaEditat = false;
        ConstruiesteArbore(false, null, noduri[0]);
        TrateazaModificareaSursei();
    }

    /// <summary>Regula poate fi recuperată doar când fișierul e corupt la disc.</summary>
    private bool PoateReparaXml => _eroareFisier != null && _fisierVM?.Loc != LocFisierReguli.Server && _fisierVM?.Cale != null;

    #endregion
}
