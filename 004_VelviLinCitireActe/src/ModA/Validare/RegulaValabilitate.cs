using System;
using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Reprezintă o regulă de valabilitate pentru un document.
/// </summary>
/// <param name="Expira">Indică ce se întâmplă când documentul expiră.</param>
/// <param name="ToleranteZile">Toleranța acceptată, în zile.</param>
/// <param name="VarstaMinima">Vârsta minimă pentru aplicarea perioadei.</param>
public sealed record RegulaValabilitate {

    public required ExpirareValabilitate Expira { get; init; }

    /// <summary>
    /// Defaults to one day when an initializer leaves it unset, not zero.
    /// </summary>
    public int ToleranteZile { get; init; } = 1;

    public int VarstaMinima { get; init; }

    /// <summary>
    /// Required, so every rule names its periods explicitly, even when the list is empty.
    /// </summary>
    public required IReadOnlyList<PerioadaValabilitate> Perioade { get; init; }

    public IReadOnlyList<LimitaValabilitate> Limite { get; init; }

    public IReadOnlyList<string> Surse { get; init; }

    /// <summary>
    /// Limite and Surse start as empty arrays, so a rule without limits or sources never holds null
    /// lists.
    /// </summary>
    public RegulaValabilitate() {
        this.Limite = Array.Empty<LimitaValabilitate>();
        this.Surse = Array.Empty<string>();
    }

}
