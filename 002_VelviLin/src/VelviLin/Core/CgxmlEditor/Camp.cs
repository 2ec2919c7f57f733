 namespace VelviLin.Core.CgxmlEditor;

// --------------------------------------------------------------------------------------
// Clasele Camp – cele trei tipuri. Un cod (CodClasaDrept="AGR-RO-A-2-A1-32") e un CampLista
// al Categoriei, nu un CampText: așa știu ecranele ce și cum să afișeze.
// Toate implementează INotifyPropertyChanged: schimbă câmpul → WPF redesenează singur.
// --------------------------------------------------------------------------------------

/// <summary>
/// Un câmp al unei entități din fișier, așa cum îl știe modelul.
/// </summary>
/// <remarks>
/// Cele trei tipuri acoperă tot ce există în fișier: text, bifă, cod dintr-o listă. Un astfel de
/// câmp știe ce este, care e valoarea lui, dacă e obligatoriu și care sunt problemele lui; el nu
/// știe nimic despre XML. Modificările trec prin <see cref="Camp.Schimbat"/>, iar deciziile care
/// urmează – recalculare, reverificare – se iau mai departe, în document, nu la vizitator.
/// </remarks>
public abstract class Camp : Observabil
{
    private bool _obligatoriu;
    private string? _motivBlocare;
    private string _eticheta;
    private string? _notificare;
    private EntitateVM? _entitate;
    private object? _stareCunoscuta;          // ultima stare cunoscută, pentru istoric

    /// <summary>Dacă câmpul e obligatoriu pentru actul acesta. Spus de scenariu, nu de tip.</summary>
    public bool Obligatoriu { get => _obligatoriu; set => Seteaza(ref _obligatoriu, value); }
    private bool _vizibil = true;

    /// <summary>Dacă câmpul se arată. Pentru ce nu e de interes e ascuns, nu dezactivat.</summary>
    public bool Vizibil { get => _vizibil; set => Seteaza(ref _vizibil, value); }
    private bool _activ = true;

    /// <summary>
    /// <c>false</c> dacă e dependent de actul din pachet sau nu poate fi verificat – motivul stă
    /// în <see cref="MotivBlocare"/>.
    /// </summary>
    public bool Activ
    {
        get => _activ;
        private set
        {
            // EsteBlocat depends on _activ, so it is announced only when Activ actually changed.
            if (Seteaza(ref _activ, value)) { Anunta(nameof(EsteBlocat)); }
        }
    }

    /// <summary>Mesajul care stă în loc de câmp, atunci când e blocat. Nu e eroare.</summary>
    public string? MotivBlocare
    {
        get => _motivBlocare;
        private set
        {
            // TextBlocare shows MotivBlocare unless the field is read-only, so a new reason must
            // refresh it too.
            if (Seteaza(ref _motivBlocare, value)) { Anunta(nameof(TextBlocare)); }
        }
    }

    /// <summary>
    /// A read-only field counts as blocked even while Activ is true and no reason is set.
    /// </summary>
    public bool EsteBlocat => DoarCitire || !_activ;

    /// <summary>Ce scrie sub câmp: motivul blocării, sau mesajul că e calculat.</summary>
    public string? TextBlocare => DoarCitire ? "Câmp calculat – nu se modifică." : MotivBlocare;

    /// <summary>Blochează câmpul cu un motiv, sau îl deblochează (dacă motivul e nul).</summary>
    public void Blocheaza(string? motiv)
    {
        // Activ is set before the reason, so a null reason unblocks and a non-null one, even
        // empty, blocks.
        Activ = motiv == null;
        MotivBlocare = motiv;
    }

    /// <summary>Eticheta cu care apare în interfață.</summary>
    public string Eticheta { get => _eticheta; set => Seteaza(ref _eticheta, value); }

    /// <summary>Placeholder-ul căsuței, sau textul de lângă bifă. Din schema XSD, unde există.</summary>
    public string? Ajutor { get; init; }

    /// <summary>Câmp calculat, care nu se modifică din interfață.</summary>
    public bool DoarCitire { get; init; }

    /// <summary>Entitatea căreia îi aparține câmpul. Făcută de container, o singură dată.</summary>
    public EntitateVM? Entitate
    {
        get => _entitate; internal set
        {
            // Setting the owner snapshots the current value, so the first change after attaching
            // records the attached value as its "before" state.
            _entitate = value;
            RetineStarea();
        }   // pornesc chiar de 'inițial'
    }

    /// <summary>De ce are valoarea asta, când a fost pusă automat. Se arată sub câmp.</summary>
    public string? Notificare { get => _notificare; set => Seteaza(ref _notificare, value); }

    /// <summary>Problemele găsite la ultima verificare, ale acestui câmp.</summary>
    public IReadOnlyList<Problema> Probleme => _probleme;
    private IReadOnlyList<Problema> _probleme = Array.Empty<Problema>();

    /// <summary>Cea mai gravă problemă a câmpului, sau nimic.</summary>
    public NivelProblema? Nivel => _probleme.Count == 0 ? null : _probleme.Max(p => p.Nivel);
    public bool AreEroare => Nivel == NivelProblema.Eroare;
    public bool AreAvertisment => Nivel == NivelProblema.Avertisment;
    public bool AreInformare => Nivel == NivelProblema.Informare;

    /// <summary>Mesajele, lipite: ce apare sub câmp și în caseta de probleme.</summary>
    public string? TextProbleme => _probleme.Count == 0
        ? null : string.Join(Environment.NewLine, _probleme.Select(p => p.Mesaj).Distinct());

    /// <summary>S-a modificat câmpul — din interfață sau prin undo.</summary>
    public event Action<Camp>? Schimbat;

    /// <summary>
    /// Înlocuiește problemele – apelat de <see cref="Cgxml.Verifica"/>, nu de vizitator.
    /// Notifică doar dacă lista s-a schimbat.
    /// </summary>
    internal void Actualizeaza(IReadOnlyList<Problema> probleme)
    {
        // Both lists empty is the common case after a check; returning early skips the
        // element-by-element comparison and any notification.
        if (_probleme.Count == 0 && probleme.Count == 0) { return; }
        // SequenceEqual compares records by value and in order, so the same problems in another
        // order still raise notifications.
        if (_probleme.SequenceEqual(probleme)) { return; }

        _probleme = probleme;
        Anunta(nameof(Probleme));
        Anunta(nameof(Nivel));
        Anunta(nameof(AreEroare));
        Anunta(nameof(AreAvertisment));
        Anunta(nameof(AreInformare));
        Anunta(nameof(TextProbleme));
    }

    /// <summary>Apelat de fiecare subclasă după ce-și schimbă valoarea.</summary>
    protected void LaSchimbare(bool pastreazaNotificarea = false)
    {
        // Automatic setters pass true here because they assign their own Notificare just before
        // calling, and clearing it would erase that reason.
        if (!pastreazaNotificarea) { Notificare = null; }   // orice modificare manuală o anulează
        // Starea de dinainte e cea reținută la ultima schimbare; cea nouă se reține
        // pentru data viitoare.
        var inainte = _stareCunoscuta;
        // The snapshot is taken before any notification, so handlers of Schimbat that change other
        // fields see this field's new state already recorded.
        var dupa = CitesteStarea();
        // Updating the snapshot here keeps the next change's "before" correct even when no history
        // exists yet.
        _stareCunoscuta = dupa;

        // Document-ul nu e construit în același timp cu câmpurile: la încărcare, câmpurile
        // pornesc de la valoarea bună și nu dau înapoi nimic în istoric.
        IstoricCgxml? istoric = Entitate?.Document?.Istoric;
        // IncepeGrup and IncheieGrup bracket the entry and whatever handlers change, so the finally block closes it even
        // if a handler throws.
        istoric?.IncepeGrup();
        try
        {
            istoric?.Inregistreaza(this, inainte, dupa);
            Anunta(nameof(EsteModificat));
            // Schimbat fires after the history entry, and even when the field has no document, so
            // listeners run during loading too.
            Schimbat?.Invoke(this);
        }
        finally
        {
            istoric?.IncheieGrup();
        }
    }

    /// <summary>Memorează starea actuală ca 'inițială'. Apelată de Antet înainte să asculte schimbările.</summary>
    protected void RetineStarea() => _stareCunoscuta = CitesteStarea();

    public override string ToString() => $"{Eticheta} ({Cheie})";

    /// <summary>Cheia, cum e scrisă în XML: InstrumentConstituire, CodClasaDrept, Mama… E nemodificabilă.</summary>
    public string Cheie { get; }

    /// <param name="cheie">Cheia, așa cum e în XML.</param>

    protected Camp(string cheie, string eticheta)
    {
        Cheie = cheie;
        _eticheta = eticheta;
    }

    /// <summary>S-a modificat față de valoarea cu care a pornit?</summary>
    public abstract bool EsteModificat { get; }

    /// <summary>Câmpul e absent sau conține doar spații?</summary>
    public abstract bool EsteGol { get; }

    /// <summary>Apelată la Save, ca din acest moment schimbările să fie noi.</summary>
    internal abstract void MarcheazaSalvat();

    /// <summary>Starea actuală a câmpului, ca valoare comparabilă (undo).</summary>
    internal abstract object? CitesteStarea();

    /// <summary>Aduce un câmp în starea care i se dă.</summary>
    internal abstract void AplicaStarea(object? stare);
}
