namespace VelviLin.Core.PdfEditor.Adnotari;

/// <summary>Fontul la care se întoarce măsurarea textului când fontul ales nu are glyphuri.</summary>
public static class BazaFonturi
{
    public const string FontImplicit = "Segoe UI";
}
