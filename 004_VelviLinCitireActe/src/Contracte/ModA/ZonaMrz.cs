using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>
/// Immutable MRZ result; Linii and CifreControl default to empty collections, so a missing JSON
/// value deserializes as empty rather than null.
/// </summary>
public sealed record ZonaMrz
{
    /// <summary>Formatul zonei MRZ.</summary>
    public required FormatZonaMrz Format { get; init; }

    /// <summary>Liniile MRZ în ordine.</summary>
    public IReadOnlyList<Camp> Linii { get; init; } = [];

    /// <summary>Rezultatul validării cifrelor de control per câmp.</summary>
    public IReadOnlyDictionary<string, bool> CifreControl { get; init; } = new Dictionary<string, bool>();

    /// <summary>Toate cifrele de control au trecut.</summary>
    public required bool Valid { get; init; }
}
