namespace VelviLin.Core.PdfEditor;

/// <summary>Bucăți fixe de text pentru proprietățile și obiectele PDF.</summary>
internal static class Lang
{
    public const string Gol = "";
    public const string ApostrofSimplu = "'";
    /// <summary>Data PDF: D:aaaa[ll[zz[HH[mm[SS]]]]][fus], grupurile 1–6 câmpurile, 7 fusul.</summary>
    public const string DataRegex = @"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?(Z|[+\-]\d{2}'?(?:\d{2}'?)?)?";
    /// <summary>Bara inițială a unui nume PDF.</summary>
    public const string MNP = "/";
    public const string Portret = "portret";
    public const string Peisaj = "peisaj";
}
