using System;
using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Reprezintă un scenariu de test pentru regulile de valabilitate.
/// </summary>
public sealed record TestReguli {

    public required string Descriere { get; init; } = null!;

    public required IReadOnlyDictionary<string, string> Campuri { get; init; } = null!;

    /// <summary>
    /// Required, so each scenario states its rejected entries, possibly as an empty list.
    /// </summary>
    public required IReadOnlyList<string> Respinse { get; init; } = null!;

    /// <summary>
    /// Nullable; null leaves the test date unset.
    /// </summary>
    public DateOnly? Azi { get; init; }
}
