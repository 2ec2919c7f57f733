/*
 * Filters what is typed or pasted into any element that has the Camp attached property, and picks
 * its rules by the field name. Setting the property hooks text-input, Space-key and paste
 * handlers. Each handler uses Comun to build the text as it would look after the edit, then asks
 * Motiv for a rejection reason. When there is a reason, the handler blocks the input and sends the
 * reason as an orange status message. Motiv holds the rules apart from the UI: digits only for
 * numeric fields, forbidden characters per field, and where dots may go in the buyer field.
 */
using VelviLin.Helpers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelviLin;
/// <summary>
/// Proprietate atașată reutilizabilă: numele câmpului din meniu (valoarea
/// enumului PresetManager.ActDosar.Camp), filtrat la tastare.
/// </summary>
public static class FiltruCaractere
{
    public static readonly DependencyProperty CampProperty =
        DependencyProperty.RegisterAttached(
            "Camp",
            typeof(string),
            typeof(FiltruCaractere),
            new PropertyMetadata(null, OnCampChanged));

    public static string GetCamp(DependencyObject d)
        => (string)d.GetValue(CampProperty);

    public static void SetCamp(DependencyObject d, string value)
        => d.SetValue(CampProperty, value);

    private static void OnCampChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
            return;

        // Handlers are detached first so that setting the property again never subscribes twice; a
        // null value just leaves them detached.
        element.PreviewTextInput -= OnPreviewTextInput;
        element.PreviewKeyDown -= OnPreviewKeyDown;
        DataObject.RemovePastingHandler(element, OnPaste);

        if (e.NewValue is string)
        {
            element.PreviewTextInput += OnPreviewTextInput;
            element.PreviewKeyDown += OnPreviewKeyDown;
            DataObject.AddPastingHandler(element, OnPaste);
        }
    }

    private static bool EsteNumar(string camp)
        => camp == nameof(PresetManager.ActDosar.Camp.Preț)
        || camp == nameof(PresetManager.ActDosar.Camp.TaxaJudiciarăStăridă);

    /// <summary>
    /// The Om field forbids only "/". A name that doesn't parse as a Camp value gets an empty set,
    /// so no character is blocked.
    /// </summary>
    private static string Caractere(string camp)
        => camp == nameof(PresetManager.ActDosar.Camp.Om)
            ? "/"
            : Enum.TryParse(camp, out PresetManager.ActDosar.Camp valoare)
                ? PresetManager.ActDosar.CaractereInterzise(valoare)
                : string.Empty;

    private static string NumeCamp(string camp) => camp switch
    {
        nameof(PresetManager.ActDosar.Camp.Om) => "om",
        nameof(PresetManager.ActDosar.Camp.Preț) => "preț",
        nameof(PresetManager.ActDosar.Camp.Cumpărător) => "cumpărător",
        nameof(PresetManager.ActDosar.Camp.TaxaJudiciarăStăridă) => "taxă judiciară de ștampilă",
        nameof(PresetManager.ActDosar.Camp.AvocatCumpărător) => "avocat cumpărător",
        nameof(PresetManager.ActDosar.Camp.Vânzător) => "vânzător",
        nameof(PresetManager.ActDosar.Camp.AvocatVânzător) => "avocat vânzător",
        _ => camp.ToLowerInvariant()
    };

    /// <summary>
    /// Motivul pentru care textul nu poate fi acceptat în câmpul dat, sau null
    /// dacă e în regulă. Logica, independentă de UI — testabilă.
    /// </summary>
    internal static string Motiv(
        string camp,
        string text,
        string actual,
        int cursor)
    {
        if (EsteNumar(camp))
        {
            // An empty string passes, because All is true on no elements.
            return text.All(char.IsDigit)
                ? null
                : "Câmpul admite doar cifre.";
        }

        foreach (char c in text)
        {
            // Each character of the input is checked in order, and the first forbidden one is
            // reported.
            if (Caractere(camp).Contains(c))
                return $"Caracterul {c} nu este admis în câmpul {NumeCamp(camp)}.";
        }

        if (camp == nameof(PresetManager.ActDosar.Camp.Cumpărător))
        {
            for (int i = 0; i < text.Length; i++)
            {
                // The dot's position is cursor + i, its index in the text after the edit, which is
                // where EInNume checks it.
                if (text[i] == '.' && !PresetManager.ActDosar.EInNume(actual, cursor + i))
                    return "Punctul „.” este permis doar între nume și CNP.";
            }
        }

        return null;
    }

    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Input with an empty Text, such as some IME compositions, is let through without a check.
        if (sender is not DependencyObject d || GetCamp(d) is not { } camp
            || string.IsNullOrEmpty(e.Text))
            return;

        (string actual, int cursor) = Comun(
            e.OriginalSource as TextBox ?? d as TextBox,
            e.Text);
        string motiv = Motiv(camp, e.Text, actual, cursor);
        if (motiv is null)
            return;

        e.Handled = true;
        // Marking the event handled stops WPF from inserting the text.
        MessageManager.SendStatus(motiv, Brushes.Orange);
    }

    // Spațiul în câmpurile numerice: WPF îl trimite ca Key.Space, nu ca TextInput
    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space
            && sender is DependencyObject d
            && GetCamp(d) is { } camp
            && EsteNumar(camp))
        {
            e.Handled = true;
            // Passing " " always fails the digits-only rule, so this reuses the numeric field's
            // message.
            MessageManager.SendStatus(Motiv(camp, " ", " ", 0), Brushes.Orange);
        }
    }

    // Blochează și paste-ul cu caractere nepermise, nu doar tastarea
    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not DependencyObject d
            || GetCamp(d) is not { } camp
            || e.DataObject.GetData(DataFormats.UnicodeText) is not string text)
            return;

        // Pasted text is trimmed before checking, so surrounding whitespace never causes a
        // rejection.
        string curat = text.Trim();
        (string actual, int cursor) = Comun(
            e.Source as TextBox ?? d as TextBox,
            curat);
        string motiv = Motiv(camp, curat, actual, cursor);
        if (motiv is null)
        {
            // A valid paste that had surrounding whitespace is swapped for its trimmed form, so
            // the field receives the checked text.
            if (curat != text)
                e.DataObject = new DataObject(DataFormats.UnicodeText, curat);
            return;
        }

        e.CancelCommand();
        MessageManager.SendStatus("Paste blocat: " + motiv, Brushes.Orange);
    }

    /// <summary>
    /// Textul real al câmpului după ce s-ar aplica inserarea/paste-ul tastat:
    /// înlocuiește selecția (sau inserează la cursor), cum face WPF.
    /// </summary>
    private static (string actual, int cursor) Comun(TextBox textBox, string text)
    {
        // With no TextBox, the input is judged alone, as if inserted at position 0.
        if (textBox is null)
            return (text, 0);

        var actual = textBox.Text ?? string.Empty;
        var cursor = Math.Min(textBox.SelectionStart, actual.Length);
        // The selection length is clamped so that Remove can't run past the end of the text.
        var selectia = Math.Min(textBox.SelectionLength, actual.Length - cursor);

        // For example, text "abc" with selection start 1 and length 1, inserting "X", gives
        // ("aXc", 1).
        return (actual.Remove(cursor, selectia).Insert(cursor, text), cursor);
    }
}
