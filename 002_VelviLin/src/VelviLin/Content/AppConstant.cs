namespace VelviLin.Content;

/// <summary>Textele editorului PDF.</summary>
internal static class AppConstant
{
    public const string Default = "";
    public const string DeschisDiagnoza = "TextPdf";

    /// <summary>Textele în română.</summary>
    internal static class cLRo
    {
        public const string MesajEroare = "Eroare: ";
        public const string PdfAccesRestrans = "Accesul la fișier este refuzat.";
        public const string PdfScieri = "Fișierul este deschis în alt program.";
        public const string PdfAtentieEditareEp = " *";
        public const string PdfHintCitire = "Mod citire: paginile nu se modifică.";
        public const string PdfPagini = " pagini";
        public const string PdfDin = "din ";
        public const string FormatZoom = "0";
        public const string SimbolProcent = "%";
        public const string LatimeaPaginii = "Lățimea paginii";
        public const string PdfPagInIntregime = "Pagina întreagă";
        public const string AdsDefault = "Miniatura";
        public const string PdfPaginaPrefix = "Pagina ";
        public const string PdfFaraPaginaIndex = "Pagina acestui semn de carte nu mai există în document.";
        public const string PdfRezultatDin = " din ";
        public const string PozaText = "Textul paginii";
        public const string JGCGeometrie = "Geometrie";
    }
}
