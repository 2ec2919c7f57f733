/*
 * Immutable record for one identity document found on a page: its region polygon, classification,
 * orientation, quality, fields, optional MRZ zone and validations.
 */
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VelviLin.CitireActe.Contracte.ModA;

public sealed record DocumentIdentitate
{
    /// <summary>Identificator stabil al documentului.</summary>
    public required string Id { get; init; }

    /// <summary>Indexul paginii sursă (0-based).</summary>
    public required int Pagina { get; init; }

    /// <summary>Poligonul regiunii documentului.</summary>
    public required IReadOnlyList<Punct> Poligon { get; init; }

    /// <summary>Tipul general al documentului.</summary>
    public required Clasificare Tip { get; init; }

    /// <summary>Varianta exactă.</summary>
    public Clasificare? Varianta { get; init; }

    /// <summary>Fața documentului.</summary>
    public required Clasificare? Fata { get; init; }

    public required bool Respins { get; init; }
    /// <summary>
    /// Orientation is a required whole number of degrees, while inclination stays optional and
    /// fractional.
    /// </summary>
    public required int OrientareGrade { get; init; }
    public double? InclinareGrade { get; init; }
    public required Calitate Calitate { get; init; }

    public required CampuriDocument Campuri { get; init; }
    public ZonaMrz? Mrz { get; init; }
    /// <summary>
    /// Defaults to an empty list, so readers can iterate without a null check.
    /// </summary>
    public IReadOnlyList<Validare> Validari { get; init; } = [];
    public string? Decupaj { get; init; }
}
