namespace VelviLin.CitireActe.Modele;

/// <summary>Specificația unui tensor de intrare așa cum iese din exportatorul
/// de modele. Fără ghicituri: valorile vin din specificația, nu din inferență.</summary>
public sealed record IntrareModel
{
    /// <summary>Numele intrării în grafurile ONNX.</summary>
    public required string Nume { get; init; }
    /// <summary>Forma intrării, dimensiunile axelor tensorului.</summary>
    public required IReadOnlyList<int> Forma { get; init; }
    /// <summary>Tipul elementelor tensorului de intrare.</summary>
    public string Dtype { get; init; } = "float32";
    /// <summary>Canalele cu care a fost antrenată intrarea.</summary>
    public string Culoare { get; init; } = "gri";
    /// <summary>Normalizarea aplicată intensităților.</summary>
    public required NormalizareIntrare Normalizare { get; init; }
    /// <summary>Lățimea multiplilor de bloc.</summary>
    public int LatimeMultiplu { get; init; } = 1;
    /// <summary>Valoarea de completare.</summary>
    public int Completare { get; init; } = 255;
}
