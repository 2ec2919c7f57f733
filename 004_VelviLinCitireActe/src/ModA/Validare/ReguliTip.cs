using System.Collections.Generic;
using System.Text.Json;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Reprezintă regulile de valabilitate pentru un tip de document.
/// </summary>
public sealed record ReguliTip {

    /// <summary>
    /// Each instance gets its own empty dictionary when no formats are given.
    /// </summary>
    public IReadOnlyDictionary<string, string> Formate { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Stays null unless an initializer sets it, despite the non-nullable type.
    /// </summary>
    public RegulaValabilitate Valabilitate { get; init; } = default!;
}
