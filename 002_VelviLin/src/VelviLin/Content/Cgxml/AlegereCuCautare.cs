/*
 * A WPF grid control joins an editable text box, an arrow button and a popup list of ElementLista
 * values, and filters that list as the user types. Typing sets _editat, filters through
 * TextCautare.Normalizeaza and opens the popup. Enter, Tab, a row click or losing focus commits
 * either the highlighted row (Alege) or an exact match on the typed text (Valideaza), and Escape
 * reverts. Every SelectedItem change redraws the text through AfiseazaAlegerea, which raises
 * _scriuEu so that its own writes are not taken as user edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;

namespace VelviLin.Content.Cgxml;

/// <summary>
/// Cămpul „Alegere cu căutare": o casetă editabilă + buton săgeată; lista de
/// valori se deschide într-un popup (cel mult 280 px înălţime), filtrată pe
/// măsură ce se scrie. În modul doar-citire valoarea rămâne vizibilă şi blocată.
/// </summary>
public sealed class AlegereCuCautare : Grid
{
    /// <summary>
    /// Refilters the open list with the current text when the source changes, then redraws the
    /// chosen value.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable),
            typeof(AlegereCuCautare), new PropertyMetadata(null, (d, _) => ((AlegereCuCautare)d).LaSchimbareaSursei()));

    /// <summary>
    /// Binds two-way by default, so a template binding gets choices back without setting Mode, and
    /// each change redraws the text box.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(ElementLista),
            typeof(AlegereCuCautare), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((AlegereCuCautare)d).AfiseazaAlegerea()));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool),
            typeof(AlegereCuCautare), new PropertyMetadata(false,
                (d, e) => ((AlegereCuCautare)d).AplicaDoarCitire((bool)e.NewValue)));

    private readonly TextBox _text;
    private readonly Button _sageata;
    private readonly Popup _popup;
    private readonly ListBox _lista;

    // true cât programul scrie textul căsetei (nu e o editare a utilizatorului)
    private bool _scriuEu;

    // true din prima modificare de text până la validare/anulare
    private bool _editat;

    public AlegereCuCautare()
    {
        // The star column gives the text box the spare width, and the auto column fits the arrow
        // button.
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _text = new TextBox
        {
            Padding = new Thickness(4, 3, 4, 3),
            BorderThickness = new Thickness(0),
            VerticalContentAlignment = VerticalAlignment.Center
        };
        _text.SetResourceReference(BackgroundProperty, "MainBackgroundColor");
        _text.SetResourceReference(Control.ForegroundProperty, "MainForegroundColor");
        _text.SetResourceReference(TextBoxBase.CaretBrushProperty, "SelectedItemForegroundBrushColor");
        _text.TextChanged += LaModificareText;
        _text.PreviewKeyDown += LaTasta;
        _text.GotKeyboardFocus += LaPrimireFocus;
        _text.LostKeyboardFocus += LaPierdereFocus;
        Children.Add(_text);

        // Not focusable, so a click on the arrow leaves keyboard focus in the text box and does
        // not start LaPierdereFocus and Valideaza.
        _sageata = new Button
        {
            Content = new TextBlock { Text = "▼", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 9 },
            Padding = new Thickness(6, 0, 6, 0),
            BorderThickness = new Thickness(0),
            Focusable = false,
            Cursor = Cursors.Hand,
            ToolTip = "Afișează lista"
        };
        _sageata.SetResourceReference(BackgroundProperty, "MainBackgroundColor");
        _sageata.SetResourceReference(Control.ForegroundProperty, "CheckMarkBrushColor");
        _sageata.Click += LaClicSageata;
        SetColumn(_sageata, 1);
        Children.Add(_sageata);

        // Not focusable either, so the keys stay with the text box and LaTasta moves the highlight
        // by hand.
        _lista = new ListBox
        {
            MaxHeight = 280,
            MinWidth = 220,
            BorderThickness = new Thickness(1),
            DisplayMemberPath = nameof(ElementLista.Afisat),
            Focusable = false
        };
        _lista.SetResourceReference(BackgroundProperty, "AlternationBackgroundHighlightBrush");
        _lista.SetResourceReference(Control.ForegroundProperty, "MainForegroundColor");
        _lista.SetResourceReference(Control.BorderBrushProperty, "ErrorColor");

        // Recycling virtualization keeps long value lists cheap to scroll and to refilter.
        VirtualizingPanel.SetIsVirtualizing(_lista, true);
        VirtualizingPanel.SetVirtualizationMode(_lista, VirtualizationMode.Recycling);
        _lista.PreviewMouseLeftButtonUp += LaClicLista;

        // StaysOpen false closes the popup on an outside click, and adding it to Children puts it
        // in this control's tree.
        _popup = new Popup
        {
            Child = _lista,
            PlacementTarget = this,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = false
        };
        _popup.Opened += LaDeschiderePopup;
        Children.Add(_popup);

        AfiseazaAlegerea();
    }

    /// <summary>Sursa listei — câmpul din template: <c>{Binding ...ListaValori}</c>.</summary>
    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>Valoarea aleasă — câmpul din template: <c>{Binding ...ValoareAleasa}</c>.</summary>
    public ElementLista? SelectedItem
    {
        get => (ElementLista?)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>Caseta propriu-zisă.</summary>
    public TextBox CasetaText => _text;

    /// <summary>
    /// A null source gives an empty sequence, and items that are not ElementLista are skipped.
    /// </summary>
    private IEnumerable<ElementLista> Elemente => ItemsSource?.OfType<ElementLista>() ?? Enumerable.Empty<ElementLista>();

    private void LaSchimbareaSursei()
    {
        if (_popup.IsOpen)
        {
            Filtreaza(_text.Text);
        }
        AfiseazaAlegerea();
    }

    /// <summary>
    /// d is the new read-only flag; it swaps theme brushes, hides the arrow and shuts any open
    /// list.
    /// </summary>
    private void AplicaDoarCitire(bool d)
    {
        _text.IsReadOnly = d;
        _text.SetResourceReference(Control.ForegroundProperty, d ? "CheckMarkBrushColor" : "MainForegroundColor");
        _text.SetResourceReference(BackgroundProperty, d ? "AlternationBackgroundHighlightBrush" : "MainBackgroundColor");
        _sageata.Visibility = d ? Visibility.Collapsed : Visibility.Visible;
        if (d)
        {
            _popup.IsOpen = false;
        }
    }

    /// <summary>Afişează valoarea alegerii (cod + denumire); italic la una necunoscută.</summary>
    private void AfiseazaAlegerea()
    {
        // While the user is typing with focus inside, outside SelectedItem changes such as a
        // source refresh do not overwrite the half-typed text.
        if (_editat && _text.IsKeyboardFocusWithin)
        {
            return;
        }
        // Raising _scriuEu makes LaModificareText ignore this write, so showing a value neither
        // marks an edit nor opens the list.
        _scriuEu = true;
        _text.Text = SelectedItem?.Afisat ?? string.Empty;
        _text.FontStyle = SelectedItem?.Necunoscut == true ? FontStyles.Italic : FontStyles.Normal;
        _scriuEu = false;
        _editat = false;
    }

    private void LaModificareText(object d, TextChangedEventArgs e)
    {
        if (_scriuEu || IsReadOnly)
        {
            return;
        }
        _editat = true;
        Filtreaza(_text.Text);
        DeschideLista();
    }

    private void Filtreaza(string d)
    {
        // An empty search shows every item. Unknown items match on their code alone, and the
        // others match on code and name joined by a space, so a search that runs across both can
        // still match.
        var cautat = TextCautare.Normalizeaza(d);
        var rezultat = cautat.Length == 0
            ? Elemente
            : Elemente.Where(e => e.Necunoscut
                ? TextCautare.Normalizeaza(e.Cod).Contains(cautat, StringComparison.Ordinal)
                : TextCautare.Normalizeaza(e.Cod + " " + e.Denumire).Contains(cautat, StringComparison.Ordinal));
        // The results are listed once so that Contains and FirstOrDefault do not filter the source
        // again.
        var lista = rezultat.ToList();
        _lista.ItemsSource = lista;
        // Keeps the real choice highlighted if it survives the filter, otherwise the first row, or
        // nothing when the list is empty.
        _lista.SelectedItem = lista.Contains(SelectedItem) ? SelectedItem : lista.FirstOrDefault();
        if (_lista.SelectedItem is not null)
        {
            _lista.ScrollIntoView(_lista.SelectedItem);
        }
    }

    private void DeschideLista()
    {
        if (IsReadOnly || _popup.IsOpen)
        {
            return;
        }
        _popup.IsOpen = true;
    }

    private void LaTasta(object d, KeyEventArgs e)
    {
        if (IsReadOnly)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Down:
            case Key.Up:
                if (!_popup.IsOpen)
                {
                    // With no edit the box shows the current choice, so the whole list opens
                    // instead of one filtered by the displayed text.
                    Filtreaza(_editat ? _text.Text : string.Empty);
                    DeschideLista();
                }
                else if (_lista.Items.Count > 0)
                {
                    // Clamped to the list bounds: with 5 rows, Down at index 4 stays at 4, and Up
                    // with no selection (-1) goes to -2 and clamps to 0.
                    var nou = Math.Clamp(_lista.SelectedIndex + (e.Key == Key.Down ? 1 : -1), 0, _lista.Items.Count - 1);
                    _lista.SelectedIndex = nou;
                    _lista.ScrollIntoView(_lista.SelectedItem);
                }
                // Marked handled so the arrow keys do not also move the caret.
                e.Handled = true;
                break;

            case Key.Enter:
                // An open list commits its highlighted row; otherwise typed text goes to
                // Valideaza, and in that case the key is left unhandled.
                if (_popup.IsOpen && _lista.SelectedItem is ElementLista ales)
                {
                    Alege(ales);
                    e.Handled = true;
                }
                else if (_editat)
                {
                    Valideaza();
                }
                break;

            case Key.Escape:
                if (_popup.IsOpen || _editat)
                {
                    // renunţă la scrierea în curs și revine la alegerea reală
                    _popup.IsOpen = false;
                    _editat = false;
                    AfiseazaAlegerea();
                    e.Handled = true;
                }
                break;

            case Key.Tab:
                // Tab commits only a single remaining row after typing and stays unhandled, so
                // focus moves on; Valideaza then finds _editat false and only closes the list.
                if (_popup.IsOpen && _editat && _lista.SelectedItem is ElementLista unic && _lista.Items.Count == 1)
                {
                    Alege(unic);
                }
                break;
        }
    }

    /// <summary>Alegerea explicită dintr-un rând al listei.</summary>
    private void Alege(ElementLista item)
    {
        // _editat is cleared before SelectedItem is set, or the property callback's
        // AfiseazaAlegerea would hit its editing guard and keep the typed text.
        _popup.IsOpen = false;
        _editat = false;
        SelectedItem = item;
        // Called again because setting an equal value raises no change callback, and the text must
        // still show the choice.
        AfiseazaAlegerea();
        _text.SelectAll();
    }

    private void LaPierdereFocus(object d, KeyboardFocusChangedEventArgs e)
    {
        // focusul rămâne în control sau în listă
        if (e.NewFocus is DependencyObject nou && (IsAncestorOf(nou) || _lista.IsAncestorOf(nou)))
        {
            return;
        }
        Valideaza();
    }

    private void Valideaza()
    {
        _popup.IsOpen = false;
        // Text that was never edited has nothing to commit.
        if (!_editat)
        {
            return;
        }
        _editat = false;
        var text = TextCautare.Normalizeaza(_text.Text);
        if (text.Length == 0)
        {
            SelectedItem = null; // câmp lăsat gol
        }
        else
        {
            // Only a single exact match on name or code is taken; zero or several matches leave
            // SelectedItem unchanged, and AfiseazaAlegerea then restores its text.
            var exacte = Elemente.Where(e => TextCautare.Normalizeaza(e.Denumire) == text
                                             || TextCautare.Normalizeaza(e.Cod) == text).ToList();
            if (exacte.Count == 1)
            {
                SelectedItem = exacte[0];
            }
        }
        AfiseazaAlegerea();
    }

    /// <summary>
    /// Selecting everything on focus lets new typing replace the shown value.
    /// </summary>
    private void LaPrimireFocus(object d, KeyboardFocusChangedEventArgs e) => _text.SelectAll();

    private void LaClicSageata(object d, RoutedEventArgs e)
    {
        if (_popup.IsOpen)
        {
            _popup.IsOpen = false;
            return;
        }
        Filtreaza(string.Empty); // deschidere pe lista întreagă, indiferent de text
        DeschideLista();
        _text.Focus();
    }

    private void LaClicLista(object d, MouseButtonEventArgs e) // alegerea din lista deschisă
    {
        // Maps the clicked element to its ListBoxItem; clicks on the scrollbar or on empty space
        // find no item and are ignored.
        if (ItemsControl.ContainerFromElement(_lista, (DependencyObject)e.OriginalSource) is ListBoxItem { DataContext: ElementLista item })
        {
            Alege(item);
        }
    }

    /// <summary>
    /// Makes the list as wide as the control but never narrower than 220, which matches the list's
    /// MinWidth.
    /// </summary>
    private void LaDeschiderePopup(object? d, EventArgs e) => _lista.Width = Math.Max(ActualWidth, 220);
}
