 namespace VelviLin.Core.CgxmlEditor;

/// <summary>O căsuță de confirmare: <c>&lt;CerQuota&gt;true&lt;/CerQuota&gt;</c>.</summary>
public sealed class CampBifa : Camp
{
    public CampBifa(string cheie, string eticheta, bool valoare) : base(cheie, eticheta)
    {
        // The start state counts as saved, so a new checkbox is not reported as modified.
        _valoare = _initial = valoare;
    }

    /// <summary>Cuprinsul inițial al căsuței, ca timpul acestei sesiuni să știe ce e nou.</summary>
    private bool _initial;
    private bool _valoare;

    public bool Valoare
    {
        get => _valoare;
        set
        {
            if (_valoare == value) { return; }
            _valoare = value;
            Anunta(nameof(Valoare));
            LaSchimbare();
        }
    }

    public override bool EsteModificat => _valoare != _initial;

    public override bool EsteGol => false;   // o căsuță e fie bifată, fie nu

    internal override void MarcheazaSalvat()
    {
        _initial = _valoare;
        Anunta(nameof(EsteModificat));
    }

    internal override object? CitesteStarea() => _valoare;
    internal override void AplicaStarea(object? stare)
    {
        // The stored state is always a boxed bool from CitesteStarea; any other object throws an
        // InvalidCastException.
        _valoare = (bool)stare!;
        Anunta(nameof(Valoare));
        LaSchimbare();
    }
}
