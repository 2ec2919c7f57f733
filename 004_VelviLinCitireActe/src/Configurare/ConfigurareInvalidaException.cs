namespace VelviLin.CitireActe.Configurare;

/// <summary>Configurarea nu se poate încărca: sursa și lista problemelor găsite.</summary>
public sealed partial class ConfigurareInvalidaException : Exception
{
    public string Sursa { get; }

    /// <summary>
    /// Holds every problem found, not just the first, so one run reports them all.
    /// </summary>
    public IReadOnlyList<string> Probleme { get; }
}
