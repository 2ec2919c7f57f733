namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>Citirea unui document prin PDFium, înaintea transformărilor care nu primesc parola.</summary>
public static class MotorPdfium
{
    /// <summary>
    /// Deschide documentul cu parola lui și îl întoarce scris fără securitate, cu numărul de pagini și
    /// de semnături.
    /// </summary>
    public static (byte[] Continut, int NumarPagini, int NumarSemnaturi) Interpreteaza(byte[] continut, string? parola)
    {
        using var document = DocumentPdfium.Deschide(continut, parola, cuFormulare: false);
        // 6 = FPDF_NO_INCREMENTAL | FPDF_REMOVE_SECURITY
        return (document.Salveaza(6u), document.NumarPagini, document.NumarSemnaturi);
    }
}
