namespace VelviLin.Content;

/// <summary>Textele operațiilor pe document ale editorului PDF (export, extragere, împărțire, înlocuire).</summary>
internal static class DocumentResources
{
    public const string PdfTextImplicit = "";
    public const string PdfExtensie = ".pdf";
    public const string PdfFilterCereredeadeschis = "Fișiere PDF (*.pdf)|*.pdf";
    public const string PdfStatusInceput = "";
    public const string PdfStatusDupaNumar = " ";
    public const string PdfStatusInDosar = " în dosarul ";
    public const string PdfStatusInFisier = " în fișierul ";
    public const string PdfStatusSfarsit = ".";
    public const string PdfExportImaginiDosarTitlu = "Alegeți dosarul pentru imagini";
    public const string PdfExportImaginiOperatie = "Export imagini...";
    public const string PdfImagineScrisa = "imagine exportată";
    public const string PdfImaginiScrise = "imagini exportate";
    public const string PdfExtragereToatePaginile = "Nu se pot extrage și șterge toate paginile: documentul ar rămâne gol.";
    public const string PdfExtragereTitlu = "Extrage paginile";
    public const string PdfExtragereSufixNume = " - pagini ";
    public const string PdfExtragereOperatie = "Extragere pagini...";
    public const string PdfPaginaExtrasa = "pagină extrasă";
    public const string PdfPaginiExtrase = "pagini extrase";
    public const string PdfImpartireOperatie = "Împărțire document...";
    public const string PdfImpartireStatusInceput = "Documentul a fost împărțit în ";
    public const string PdfImpartireStatusDosar = " fișiere în dosarul ";
    public const string PdfIncarcareInceput = "Se încarcă ";
    public const string PdfIncarcareSfarsit = "...";
    public const string PdfDeschidereEsuataInceput = "Nu s-a putut deschide ";
    public const string PdfDeschidereEsuataSeparator = ": ";
    public const string PdfDeschidereEsuataSfarsit = ".";
    public const string PdfSufixNumarPagini = " pagini";
    public const string PdfSemnaturiInceput = ", ";
    public const string PdfSemnaturiDupaNumar = " semnătur";
    public const string PdfFormaSingular = "ă";
    public const string PdfSemnaturiPlural = "i";
    public const string PdfSemnaturiMijloc = " digital";
    public const string PdfSemnaturiPluralAcord = "e";
    public const string PdfDeschisInceput = "Deschis: ";
    public const string PdfDeschisSeparator = " — ";
    public const string PdfDeschisDupaPagini = " pagini";
    public const string PdfImportContinutTitle = "Alegeți PDF-ul cu noul conținut";
    public const string PdfInlocuiesteInceput = "Se înlocuiește ";
    public const string PdfPosesteContinutPaginaNext0 = "conținutul paginii";
    public const string PdfInlocuiestePaginileInceput = "conținutul celor ";
    public const string PdfInlocuiestePaginileSfarsit = " pagini";
    public const string PdfInlocuiesteCuContinutDin = " cu conținutul din ";
    public const string HtmlR = "?";
    public const string PdfPaginiNext0 = "pagină";
    public const string PdfAuFrostNslNext0 = "pagini";
    public const string PdfInlocuiteCu = " înlocuite cu ";
    public const string PdfPaginiDin = " pagini din ";
}
