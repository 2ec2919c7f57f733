using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace VelviLin;

/// <summary>
/// Proprietate atașată pentru campurile text: pe măsura tastării, caseta
/// sugerează persoanele salvate, din indexul lor pe nume
/// (<see cref="IndexPersoane"/>). Selectarea unei sugestii insereaza in
/// textbox codul (CNP) persoanei. Se activează în XAML:
/// <c>local:AutocompletarePersoane.Activ="True"</c>.
/// Textul manual rămâne nerestricționat, iar popup-ul are chrome propriu.
/// </summary>
public static class AutocompletarePersoane
{
    /// <summary>
    /// Default false: fields get the suggestion list only when they opt in from XAML with
    /// Activ="True".
    /// </summary>
    public static readonly DependencyProperty ActivProperty =
        DependencyProperty.RegisterAttached(
            "Activ",
            typeof(bool),
            typeof(AutocompletarePersoane),
            new PropertyMetadata(false, OnActivChanged));

    public static bool GetActiv(DependencyObject d)
        => (bool)d.GetValue(ActivProperty);

    public static void SetActiv(DependencyObject d, bool value)
        => d.SetValue(ActivProperty, value);

    /// <summary>
    /// Lista sugestiilor este deschisa pentru textbox-ul respectiv (expus
    /// ferestrei, ca Escape sa inchida doar caseta, nu si dialogul).
    /// </summary>
    public static bool AreListaDeschisa(TextBox textBox)
        => textBox.GetValue(StareProperty) is StareInterna { Popup.IsOpen: true };

    private static readonly DependencyProperty StareProperty =
        DependencyProperty.RegisterAttached(
            "Stare",
            typeof(StareInterna),
            typeof(AutocompletarePersoane));

    private sealed class StareInterna
    {
        public required Popup Popup { get; init; }
        public required ListBox Lista { get; init; }
        public required TextBlock Antet { get; init; }

        /// <summary>
        /// Inserarea propriu-zisa cauzeaza o noua tastare (TextChanged) —
        /// fara acest flag, popup-ul s-ar redeschide imediat dupa selectie.
        /// </summary>
        public bool Insereaza { get; set; }
    }

    private static void OnActivChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
            return;

        // Handlers are always removed first, so toggling Activ never attaches them twice; setting
        // false leaves them detached.
        textBox.TextChanged -= OnTextChanged;
        textBox.PreviewKeyDown -= OnPreviewKeyDown;
        textBox.LostKeyboardFocus -= OnLostKeyboardFocus;

        if (e.NewValue is true)
        {
            textBox.TextChanged += OnTextChanged;
            textBox.PreviewKeyDown += OnPreviewKeyDown;
            textBox.LostKeyboardFocus += OnLostKeyboardFocus;
        }
    }

    /// <summary>
    /// Popup-ul este construit o singura data per textbox, cu referinte
    /// dinamice la resurse direct pe controalele lui, deci chrome-ul
    /// se actualizeaza automat la comutarea temei.
    /// </summary>
    private static StareInterna Stare(TextBox d)
    {
        // A cached state means the popup, list and header are built once per textbox and reused on
        // every keystroke.
        if (d.GetValue(StareProperty) is StareInterna existenta)
            return existenta;

        // The list never takes focus, so the caret stays in the textbox while arrows and Enter
        // drive the selection from it.
        var lista = new ListBox
        {
            Focusable = false,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            MaxHeight = 260,
        };
        ScrollViewer.SetHorizontalScrollBarVisibility(
            lista,
            ScrollBarVisibility.Disabled);

        // Antet vizibil deasupra listei, cu indicii despre utilizarea ei
        var antet = new TextBlock
        {
            FontSize = 10,
            Margin = new Thickness(8, 3, 8, 3),
            TextWrapping = TextWrapping.Wrap,
        };
        antet.SetResourceReference(
            TextBlock.ForegroundProperty,
            BrushKeys.TextSecondary);

        var chrome = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(2),
            MinWidth = 320,
            Child = new StackPanel { Children = { antet, lista } },
        };
        chrome.SetResourceReference(
            Border.BackgroundProperty,
            BrushKeys.SurfaceBackground);
        chrome.SetResourceReference(
            Border.BorderBrushProperty,
            BrushKeys.ControlBorder);

        // StaysOpen is true, so closing is handled explicitly on Escape, on focus loss, after
        // insertion and when nothing matches.
        var popup = new Popup
        {
            PlacementTarget = d,
            Placement = PlacementMode.Bottom,
            StaysOpen = true,
            AllowsTransparency = true,
            Child = chrome,
        };

        var stare = new StareInterna
        {
            Popup = popup,
            Lista = lista,
            Antet = antet,
        };
        d.SetValue(StareProperty, stare);
        return stare;
    }

    /// <summary>
    /// Intervalul (start, sfarsit) al segmentului de text editat la
    /// pozitia cursorului — segment = continut intre virgule, pentru
    /// campurile acceptand mai multe coduri separate prin virgula.
    /// </summary>
    private static (int start, int sfarsit) Segment(TextBox textBox)
    {
        var text = textBox.Text ?? string.Empty;
        // CaretIndex is clamped to the text length, so the substring searches below cannot run
        // past the end.
        var cursor = Math.Min(textBox.CaretIndex, text.Length);
        // With the caret at 0 there is no character before it, and LastIndexOf(',', -1) would
        // throw; otherwise the segment starts just after the previous comma, or at 0 when there is
        // none (-1 + 1).
        var start = cursor == 0 ? 0 : text.LastIndexOf(',', cursor - 1) + 1;
        var virgula = text.IndexOf(',', cursor);
        // Example: "A, B|C, D" with the caret at 4 gives (2, 6), i.e. " BC" including the leading
        // space; the caller trims it.
        return (start, virgula < 0 ? text.Length : virgula);
    }

    private static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = (TextBox)sender;
        var stare = Stare(textBox);
        // Changes caused by our own insertion, or made programmatically while the field has no
        // focus, must not reopen the list.
        if (stare.Insereaza || !textBox.IsKeyboardFocusWithin)
            return;

        var index = IndexPersoane.Curent;
        var (start, sfarsit) = Segment(textBox);
        var prefix = textBox.Text![start..sfarsit].Trim();
        // A segment the index already contains counts as complete, so the list closes instead of
        // suggesting what is already there.
        if (index is null || index.Contine(prefix))
        {
            stare.Popup.IsOpen = false;
            return;
        }

        // At most 8 suggestions are requested, which keeps the popup within its 260 px MaxHeight.
        var sugestii = index.Cauta(prefix, 8);
        if (sugestii.Count == 0)
        {
            // Nicio sugestie pentru textul tastat: popup-ul se inchide
            stare.Popup.IsOpen = false;
            return;
        }

        stare.Lista.Items.Clear();
        foreach (var sugestie in sugestii)
        {
            stare.Lista.Items.Add(CreeazaItem(textBox, sugestie));
        }
        // No item starts selected, so Enter or Tab without using the arrows closes the list
        // instead of inserting.
        stare.Lista.SelectedIndex = -1;

        // Antetul arata ce fac tastele si, cand un nume apare la mai
        // multe persoane, cate sugestii au nume duplicat
        var duplicate = sugestii.GroupBy(s => s.Nume)
            .Where(g => g.Count() > 1)
            .Sum(g => g.Count());
        // The duplicate count sums every member of each repeated-name group; two people named the
        // same give 2, not 1.
        stare.Antet.Text =
            (duplicate > 0
                ? $"{duplicate} persoane cu același nume · "
                : string.Empty)
            + "Enter/Tab = inserează CNP (sau A/C…/L/X + CNP), Esc = închide";
        // Setting the resource reference again on each refresh switches the header colour to the
        // warning brush and back.
        stare.Antet.SetResourceReference(
            TextBlock.ForegroundProperty,
            duplicate > 0 ? BrushKeys.AccentWarning : BrushKeys.TextSecondary);
        stare.Popup.IsOpen = true;
    }

    private static ListBoxItem CreeazaItem(
        TextBox textBox,
        IndexPersoane.Sugestie sugestie)
    {
        var nume = new TextBlock
        {
            Text = sugestie.Nume,
            FontWeight = FontWeights.SemiBold,
            FontSize = 12,
        };
        nume.SetResourceReference(
            TextBlock.ForegroundProperty,
            BrushKeys.TextPrimary);

        var cnp = new TextBlock
        {
            Text = sugestie.Cnp,
            FontSize = 11,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        cnp.SetResourceReference(
            TextBlock.ForegroundProperty,
            BrushKeys.TextSecondary);

        var detaliu = new TextBlock
        {
            Text = sugestie.Detaliu,
            FontSize = 11,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        detaliu.SetResourceReference(
            TextBlock.ForegroundProperty,
            BrushKeys.TextSecondary);

        var item = new ListBoxItem
        {
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { nume, cnp, detaliu },
            },
            Tag = sugestie,
            Focusable = false,
            Padding = new Thickness(8, 4, 8, 4),
            Cursor = Cursors.Hand,
        };

        // Popup-ul nu ia focusul — inserarea se face direct la mouse-down
        item.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // Handling the event at mouse-down stops the ListBox from selecting or taking focus,
            // which would move focus away and close the list.
            Insereaza(textBox, sugestie);
            e.Handled = true;
        };

        return item;
    }

    /// <summary>
    /// Navigarea prin lista sugestiilor, cat timp popup-ul este deschis.
    /// </summary>
    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var textBox = (TextBox)sender;
        if (textBox.GetValue(StareProperty) is not StareInterna { Popup.IsOpen: true } stare)
            return;

        var items = stare.Lista.Items.Count;

        switch (e.Key)
        {
            case Key.Tab:
            case Key.Enter:
                // Cu o sugestie selectata se insereaza codul ei; Enter este
                // consumat, Tab isi continua navigarea obisnuita. Fara
                // selectie, lista doar se inchide.
                if (stare.Lista.SelectedItem is ListBoxItem item &&
                    item.Tag is IndexPersoane.Sugestie sugestie)
                {
                    Insereaza(textBox, sugestie);
                    // Only Enter is consumed; Tab still moves focus, and the LostKeyboardFocus
                    // handler then closes the list.
                    e.Handled = e.Key == Key.Enter;
                }
                else
                {
                    stare.Popup.IsOpen = false;
                }

                break;

            // Reached only while the popup is open, and it opens only with at least one item, so
            // items is never zero in the modulo.
            case Key.Up:
                // Fara selectie, Up porneste de la ultima sugestie
                stare.Lista.SelectedIndex = stare.Lista.SelectedIndex < 0
                    ? items - 1
                    : (stare.Lista.SelectedIndex - 1 + items) % items;

                stare.Lista.ScrollIntoView(stare.Lista.SelectedItem);
                e.Handled = true;
                break;

            case Key.Down:
                // From -1 (nothing selected), Down lands on index 0; from the last item it wraps
                // back to 0.
                stare.Lista.SelectedIndex = (stare.Lista.SelectedIndex + 1) % items;
                stare.Lista.ScrollIntoView(stare.Lista.SelectedItem);
                e.Handled = true;
                break;

            // Handled here so the window sees Escape as consumed; it can check AreListaDeschisa to
            // decide whether to close the dialog.
            case Key.Escape:
                stare.Popup.IsOpen = false;
                e.Handled = true;
                break;
        }
    }

    /// <summary>
    /// Cand textbox-ul pierde focusul, lista sugestiilor se inchide.
    /// </summary>
    private static void OnLostKeyboardFocus(
        object sender,
        KeyboardFocusChangedEventArgs e)
    {
        if (((TextBox)sender).GetValue(StareProperty) is StareInterna stare)
            stare.Popup.IsOpen = false;
    }

    /// <summary>
    /// Inlocuieste segmentul la care se afla cursorul (de la ultima virgula
    /// pana la urmatoarea; restul textului ramane neatins) cu codul sugestiei.
    /// </summary>
    private static void Insereaza(
        TextBox textBox,
        IndexPersoane.Sugestie sugestie)
    {
        var stare = Stare(textBox);
        var (start, sfarsit) = Segment(textBox);
        var text = textBox.Text ?? string.Empty;

        // When the segment began with a space after a comma, that space is kept so that "A, B"
        // stays comma-space separated.
        var lipire = start > 0 && start < text.Length && text[start] == ' '
            ? " "
            : string.Empty;

        // The flag must be set before Text is assigned, because the assignment raises TextChanged
        // synchronously; finally clears it even if the assignment throws.
        stare.Insereaza = true;
        try
        {
            textBox.Text = text[..start] + lipire + sugestie.Cnp + text[sfarsit..];
            // The caret goes right after the inserted code, so typing can continue with the next
            // comma.
            textBox.CaretIndex = start + lipire.Length + sugestie.Cnp.Length;
        }
        finally
        {
            stare.Insereaza = false;
        }

        stare.Popup.IsOpen = false;
    }
}
