namespace VelviLin.Core.PdfEditor;

/// <summary>Textele și tiparele fixe ale proprietăților PDF și ale obiectelor PDF.</summary>
internal static class Lang
{
    public const string Gol = "";
    public const string Portret = "portret";
    public const string Peisaj = "peisaj";
    public const string ApostrofSimplu = "'";

    /// <summary>Bara inițială a unui nume PDF.</summary>
    public const string MNP = "/";

    /// <summary>Data PDF „D:aaaaLLzzOOmmSS” cu fus orar: grupurile 1–6 sunt câmpurile datei, 7 fusul.</summary>
    public const string DataRegex = @"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?([Zz]|[+\-][0-9']*)?";
}
