/*
 * Holds Romanian constants for the related-sectors messages of the DXF editor. Some contain {0}
 * and {1} placeholders for string.Format, and others are fragments that begin with a space or a
 * colon and are joined around a sector name.
 */
namespace VelviLin.Content;

/// <summary>Textele sectoarelor înrudite din editorul DXF.</summary>
internal static class LocalizedStrings
{
    public const string Sectoare_Inrudite = "Sectoare înrudite";
    /// <summary>
    /// {0} takes the sector.
    /// </summary>
    public const string Sectoare_InruditeneRefresh = "Planșa sectorului {0} are modificări nesalvate. Se reîncarcă de pe disc?";
    public const string SectoareInrudite_Refreshed = "Sectorul {0} a fost reîncărcat.";
    /// <summary>
    /// {0} takes the sector, and {1} follows the colon after the failure text.
    /// </summary>
    public const string SectoareInrudite_RefreshFailed = "Sectorul {0} nu a putut fi reîncărcat: {1}";
    public const string Sectoare_ModificatPeDisc = " s-a modificat pe disc. Se reîncarcă?";
    public const string Sectoare_GabaritSalvat = ": gabaritul a fost salvat.";
    /// <summary>
    /// Ends mid-sentence after "în ", so a destination has to be appended after it.
    /// </summary>
    public const string Sectoare_GabaritModificatNesalvat = " are gabaritul modificat și nesalvat. Se salvează în ";
    public const string Sectoare_GabaristModificatIeie = " are gabaritul modificat. Se salvează înainte de închidere?";
    public const string Sectoare_Ca7 = "Gabarit modificat";
    public const string Sectoare_gloriile = " este blocat.";
    public const string Sectoare_Inrudite_Rem = " este deblocat.";
    public const string Sectoare_Inrudite_Crabbie = "Planșa";
    public const string Sectoare_Inrudite_CursorEnvy = " (desen propriu)";
    /// <summary>
    /// Opens a parenthesis that this text leaves unclosed.
    /// </summary>
    public const string Sectoare_Inrudite_CursorSector = " (sector";
    public const string Sectoare_Inrudite_CursorBlocat = ", blocat";
    public const string Sectoare_gol = "";
    public const string Sectoare_prefix = " (";
    public const string Sectoare_sufix = ")";
    /// <summary>
    /// The value is a single identifier-style word, not a sentence; the same holds for
    /// Sectoare_Inrudite_CursorCuloare.
    /// </summary>
    public const string Topo_Importat = "TextPrimary";
    public const string Sectoare_Inrudite_CursorCuloare = "GeoAccentBrush";
    public const string Sectoare_Inrudite_Crabb = " este blocat: nu se poate desena în el.";
    public const string Sectoare_Inrudite_Crabbo = " nu se poate edita: sectorul este ";
    public const string Sectoare_Good = "blocat";
    public const string Sectoare_Br = "ascuns";
    public const string Sectoare_Inrudite_CrabboSfarsit = ".";
    public const string Sectoare_Inrudite_SalvgabaritText = "Gabaritul planșei {0} a fost salvat.";
}
