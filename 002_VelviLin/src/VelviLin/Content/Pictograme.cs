namespace VelviLin.Content;

/// <summary>Glifele și fonturile barei de file.</summary>
internal static class Pictograme
{
    public const string Familie = "Segoe MDL2 Assets";
    public const string Caseta = "Segoe UI Symbol";
    public const string Deschide = "\uE8E5";
    public const string Compara = "\u25BE";
    public const string TooltipInchide = "Închide fila";
}

/// <summary>Glifele butoanelor gazdei de file.</summary>
internal static class Glifuri
{
    public const string Deschide = "\uE8E5";
    public const string Recent = "\uE81C";
}

/// <summary>Cheile de resurse ale gazdei de file.</summary>
internal static class Tokens
{
    public const string BgRoot = "Tokens.BgRoot";
}

/// <summary>Textele gazdei de file: membrii scurți sunt din tabelul ascuns (goi), cel lizibil e scris după nume.</summary>
internal static class CR
{
    public static string al => "";
    public static string cu => "";
    public static string cv => "";
    public static string eb => "";
    public static string un => "";
    public const string inchideTotTooltip = "Închide toate filele";
}
