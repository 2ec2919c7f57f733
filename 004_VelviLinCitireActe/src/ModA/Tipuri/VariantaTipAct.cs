namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// O variantă a unui tip de act, emisă într-o anumită perioadă.
/// </summary>
public sealed record VariantaTipAct
{
    /// <summary>
    /// Denumirea variantei.
    /// </summary>
    public required string Denumire { get; init; }

    /// <summary>
    /// Dacă identificarea/citirea poate să fie aproximativă.
    /// </summary>
    public bool Aproximativ { get; init; } = false;

    /// <summary>
    /// Dacă textul variantei e tipărit fără diacritice.
    /// </summary>
    public bool FaraDiacritice { get; init; } = false;

    /// <summary>
    /// Când a fost emisă varianta.
    /// </summary>
    public required PerioadaEmitere Emisa { get; init; }

    /// <summary>
    /// Sursele de referință ale variantei.
    /// </summary>
    public IReadOnlyList<string> Surse { get; init; } = [];

    /// <summary>
    /// Fețele variantei, după cheie.
    /// </summary>
    public required IReadOnlyDictionary<string, FataTipAct> Fete { get; init; }

    /// <summary>
    /// Definiția zonei „Machine-Readable Zone” (MRZ) — dacă există.
    /// </summary>
    public DefinitieMrz? Mrz { get; init; }

    /// <summary>
    /// The constructor carries no SetsRequiredMembers attribute, so Denumire, Emisa and Fete must
    /// still be set in an object initializer or the compiler rejects the creation. System.Text.Json
    /// likewise fails deserialization when any of them is missing.
    /// </summary>
    public VariantaTipAct() { }
}
