using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.Configurare;

/// <summary>
/// Configurarea unui profil hardware tintit.
/// </summary>
public sealed record ProfilHardware
{
    /// <summary>
    /// Required, so deserialization fails when the list is absent, but an empty list is still
    /// accepted.
    /// </summary>
    public required IReadOnlyList<Provider> Provideri { get; init; }
    public CerinteProfil Cerinte { get; init; }
    /// <summary>
    /// Deserialized through ConvertorFire rather than the default number handling; null leaves the
    /// thread count unset.
    /// </summary>
    [JsonConverter(typeof(ConvertorFire))]
    public int? Fire { get; init; }
    public int? VramMaxMb { get; init; }
    /// <summary>
    /// Defaults to an empty map, so a profile without batch sizes never exposes null.
    /// </summary>
    public IReadOnlyDictionary<string, int> Loturi { get; init; } = new Dictionary<string, int>();
    public NivelTta Tta { get; init; } = NivelTta.Redus;
    public bool Vlm { get; init; } = false;
}

/// <summary>
/// Autodetectia provider-ului de executie.
/// </summary>
public sealed record Autodetectie(IReadOnlyList<string> Ordine, string Fallback);

/// <summary>
/// Pachetul modelelor de inferenta.
/// </summary>
public sealed record ReferintaModel(string Pachet);

/// <summary>
/// Un pas al pipeline-ului secundar.
/// </summary>
/// <param name="Pas">Numele pasului</param>
/// <param name="Componenta">Componenta tehnica</param>
/// <param name="Model">Identificatorul modelului, optional</param>
/// <param name="Parametri">Parametrii specifici pasului</param>
public sealed record PasPipeline(string Pas, string Componenta, string? Model = null, System.Text.Json.JsonElement? Parametri = null);

/// <summary>
/// Configurarea pipeline-ului secundar (§14.2).
/// </summary>
public sealed record ConfigurarePipeline
{
    /// <summary>
    /// Pasii pipeline-ului (Mod A).
    /// </summary>
    public IReadOnlyList<PasPipeline> ModA { get; init; } = Array.Empty<PasPipeline>();
}

/// <summary>
/// Parametrii augmentarii la testare (test-time augmentation).
/// </summary>
public sealed record Tta
{
    /// <summary>
    /// Lista factorilor de scalare.
    /// </summary>
    public IReadOnlyList<double> Scari { get; init; } = [1.0];

    /// <summary>
    /// Lista rotatiilor suplimentare, in grade.
    /// </summary>
    public IReadOnlyList<double> RotiriFineGrade { get; init; } = [0.0];
}

/// <summary>
/// Pragul de abtinere.
/// </summary>
/// <param name="CalitateMinima">Valoarea minima de calitate pentru abtinere</param>
public sealed record Abtinere(double CalitateMinima);

/// <summary>
/// Politica de calitate si modurile de functionare (§14.5).
/// </summary>
public sealed record Politici
{
    public required bool ModPrecizieMaxima { get; init; }
    /// <summary>
    /// Defaults to a single scale of 1.0 and a rotation of 0.0, which is one pass with no
    /// augmentation.
    /// </summary>
    public Tta Tta { get; init; } = new Tta();
    public required IReadOnlyDictionary<string, double> Praguri { get; init; }
    public required Abtinere Abtinere { get; init; }
    /// <summary>
    /// Null means no time budget is set.
    /// </summary>
    public double? BugetTimpS { get; init; }
    /// <summary>
    /// Looks the field up first and falls back to the "implicit" key; if neither exists the indexer
    /// throws KeyNotFoundException, so the map must always contain "implicit".
    /// </summary>
    public double Prag(string camp) => Praguri.TryGetValue(camp, out var val) ? val : Praguri["implicit"];
}

/// <summary>
/// Directorul tipurilor de acte (§14.6).
/// </summary>
public sealed record TipuriActe(string Director);
