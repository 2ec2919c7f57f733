namespace VelviLin.CitireActe.Modele;

/// <summary>Specificația unei ieșiri a modelului așa cum iese din exportatorul
/// de modele. Fără ghicituri: valorile vin din specificația, nu din inferență.</summary>
public sealed record IesireModel
{
    /// <summary>Numele ieșirii în grafurile ONNX.</summary>
    public required string Nume { get; init; }
    /// <summary>Forma cu care e consumată ieșirea.</summary>
    public required string Tip { get; init; }
    /// <summary>Pasul orizontal al ieșirii.</summary>
    public int PasOrizontal { get; init; } = 1;
    /// <summary>Simbolul blank al alfabetului CTC.</summary>
    public int Blank { get; init; }
    /// <summary>Șirul ordonat al caracterelor recunoscute.</summary>
    public string? Alfabet { get; init; }
    /// <summary>Versiunea alfabetului.</summary>
    public string? VersiuneAlfabet { get; init; }
    /// <summary>Micșorarea față de rezoluția intrării, dacă e cazul.</summary>
    public double? Micsorare { get; init; }
    /// <summary>Pragul de probabilitate de la post-procesare, dacă e cazul.</summary>
    public double? Prag { get; init; }
    /// <summary>Orientarea de citire a ieșirii.</summary>
    public string? Orientare { get; init; }
}
