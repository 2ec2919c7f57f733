using System;
using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Reprezintă o perioadă de valabilitate a unui document.
/// </summary>
/// <param name="Ani">Durata de valabilitate, în ani.</param>
/// <param name="PanaLaVarsta">Vârsta până la care se aplică perioada (opțional).</param>
/// <param name="Nelimitat">Dacă documentul este valabil pe durată nelimitată.</param>
public sealed record PerioadaValabilitate {

    public int? PanaLaVarsta { get; init; } = default!;

    /// <summary>
    /// Starts empty rather than null when an initializer omits it, so readers can enumerate it
    /// without a null check.
    /// </summary>
    public IReadOnlyList<int> Ani { get; init; }

    public bool Nelimitat { get; init; }

    
    /// <summary>
    /// Only Ani needs assigning here, since PanaLaVarsta defaults to null and Nelimitat to false.
    /// </summary>
    public PerioadaValabilitate() {
        this.Ani = Array.Empty<int>();
    }
}
