/*
 * Groups the constant texts and keys of the PDF editor. PdfCore holds property-panel labels, stamp
 * and signature labels, the parts of signature file names and XAML resource key names. TextType
 * lists the predefined stamp kinds plus one dialog title, and TextAcces maps each of them to its
 * Romanian text.
 */
namespace VelviLin.Content;

/// <summary>Textele și cheile de resurse ale editorului PDF (panoul de proprietăți, ștampile, semnături).</summary>
internal static class PdfCore
{
    public const string SufixProprietati = " — proprietăți";
    public const string SufixAdnotariSelectate = " adnotări selectate";
    public const string TextEditareForma = "Trageți de mânere pentru a modifica forma.";
    public const string TextSeAplicaTuturor = "Modificările se aplică tuturor adnotărilor selectate.";
    public const string TextNicioSelectie = "Nicio adnotare selectată";
    public const string TextCuloareSemn = "Culoarea semnului";
    public const string TextCuloareText = "Culoarea textului";
    public const string TextCuloare = "Culoare";
    public const string TextFundal = "Fundal";
    public const string TextUmplere = "Umplere";
    /// <summary>
    /// A .NET custom numeric format with at most one decimal: 12.0 gives "12" and 12.34 gives
    /// "12.3".
    /// </summary>
    public const string FormatMarime = "0.#";
    public const string TextFaraCuloare = "Fără culoare";
    public const string TextInchide = "Închide";
    public const string TextAdaugaData = "Adaugă data";
    public const string TextStampilaProprie = "Ștampilă cu text propriu...";
    public const string TextSemnaturaDigitala = "Semnătură digitală...";
    /// <summary>
    /// Despite the constant's name, its value is the font family name Arial.
    /// </summary>
    public const string Arimo = "Arial";
    public const string DosarSemnaturiNume = "Semnaturi";
    public const string FiltruSemnaturi = "*.png";
    public const string PrefixSemnatura = "semnatura_";
    /// <summary>
    /// 24-hour pattern with a zero-padded year-month-day date, an underscore, then hours, minutes
    /// and seconds; strings in this format sort in time order.
    /// </summary>
    public const string FormatDataSemnatura = "yyyyMMdd_HHmmss";
    public const string ExtensieSemnatura = ".png";

    // chei de resurse (definite în PdfEditorView.xaml)
    public const string CheieStilButonPaleta = "PdfButonPaleta";
    public const string CheieFundalPaleta = "PdfFundalPaleta";
    public const string CheieChenarPaleta = "PdfChenarPaleta";
}

/// <summary>Textele căutării în document.</summary>
internal static class S
{
    public const string Ellipsis = "…";
    public const string CautatCuExtragere = "Niciun rezultat: paginile nu au strat de text.";
    public const string CautatFaraSuccess = "Niciun rezultat";
}

/// <summary>Textele mesajului de reducere a mărimii (tabel ascuns: valori goale).</summary>
internal static class L
{
    public const string _0e804294a40c = "", _10e04a379201 = "", _10f5b6c730af = "", _13cb33fbfce1 = "",
        _82c26f742b1b = "", _86c68100fb45 = "", _9a4b68422f4e = "", _b678eea3b0c8 = "";
}

internal enum TextType
{
    pdfStampCompliant, pdfStampApproved, pdfStampAccepted, pdfStampReceived, pdfStampInvalid,
    pdfStampVoid, pdfStampRejected, pdfStampDraft, pdfStampConfidential, pdfSignatureImageTitle,
}

/// <summary>Textele ștampilelor predefinite și ale dialogurilor de semnătură.</summary>
internal static class TextAcces
{
    /// <summary>
    /// Each declared TextType has its own arm. The default arm catches only values outside the
    /// enum, for example casted integers.
    /// </summary>
    public static string Defines(TextType tip) => tip switch
    {
        TextType.pdfStampCompliant => "CONFORM CU ORIGINALUL",
        TextType.pdfStampApproved => "APROBAT",
        TextType.pdfStampAccepted => "ACCEPTAT",
        TextType.pdfStampReceived => "PRIMIT",
        TextType.pdfStampInvalid => "NEVALID",
        TextType.pdfStampVoid => "ANULAT",
        TextType.pdfStampRejected => "RESPINS",
        TextType.pdfStampDraft => "CIORNĂ",
        TextType.pdfStampConfidential => "CONFIDENȚIAL",
        TextType.pdfSignatureImageTitle => "Alegeți imaginea semnăturii",
        _ => "",
    };
}
