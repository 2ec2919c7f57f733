namespace VelviLin.CitireActe.Configurare;

public sealed partial class ConfigurareInvalidaException
{
    /// <summary>
    /// The message lists every problem, joined by "; ".
    /// </summary>
    public ConfigurareInvalidaException(string sursa, IReadOnlyList<string> probleme)
        : base($"Configurarea „{sursa}” nu e validă: {string.Join("; ", probleme)}")
    {
        Sursa = sursa;
        Probleme = probleme;
    }

    /// <summary>
    /// Shorthand for a single problem.
    /// </summary>
    public ConfigurareInvalidaException(string sursa, string problema) : this(sursa, [problema]) { }
}
