 using VelviLin.Core.CgxmlEditor.Nomenclatoare;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Codul unei categorii (<c>AGR-RO-A-2-A1-32</c>) sau toate codurile NUTS (<c>RO123</c>).
/// Fișierul scrie doar codul; ieșirea cere codul cu denumirea între paranteze.
/// </summary>
public sealed class CampLista : Camp
{
    private string? _cod;
    private string? _initial;
    private ListaCoduri _lista;
    private Func<ElementLista, bool>? _filtru;

    public CampLista(string cheie, string eticheta, ListaCoduri lista, string? cod)
        : base(cheie, eticheta)
    {
        _lista = lista;
        // Blank codes are stored as null, so EsteGol and the comparisons see a single empty value.
        _cod = _initial = string.IsNullOrWhiteSpace(cod) ? null : cod;
    }

    /// <summary>Lista după care se caută; se poate înlocui, de exemplu cu județele după ce s-a ales regiunea.</summary>
    public ListaCoduri Lista
    {
        get => _lista;
        set
        {
            // Replacing the list does not clear the code; a code missing from the new list is
            // shown as unknown.
            _lista = value;
            Anunta(nameof(Lista));
            Anunta(nameof(Optiuni));
            Anunta(nameof(EstePermis));
            Anunta(nameof(EsteNecunoscut));
        }
    }

    /// <summary>Filtrul după care se scot codurile care nu sunt permise (by design de pe Categorie).</summary>
    public Func<ElementLista, bool>? FiltruDependent
    {
        get => _filtru;
        set
        {
            // Optiuni and EstePermis are announced, so both are recomputed when just the filter
            // changes.
            _filtru = value;
            Anunta(nameof(Optiuni));
            Anunta(nameof(EstePermis));
        }
    }

    public string? Cod { get => _cod; set => Seteaza(value); }

    private bool Seteaza(string? cod)
    {
        if (string.IsNullOrWhiteSpace(cod)) { cod = null; }
        if (_cod == cod) { return false; }

        _cod = cod;
        AnuntaCod();
        LaSchimbare();
        return true;
    }

    /// <summary>Elementul ales din listă, sau <c>null</c>.</summary>
    public ElementLista? Ales { get => _lista.ElementPentru(_cod); set => Seteaza(value?.Cod); }

    /// <summary>Codul nu apare în listă – rămâne așa în fișier, dar merită o observație.</summary>
    public bool EsteNecunoscut => Ales?.Necunoscut ?? false;

    /// <summary>
    /// Elementele care intră la drop-down: toate, sau doar cele ale filtrului.
    /// Dacă alesul nu e între ele (ex. CodClasaDrept cu o grupă care nu e by design),
    /// e adăugat fără filtru – altfel nu s-ar vedea cu ce scrie fișierul.
    /// </summary>
    public IReadOnlyList<ElementLista> Optiuni
    {
        get
        {
            // A new list is built on every read, so the insertion below never changes the code
            // list.
            var lista = (_filtru is null ? _lista.Elemente : _lista.Elemente.Where(_filtru)).ToList();
            // The current choice goes first even when the filter rejects it, so the drop-down can
            // always show what the file holds.
            if (Ales is { } ales && !lista.Contains(ales))
            {
                lista.Insert(0, ales);
            }
            return lista;
        }
    }

    /// <summary>Codul ales e permis de filtru. <c>true</c> dacă nu e ales nimic, codul e necunoscut sau nu există filtru.</summary>
    public bool EstePermis
    {
        get
        {
            // Unknown codes are not judged by the filter, since the filter cannot evaluate them.
            if (_cod == null || _filtru == null) { return true; }
            var ales = Ales;
            return ales == null || ales.Necunoscut || _filtru(ales);
        }
    }

    /// <summary>Scoate alegerea pentru că s-a schimbat codul din care depindea (ex. regiunea din județ). Notificare de ce.</summary>
    public void GolesteDinCauza(string? motiv)
    {
        // An empty field keeps its old Notificare and adds no history entry.
        if (_cod == null) { return; }   // era deja liber
        _cod = null;
        AnuntaCod();
        Notificare = motiv;              // de ce a dispărut alegerea
        LaSchimbare(pastreazaNotificarea: true);
    }

    /// <summary>Alege singur codul (ex. STATE) când s-a schimbat ce a ales omul în altă listă. Notificare de ce.</summary>
    public void SeteazaAutomat(string? cod, string? notificare)
    {
        if (string.IsNullOrWhiteSpace(cod)) { cod = null; }
        if (_cod == cod) { return; }   // era deja ce trebuia
        _cod = cod;
        AnuntaCod();
        Notificare = notificare;        // de ce a ales ce a ales
        LaSchimbare(pastreazaNotificarea: true);
    }

    /// <summary>Pune codul cu care pornește câmpul, ca valoare inițială, fără să treacă prin istoric.</summary>
    internal void Initializeaza(string? cod)
    {
        // Saved baseline, undo snapshot and current value become the same code, so neither
        // EsteModificat nor the history sees a change.
        _cod = _initial = string.IsNullOrWhiteSpace(cod) ? null : cod;
        RetineStarea();   // pornesc chiar de 'inițial'
        AnuntaCod();
    }

    public override bool EsteModificat => _cod != _initial;
    public override bool EsteGol => _cod == null;

    internal override void MarcheazaSalvat() { _initial = _cod; Anunta(nameof(EsteModificat)); }

    internal override object? CitesteStarea() => _cod;
    internal override void AplicaStarea(object? stare)
    {
        _cod = (string?)stare;
        AnuntaCod();
        LaSchimbare();
    }
    private void AnuntaCod()
    {
        Anunta(nameof(Cod));
        Anunta(nameof(Optiuni));
        Anunta(nameof(EsteNecunoscut));
        Anunta(nameof(EstePermis));
    }
}
