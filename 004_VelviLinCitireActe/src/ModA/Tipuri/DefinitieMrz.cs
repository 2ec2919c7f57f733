using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Definitia zonei Machine Readable (MRZ) a unui document.
/// </summary>
public sealed record DefinitieMrz {

    /// <summary>Formatul zonei MRZ.</summary>
    public required FormatZonaMrz Format { get; init; }

    /// <summary>Fata documentului pe care se afla zona MRZ.</summary>
    public required string Fata { get; init; }

    /// <summary>Limitele in milimetri ale zonei MRZ in document.</summary>
    public required RegiuneMm Regiune { get; init; }

    /// <summary>Codul documentului.</summary>
    public required string CodDocument { get; init; }

    /// <summary>Formatul campului numar document.</summary>
    public required NumarDocumentMrz NumarDocument { get; init; }

    /// <summary>Formatul datelor optionale.</summary>
    public required DateOptionaleMrz DateOptionale { get; init; }

    /// <summary>Formatul campului nationalitate; null daca documentul nu o contine.</summary>
    public NationalitateMrz? Nationalitate { get; init; }
}
