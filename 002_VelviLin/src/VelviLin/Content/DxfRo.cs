/*
 * Holds the Romanian texts of the DXF editor's raster, vectorization and text-rotation messages.
 * The methods insert counts into the messages, and the short constants such as MotivFara,
 * CalParantezaInchisa and Virgula are pieces for joining into longer lines.
 */
namespace VelviLin.Content;

/// <summary>Textele editorului DXF pentru raster, vectorizare și rotirea textelor.</summary>
internal static class DxfRo
{
    public const string RasterInactiv = "Nu există grupuri raster vizibile.";
    /// <summary>
    /// For example, RasterStart(3, 12) gives "Raster: 3 grupuri vizibile, 12 tile-uri.".
    /// </summary>
    public static string RasterStart(int grupuri, int tile) => $"Raster: {grupuri} grupuri vizibile, {tile} tile-uri.";
    public const string RasterFaraGrupuri = "Raster";
    public static string RasterGrupuriActive(int active) => $"Raster ({active})";
    public const string VecInDesen = "Vectorizarea se face doar într-o planșă deschisă.";
    public const string VecFaraTeren = "Nu există imagini raster de vectorizat.";
    /// <summary>
    /// The message ends with a colon and a space, so a list of reasons can be appended after it.
    /// </summary>
    public static string VecIndisponibile(int numar) => $"{numar} imagini nu pot fi vectorizate: ";
    public const string MotivFara = " (";
    public const string CalParantezaInchisa = ")";
    public const string Virgula = ", ";
    public const string TipTransfer = "Parcela";
    public static string VecAdaugate(int entitati, int layere) => $"Vectorizare: {entitati} entități adăugate pe {layere} layere.";
    public const string RotireActiva = "Rotire text: trageți de mâner; Esc renunță.";
    public static string RotireActivaMultipla(int numar) => $"Rotire {numar} texte: trageți de mâner; Esc renunță.";
}
