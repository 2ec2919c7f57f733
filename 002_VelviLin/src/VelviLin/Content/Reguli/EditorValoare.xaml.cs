/*
 * Edits one rule value in a WPF control, showing only the inputs for the value's kind: text,
 * number, expression, yes/no, empty, field path or function call. The working value lives in
 * _valoare. Reincarca copies it into the controls while _fara is set, so the change handlers
 * ignore those updates. Each handler writes its control back into _valoare and raises
 * ExpresieSchimbata. For a function, one child EditorValoare is built per parameter, with
 * functions turned off, and each child's expression is written back into the argument list at its
 * index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RuleEngine;

namespace VelviLin.Content.Reguli;

public partial class EditorValoare : UserControl
{
    /// <summary>
    /// Starts as a Text value, so a newly created editor shows the free-text box.
    /// </summary>
    private ValoareRegula _valoare = new ValoareRegula { Tip = TipValoare.Text };
    private ContextRegula _context = ContextRegula.Document;
    private VariantaFunctie? _functie;
    /// <summary>
    /// Holds the child editors of the current function's parameters, so a new Context can be pushed
    /// down to them.
    /// </summary>
    private readonly List<EditorValoare> _argumente = [];
    /// <summary>
    /// Set while the controls are filled from code; every handler except Camp_Schimbat returns
    /// early while it is true, so those fills are neither written back nor reported.
    /// </summary>
    private bool _fara;
    private bool _permiteFunctii = true;
    private bool _permiteGol = true;

    public EditorValoare()
    {
        InitializeComponent();
        cmbFunctie.ItemsSource = FunctiiEditor();
        Reincarca();
    }

    public string Expresie
    {
        get => _valoare.CatreExpresie();
        set
        {
            _valoare = ValoareRegula.Din(value);
            // When empty values are not allowed, an empty expression becomes an empty Text value
            // instead.
            if (_valoare.Tip == TipValoare.Gol && !PermiteGol)
                _valoare = new ValoareRegula { Tip = TipValoare.Text };
            Reincarca();
        }
    }

    public ContextRegula Context
    {
        get => _context;
        set
        {
            // A null context falls back to Document and is pushed to the field selector and to
            // every argument editor.
            _context = value ?? ContextRegula.Document;
            selCamp.Context = _context;
            foreach (var arg in _argumente) arg.Context = _context;
        }
    }

    public Type? TipAsteptat { get; set; }

    public bool PermiteFunctii
    {
        get => _permiteFunctii;
        set
        {
            _permiteFunctii = value;
            // Only hides the option; a function value already loaded is turned into expression
            // text at the next Reincarca.
            optFunctie.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public bool PermiteGol
    {
        get => _permiteGol;
        set
        {
            _permiteGol = value;
            optGol.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public event EventHandler? ExpresieSchimbata;

    /// <summary>
    /// Keeps only variants that return a value and puts the Calcul category first; OrderBy is
    /// stable, so catalog order holds within each group, and the first item is the default when
    /// switching to a function.
    /// </summary>
    private static List<VariantaFunctie> FunctiiEditor() =>
        CatalogReguli.Variante(v => v.IntoarceValoare)
            .OrderBy(v => v.Categorie == CategorieFunctie.Calcul ? 0 : 1)
            .ToList();

    private void Reincarca()
    {
        _fara = true;
        try
        {
            var tip = _valoare.Tip;
            // Where functions are not allowed, as in argument editors, a call is shown as editable
            // expression text instead.
            if (tip == TipValoare.Functie && !PermiteFunctii)
            {
                tip = TipValoare.Expresie;
                _valoare = new ValoareRegula { Tip = TipValoare.Expresie, Text = _valoare.CatreExpresie() };
            }

            // Combo items are matched by their Tag, which must equal the enum member's name.
            cmbTip.SelectedItem = cmbTip.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == tip.ToString());
            txtText.Visibility = tip is TipValoare.Text or TipValoare.Numar or TipValoare.Expresie ? Visibility.Visible : Visibility.Collapsed;
            pnlDaNu.Visibility = tip == TipValoare.DaNu ? Visibility.Visible : Visibility.Collapsed;
            lblGol.Visibility = tip == TipValoare.Gol ? Visibility.Visible : Visibility.Collapsed;
            selCamp.Visibility = tip == TipValoare.Camp ? Visibility.Visible : Visibility.Collapsed;
            cmbFunctie.Visibility = tip == TipValoare.Functie ? Visibility.Visible : Visibility.Collapsed;
            pnlArgumente.Visibility = tip == TipValoare.Functie ? Visibility.Visible : Visibility.Collapsed;

            txtText.FontFamily = tip == TipValoare.Expresie ? new FontFamily("Consolas") : SystemFonts.MessageFontFamily;
            // Other kinds clear the text box, so text from a previous kind is not left showing.
            txtText.Text = tip is TipValoare.Text or TipValoare.Numar or TipValoare.Expresie ? _valoare.Text : string.Empty;
            MahApps.Metro.Controls.TextBoxHelper.SetWatermark(txtText, tip switch
            {
                TipValoare.Numar => "Numărul...",
                TipValoare.Expresie => "${Câmp.Subcâmp}, ${proprietatea cu spații} sau ${set[[Opțiune]]}",
                _ => "Textul fix..."
            });
            rbDa.IsChecked = tip == TipValoare.DaNu && _valoare.DaNu;
            rbNu.IsChecked = tip == TipValoare.DaNu && !_valoare.DaNu;
            selCamp.Context = _context;
            selCamp.Cale = tip == TipValoare.Camp ? _valoare.Cale : string.Empty;

            if (tip == TipValoare.Functie)
            {
                var argumente = _valoare.Argumente.Select(ExpresieRegula.CitesteValoarea).ToList();
                // Picks the overload matching the parsed arguments, else the function's first
                // variant, else null when the name is not in the catalog.
                _functie = CatalogReguli.Functie(_valoare.Functie)?.Varianta(argumente)
                           ?? CatalogReguli.Functie(_valoare.Functie)?.Variante.FirstOrDefault();
                // Matches by identity, so a variant not among the listed items, such as one that
                // returns no value, leaves nothing selected.
                cmbFunctie.SelectedItem = (cmbFunctie.ItemsSource as IEnumerable<VariantaFunctie>)?.FirstOrDefault(v => ReferinteEgale(v, _functie));
                ReconstruiesteArgumente();
            }

            DetectezaEroarea();
        }
        finally
        {
            _fara = false;
        }
    }

    private bool ReferinteEgale(VariantaFunctie v, VariantaFunctie? f) => ReferenceEquals(v, f);

    private void ReconstruiesteArgumente()
    {
        lstArgumente.Children.Clear();
        _argumente.Clear();
        lblDescriereFunctie.Text = _functie?.Descriere ?? string.Empty;
        // With no function, the argument area stays empty and the stored arguments are not
        // touched.
        if (_functie == null) return;

        // Dacă regula persistă mai puține argumente decât cere funcția, restul sunt GOL, ca
        // și cum ar fi fost salvate.
        while (_valoare.Argumente.Count < _functie.Parametri.Count)
            _valoare.Argumente.Add(string.Empty);

        for (var i = 0; i < _functie.Parametri.Count; i++)
        {
            // The loop variable is shared by all iterations, so the closure below needs this
            // per-iteration copy to write to the right slot.
            var index = i;
            var param = _functie.Parametri[i];
            var rand = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            rand.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            rand.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var lbl = new TextBlock
            {
                Text = param.Eticheta,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 6, 8, 0),
                FontSize = 11.5
            };
            lbl.SetResourceReference(ForegroundProperty, "MahApps.Brushes.Gray1");
            rand.Children.Add(lbl);

            // Children cannot hold functions, so calls nest only one level in this editor.
            var editor = new EditorValoare
            {
                PermiteFunctii = false,
                PermiteGol = true,
                TipAsteptat = param.Tip,
                Context = _context
            };
            editor.Expresie = _valoare.Argumente[index];
            editor.ExpresieSchimbata += (_, _) =>
            {
                // Indexing is safe because the padding above makes the list at least as long as
                // the parameter list.
                _valoare.Argumente[index] = editor.Expresie;
                NotificaSchimbarea();
            };
            Grid.SetColumn(editor, 1);
            rand.Children.Add(editor);
            lstArgumente.Children.Add(rand);
            _argumente.Add(editor);
        }
    }

    private void NotificaSchimbarea()
    {
        if (_fara) return;
        ExpresieSchimbata?.Invoke(this, EventArgs.Empty);
    }

    private void Tip_Schimbat(object sender, SelectionChangedEventArgs e)
    {
        // A selection whose Tag is missing or is not a TipValoare name is ignored.
        if (_fara) return;
        if (cmbTip.SelectedItem is not ComboBoxItem { Tag: string tag } item
            || !Enum.TryParse(tag, out TipValoare tip)) return;

        // Builds a new value of the chosen kind and keeps only what fits: text between Text and
        // Numar, any earlier value as expression text for Expresie, and a path only if the earlier
        // value was a field.
        var vechi = _valoare;
        _valoare = new ValoareRegula { Tip = tip };
        switch (tip)
        {
            case TipValoare.Text:
            case TipValoare.Numar:
                _valoare.Text = vechi.Tip is TipValoare.Text or TipValoare.Numar ? vechi.Text : string.Empty;
                break;
            case TipValoare.Expresie:
                _valoare.Text = vechi.CatreExpresie();
                break;
            case TipValoare.Camp:
                _valoare.Cale = vechi.Tip == TipValoare.Camp ? vechi.Cale : string.Empty;
                break;
            case TipValoare.DaNu:
                _valoare.DaNu = true;
                break;
            case TipValoare.Functie:
                // With an empty catalog, the value stays a function with no name and no arguments.
                var f = FunctiiEditor().FirstOrDefault();
                if (f != null)
                {
                    _valoare.Functie = f.Nume;
                    _valoare.Argumente = ArgumenteDupaExemplu(f);
                }
                break;
        }
        Reincarca();
        NotificaSchimbarea();
        // Deschide automat selectorul de câmp, căci trecerea la câmp cere oricum selectarea.
        if (tip == TipValoare.Camp)
            Dispatcher.BeginInvoke(() => selCamp.buton.IsChecked = true,
                System.Windows.Threading.DispatcherPriority.Input);
    }

    /// <summary>Argumentele inițiale = argumentele exemplului variantei, dacă are aceeași aritate;
    /// altfel câte un GOL per parametru.</summary>
    internal static List<string> ArgumenteDupaExemplu(VariantaFunctie f)
    {
        // With two parameters and an example that parses to a call with two arguments, those
        // arguments are written back as text; with any other count, or no example, the result is
        // two empty strings.
        if (f.Exemplu != null
            && ExpresieRegula.CitesteValoarea(f.Exemplu) is RuleEngine.ExpresieApel apel
            && apel.Argumente.Count == f.Parametri.Count)
        {
            return apel.Argumente.Select(ExpresieRegula.Scrie).ToList();
        }
        return f.Parametri.Select(_ => string.Empty).ToList();
    }

    private void TextSchimbat(object sender, TextChangedEventArgs e)
    {
        if (_fara) return;
        _valoare.Text = txtText.Text;
        DetectezaEroarea();
        NotificaSchimbarea();
    }

    private void DetectezaEroarea()
    {
        // A comma is read as a decimal point, so "3,5" is valid; empty or blank text is not
        // flagged, and invalid text is still stored and reported.
        var invalid = _valoare.Tip == TipValoare.Numar
                      && !string.IsNullOrWhiteSpace(_valoare.Text)
                      && !double.TryParse(_valoare.Text.Trim().Replace(',', '.'),
                          NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        if (invalid)
        {
            txtText.SetResourceReference(Control.BorderBrushProperty, "MahApps.Brushes.Danger");
            txtText.ToolTip = "Textul nu e un număr valid.";
        }
        else
        {
            txtText.ClearValue(Control.BorderBrushProperty);
            txtText.ToolTip = null;
        }
    }

    private void Da_Schimbat(object sender, RoutedEventArgs e)
    {
        if (_fara) return;
        _valoare.DaNu = rbDa.IsChecked == true;
        NotificaSchimbarea();
    }

    private void Camp_Schimbat(object? sender, EventArgs e)
    {
        // No _fara check here, so the path is copied whenever this handler runs.
        _valoare.Cale = selCamp.Cale;
        NotificaSchimbarea();
    }

    private void Functie_Schimbata(object sender, SelectionChangedEventArgs e)
    {
        if (_fara) return;
        if (cmbFunctie.SelectedItem is not VariantaFunctie f) return;
        _functie = f;
        _valoare.Functie = f.Nume;
        _valoare.Argumente = ArgumenteDupaExemplu(f);
        // The argument area is rebuilt under the guard, and a single notification is sent after it
        // finishes.
        _fara = true;
        try
        {
            ReconstruiesteArgumente();
        }
        finally
        {
            _fara = false;
        }
        NotificaSchimbarea();
    }
}
