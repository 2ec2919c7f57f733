namespace VelviLin.Content;


/// <summary>Configurare vizuală a secțiunii „Fișiere" din Home, injectată de orchestratorul app-ului gazdă.</summary>
public sealed class OptiuniGazda
{
    /// <summary>
    /// All required texts must be set at initialization, so a host cannot omit any label or dialog
    /// setting.
    /// </summary>
    public required string TooltipDeschide { get; init; }

    public required string TitluDialog { get; init; }

    public required string FiltruDialog { get; init; }

    public required string TooltipRecente { get; init; }

    public required string TextFaraRecente { get; init; }

    public required string TextGol { get; init; }

    /// <summary>Implicit <c>500</c>.</summary>
    public double LatimeTextGol { get; init; } = 500d;

    /// <summary><c>true</c> → bifează automat fișierele marcate <c>Deschis=true</c> de tab-ul sesiune. <c>false</c> (implicit) → ignoră stările din sesiune, nu bifează implicit nimic.</summary>
    public bool BifeazaRecenteleDeschise { get; init; }
}
