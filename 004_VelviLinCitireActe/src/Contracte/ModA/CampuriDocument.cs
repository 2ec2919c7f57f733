namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Câmpurile semantice ale unui document de identitate; null = câmpul nu apare.</summary>
public sealed record CampuriDocument
{
    public Camp? Nume { get; init; }
    public Camp? Prenume { get; init; }
    public Camp? NumeAnterior { get; init; }
    public Camp? Cnp { get; init; }
    public Camp? Sex { get; init; }
    public Camp? DataNasterii { get; init; }
    public Camp? LocNastere { get; init; }
    public Camp? Cetatenie { get; init; }
    public Camp? Serie { get; init; }
    public Camp? Numar { get; init; }
    /// <summary>
    /// This is the single document number of the newer card format. Older acts fill Serie and Numar
    /// instead, and the MRZ comparison follows the same split.
    /// </summary>
    public Camp? NumarDocument { get; init; }
    public Camp? TaraEmitenta { get; init; }
    public Camp? EmisDe { get; init; }
    public Camp? DataEmiterii { get; init; }
    public Camp? DataExpirarii { get; init; }
    public Camp? PrenumeTata { get; init; }
    public Camp? PrenumeMama { get; init; }
    /// <summary>
    /// Addresses carry their own state and reasons rather than being a plain Camp.
    /// </summary>
    public Adresa? Domiciliu { get; init; }
    public Adresa? Resedinta { get; init; }
    public Camp? ValabilitateResedinta { get; init; }
}

/// <summary>O adresă citită: liniile de text, componentele și candidații SIRUTA.</summary>
public sealed record Adresa
{
    /// <summary>
    /// Stare is required. A null Motive means no reasons were recorded.
    /// </summary>
    public required StareCamp Stare { get; init; }
    public IReadOnlyList<Motiv>? Motive { get; init; }
    /// <summary>
    /// Defaults to an empty list, so it is never null unless it is set to null.
    /// </summary>
    public IReadOnlyList<Camp> LiniiText { get; init; } = [];
    /// <summary>
    /// Required even when every component inside it is null.
    /// </summary>
    public required ComponenteAdresa Componente { get; init; }
    public CandidatiSiruta? Siruta { get; init; }
}

/// <summary>Componentele adresei, de la județ la apartament.</summary>
public sealed record ComponenteAdresa
{
    public Camp? Judet { get; init; }
    public Camp? TipUat { get; init; }
    public Camp? Uat { get; init; }
    public Camp? Sector { get; init; }
    public Camp? TipLocalitate { get; init; }
    public Camp? Localitate { get; init; }
    public Camp? TipArtera { get; init; }
    public Camp? Artera { get; init; }
    public Camp? Numar { get; init; }
    public Camp? Bloc { get; init; }
    public Camp? Scara { get; init; }
    public Camp? Etaj { get; init; }
    public Camp? Apartament { get; init; }
}
