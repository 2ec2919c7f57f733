 using System.Globalization;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>Un câmp cu text liber: nume, CUI, dată, solicitant…</summary>
public sealed class CampText : Camp
{
    /// <summary>
    /// The start value becomes both the current and the saved baseline, so a new field is never
    /// reported as modified.
    /// </summary>
    public CampText(string cheie, string eticheta, string? valoare) : base(cheie, eticheta)
    {
        _valoare = _initial = valoare;
    }

    /// <summary>Căsuță mare (<c>&lt;textarea&gt;</c>) în loc de una pe rând.</summary>
    public bool Multilinie { get; init; }

    /// <summary>Ce fel de text e: liber, număr întreg, număr zecimal.</summary>
    public FormatText Format { get; init; }

    /// <summary>Valoarea minimă pentru un întreg (ex. numărul de pagini ≥ 1). Null – fără.</summary>
    public int? Minim { get; init; }
    private int _lungimeMaxima;

    /// <summary>Câte caractere are voie să scrie. 0/negativ – nelimitat.</summary>
    public int LungimeMaxima { get => _lungimeMaxima; set => Seteaza(ref _lungimeMaxima, value); }
    private string? _valoare;

    /// <summary>Textul așa cum e în fișier acum. <c>null</c> dacă elementul lipsește.</summary>
    public string? Valoare
    {
        get => _valoare;
        set
        {
            // Ordinal equality: setting the same text again adds no history entry, but null and
            // empty count as different here.
            if (_valoare == value) { return; }
            _valoare = value;
            Anunta(nameof(Valoare));
            Anunta(nameof(ValoareModel));
            LaSchimbare();
        }
    }

    /// <summary>
    /// Schimbă câmpul pe seama altuia – ex. STATE, când se alege departamentul – și zice de ce. În
    /// panouri se vede numele nou (cu Notificare); în schița imediat, din Valoare. Nimic dacă e la fel
    /// și nu zice nimic.
    /// </summary>
    public void SeteazaAutomat(string? valoare, string? notificare)
    {
        // Unchanged values leave the existing Notificare untouched as well.
        if (_valoare == valoare) { return; }
        _valoare = valoare;
        Anunta(nameof(Valoare));   // din partea Schitei
        Anunta(nameof(ValoareModel));   // din partea Editorului – TextBox-ul e TwoWay
        // The reason is set before LaSchimbare, which keeps it because of pastreazaNotificarea.
        Notificare = notificare;
        LaSchimbare(pastreazaNotificarea: true);
    }

    /// <summary>
    /// SuntEgale treats null and empty as equal, so clearing a missing element does not count as a
    /// change.
    /// </summary>
    public override bool EsteModificat => !SuntEgale(_valoare, _initial);
    public override bool EsteGol => string.IsNullOrWhiteSpace(_valoare);

    /// <summary>Valoarea ca schema o cere la export: fără spații în plus, altfel <c>null</c> –
    /// la fel ca <c>...Out</c> de la modelul de export, fără să existe atâtea clase.</summary>
    public string? ValoareModel =>
        string.IsNullOrWhiteSpace(_valoare) ? null : _valoare.Trim();

    /// <summary>Ce e greșit cu formatul, ca un text care se arată sub câmp. <c>null</c> – bun.</summary>
    public string? ProblemaFormat
    {
        get
        {
            if (Format == FormatText.Liber) { return null; }

            // A blank value is only a format problem when a minimum is set, with the same message
            // for decimal fields.
            if (string.IsNullOrWhiteSpace(_valoare))
            {
                return Minim is null ? null : "Trebuie completată o valoare întreagă.";
            }

            switch (Format)
            {
                case FormatText.Intreg:
                    if (!int.TryParse(_valoare.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
                                      out int i))
                    {
                        return "Trebuie să fie un număr întreg.";
                    }
                    // The minimum is compared through Intreg, which parses the same trimmed text
                    // again; for example "0" with Minim 1 gives "at least 1".
                    if (Minim is { } minim && Intreg is { } val && val < minim)
                    {
                        return $"Trebuie să fie cel puțin {minim}.";
                    }
                    break;

                case FormatText.Zecimal:
                    // A comma is accepted as the decimal separator by turning it into a dot, so
                    // "1234,56" parses like "1234.56" in every culture.
                    if (!double.TryParse(_valoare.Trim().Replace(',', '.'),
                                         NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        return "Trebuie să fie un număr (ex. 1234.56).";
                    }
                    break;
            }

            return null;
        }
    }

    /// <summary>Valoarea ca întreg, dacă e numeric.</summary>
    public int? Intreg
    {
        // Null text makes TryParse fail, so a missing element gives null rather than zero.
        get => int.TryParse(_valoare?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;
    }

    internal override void MarcheazaSalvat()
    {
        // After saving, the current text becomes the baseline, so EsteModificat becomes false
        // until the next edit.
        _initial = _valoare;
        Anunta(nameof(EsteModificat));
    }

    internal override object? CitesteStarea() => _valoare;

    internal override void AplicaStarea(object? stare)
    {
        // Undo and redo write the field directly and then go through LaSchimbare, which clears
        // Notificare and records the step in the history.
        _valoare = (string?)stare;
        Anunta(nameof(Valoare));   // din partea Schitei
        Anunta(nameof(ValoareModel));   // din partea Editorului – TextBox-ul e TwoWay
        LaSchimbare();
    }

    private static bool SuntEgale(string? stanga, string? dreapta) =>
        !string.IsNullOrEmpty(stanga) ? string.Equals(stanga, dreapta, StringComparison.Ordinal)
                                      : string.IsNullOrEmpty(dreapta);

    /// <summary>Cuprinsul inițial al căsuței, ca timpul acestei sesiuni să știe ce e nou.</summary>
    private string? _initial;

}
