using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Evaluația calității sursei rasterizate.</summary>
public sealed record Calitate
{
    /// <summary>Scor agregat.</summary>
    public required double Scor { get; init; }
    /// <summary>
    /// Each metric below may be null on its own, apart from the required Scor.
    /// </summary>
    public double? Claritate { get; init; }
    public double? RezolutieEfectivaDpi { get; init; }
    public double? Contrast { get; init; }
    public double? Reflexii { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a quality with no problems needs no initializer; an explicit
    /// null is still accepted.
    /// </summary>
    public IReadOnlyList<ProblemaCalitate> Probleme { get; init; } = [];
}

/// <summary>Prezența stratului text vectorial pe o pagină.</summary>
public sealed record StratText(bool Prezent, double? Concordanta = null);

/// <summary>Descriere a unei pagini din rezultat.</summary>
public sealed record PaginaRezultat
{
    /// <summary>
    /// The compiler makes every required member be set in the object initializer, but no range is
    /// checked, so Index, sizes and Dpi may be zero or negative.
    /// </summary>
    public required int Index { get; init; }
    public required int LatimePx { get; init; }
    public required int InaltimePx { get; init; }
    public required double Dpi { get; init; }
    public required SursaRaster SursaRaster { get; init; }
    public required Calitate Calitate { get; init; }
    /// <summary>
    /// Optional, unlike the members above; a null here is distinct from a StratText whose Prezent
    /// is false.
    /// </summary>
    public StratText? StratText { get; init; }
}

/// <summary>Alternativă pentru un atribut extras.</summary>
public sealed record Alternativa(string Valoare, double Incredere);

/// <summary>Clasificare cu încredere și alternative.</summary>
public sealed record Clasificare(string Valoare, double Incredere, IReadOnlyList<Alternativa>? Alternative = null);

/// <summary>Motiv al deciziei agregate.</summary>
public sealed record Motiv(
    [property: JsonConverter(typeof(ConvertorMajuscule<CodMotiv>))] CodMotiv Cod,
    string Mesaj,
    JsonObject? Detalii = null);

/// <summary>Rezultat al unei reguli de validare.</summary>
public sealed record Validare(string Regula, RezultatValidare Rezultat, JsonObject? Detalii = null);
