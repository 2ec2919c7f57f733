/*
 * Holds the fixed strings for reading and writing rule files, in three groups: text fragments and
 * lowercase tag names, attributes any element may carry, and attributes known per rule element
 * type.
 */
namespace RuleEngine;

/// <summary>Bucățile fixe de text din care se citește și se scrie un fișier de reguli.</summary>
internal static class XmlConstante
{
    public const string DeclaratieXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
    public const string InceputDeclaratieXml = "<?xml";
    /// <summary>
    /// With the closing tag below, this forms one element named fragment, which can give text with
    /// several top-level elements the single root that XML requires.
    /// </summary>
    public const string DeschidereWrapper = "<fragment>";
    public const string InchidereWrapper = "</fragment>";
    public const string InchidereAutonomaTag = " />";
    public const string InchidereTag = "</";
    public const string DeschidereComentariu = "<!-- ";
    public const string InchidereComentariu = " -->";
    /// <summary>
    /// These section markers carry no padding space, unlike the pair above; the space is kept
    /// separately in MargineComentariu.
    /// </summary>
    public const string DeschidereComentariuSectiune = "<!--";
    public const string InchidereComentariuSectiune = "-->";
    public const string MargineComentariu = " ";
    // „--” nu e permis într-un comentariu XML.
    public const string MarcajINEmbedded = "--";
    public const string SeparatorGoalVizibil = "- ";
    /// <summary>
    /// In .NET, "o" is the round-trip format: ISO 8601 with fractional seconds and the time zone
    /// offset.
    /// </summary>
    public const string FormatDateTimeIso = "o";
    /// <summary>
    /// These three constants share the value "reguli" but are separate, so changing one leaves the
    /// others as they are.
    /// </summary>
    public const string NumeRadacinaImplicita = "reguli";
    public const string TagRadacinaLC = "reguli";
    public const string TagReguliLC = "reguli";
    /// <summary>
    /// Every tag name below is written in lowercase.
    /// </summary>
    public const string TagRegulaLC = "regula";
    public const string TagDacaLC = "daca";
    public const string TagPentruFiecareLC = "pentrufiecare";
    public const string TagSeteazaLC = "seteaza";
    public const string TagApeleazaLC = "apeleaza";
    public const string TagMesajLC = "mesaj";
    public const string SeveritateDefault = "neste";
    public const string ValoareActivFalse = "false";
}

/// <summary>Atributele pe care le poate avea orice element al unui fișier de reguli.</summary>
internal static class XmlAtributeUniversale
{
    /// <summary>
    /// CopieDupa, AmprentaSursa and CopiatLa have the same names as the SetReguli properties.
    /// </summary>
    public const string Activ = "activ";
    public const string Descriere = "descriere";
    public const string CopieDupa = "copieDupa";
    public const string AmprentaSursa = "amprentaSursa";
    public const string CopiatLa = "copiatLa";
}

/// <summary>Atributele cunoscute ale elementelor de regulă, după tipul lor.</summary>
internal static class XmlAtributeCunoscute
{
    public const string Conditie = "conditie";
    public const string Colectie = "colectie";
    public const string Tinta = "tinta";
    public const string Valoare = "valoare";
    public const string Functie = "functie";
    public const string Argumente = "argumente";
    public const string Text = "text";
    public const string Severitate = "severitate";
}
