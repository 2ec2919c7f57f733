using System;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Reprezintă o limită de valabilitate specifică.
/// </summary>
/// <param name="EmisaDeLa">Data de la care este valabilă limita.</param>
/// <param name="ExpiraCelTarziu">Data cea mai târzie la care expiră documentul.</param>
public sealed record LimitaValabilitate {

    /// <summary>
    /// Both bounds must be set in every initializer because they are required; there is no default
    /// date range.
    /// </summary>
    public required DateOnly EmisaDeLa { get; init; }

    public required DateOnly ExpiraCelTarziu { get; init; }

}
