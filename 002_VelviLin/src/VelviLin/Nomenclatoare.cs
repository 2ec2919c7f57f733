namespace VelviLin;

/// <summary>Constantele reconcilierii unui act citit cu nomenclatoarele și lista de persoane.</summary>
public static class Nomenclatoare
{
    /// <summary>Codul României în nomenclatorul de țări.</summary>
    public const string RomaniaCod = "RO";

    /// <summary>Textul gol, forma normalizată a unei valori lipsă.</summary>
    public const string TextVid = "";

    /// <summary>Spațiul dintre cuvinte, scos la compactare.</summary>
    public const string TextSemnalulBitotezi = " ";

    /// <summary>Cultura invariantă, pentru majuscule.</summary>
    public const string CulturaInvariantului = "";

    /// <summary>Literele cu diacritice (virgulă și sedilă).</summary>
    public const string LitereDiacritice = "ăâîșțşţĂÂÎȘȚŞŢ";

    /// <summary>Începutul motivului unei valori confirmate de lista de persoane.</summary>
    public const string TextConcordantaFisa = "valoare confirmată de lista de persoane, după ";

    /// <summary>Trimiterea la lista de persoane, la sfârșitul motivelor.</summary>
    public const string TextArataLista = " (vezi lista de persoane)";

    /// <summary>CNP-ul e în listă, dar niciun nume nu se potrivește cu persoana scanată.</summary>
    public const string TextPacientScanat = "CNP-ul se regăsește în lista de persoane, dar numele persoanei scanate diferă";
}
