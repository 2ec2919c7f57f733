namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>Resursele comune casetei semnăturii digitale.</summary>
public static class PdfSigningHelper
{
    /// <summary>Imaginea de fundal (filigranul) a casetei; lipsa fișierului lasă caseta fără filigran.</summary>
    public static string SignatureWatermarkImagePath => Path.Combine(AppContext.BaseDirectory, "Resources", "semnatura-filigran.png");
}
