namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Opţiunile cererii de procesare: plafonul de timp al cererii, preferinţa de
/// acurateţe şi data de referinţă („azi”).
/// </summary>
public sealed record OptiuniProcesare
{
    /// <summary>
    /// Each option is nullable; null means the request leaves that setting unset.
    /// </summary>
    public double? BugetMs { get; init; }
    public bool? PrecizieMaxima { get; init; }
    public DateOnly? Azi { get; init; }
}
