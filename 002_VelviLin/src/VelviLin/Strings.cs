/*
 * Holds the fixed Romanian texts used by the main window's file tree, new plates, delete
 * confirmation, district loading, Id offsetting and the PDF editor, as compile-time constants
 * grouped by topic. The class also derives from baa.cal, so the static text accessors declared
 * there can be called through Strings as well as through cal. Several constants begin or end with
 * a space, colon or separator, so callers that concatenate them with a name, count or path need no
 * extra spacing.
 */
namespace VelviLin
{
    /// <summary>
    /// Textele ferestrei principale și ale editorului PDF. Metodele scurte sunt ale tabelului ascuns cal
    /// (moștenite); proprietățile lizibile sunt scrise după numele lor.
    /// </summary>
    internal class Strings : baa.cal
    {
        // Arborele de fișiere
        public const string Open = "Deschide";
        /// <summary>
        /// Like the other Subtitle and Shortcut constants, OpenSubtitle only holds the key label
        /// shown beside a menu text; a string constant defines no key binding, so editing it
        /// changes what is displayed, not which key works. Being const, the value is copied into
        /// every use at compile time, and reading it never runs cal's static constructor.
        /// </summary>
        public const string OpenSubtitle = "Enter";
        public const string OpenInActEditor = "Deschide în editorul de acte";
        /// <summary>
        /// OpenFileError ends in a space and Colon is separate, so OpenFileError + "a.pdf" + Colon
        /// + reason reads „Nu s-a putut deschide a.pdf: …”.
        /// </summary>
        public const string OpenFileError = "Nu s-a putut deschide ";
        public const string Colon = ": ";
        /// <summary>
        /// Extdsend includes the leading dot, unlike the dotless entries in
        /// StandaloneTool.Extensii, so it can be appended directly to a file name or compared with
        /// the result of Path.GetExtension.
        /// </summary>
        public const string Extdsend = ".pdf";
        public const string Copy = "Copiază";
        public const string CopyShortcut = "Ctrl+C";
        public const string Paste = "Lipește";
        public const string PasteShortcut = "Ctrl+V";
        public const string Delete = "Șterge";
        public const string DeleteShortcut = "Del";
        public const string Rename = "Redenumește";
        public const string RenameSubtitle = "F2";
        public const string NewFolder = "Folder nou";
        public const string NewFolderShortcut = "Ctrl+Shift+N";
        public const string NewFolderName = "Folder nou";
        public const string MergeFiles = "Unește fișierele PDF";
        public const string CopyFullPath = "Copiază calea completă";
        public const string CopyFullPathSubtitle = "Ctrl+Shift+C";
        /// <summary>
        /// PathCopied is a prefix for a single path, while PathsCopied starts with a space so that
        /// a count goes before it: 3 + PathsCopied gives „3 căi copiate.”.
        /// </summary>
        public const string PathCopied = "Cale copiată: ";
        public const string PathsCopied = " căi copiate.";
        public const string ShowInExplorer = "Arată în folder";
        public const string ExplorerError = "Folderul nu a putut fi deschis: ";
        public const string RefreshHeader = "Reîmprospătează";
        public const string RefreshSubtitle = "F5";
        public const string AdditionalDestinationsMenu = "Copiază și în...";
        public const string AdditionalCopyMenuSubtitle = "alte destinații";
        public const string ClipboardBusy = "Clipboard-ul este folosit de alt program; încercați din nou.";
        /// <summary>
        /// FileCountOne is a complete phrase for exactly one file; FileCountPlural starts with a
        /// space and needs the number in front, e.g. 4 + FileCountPlural gives „4 fișiere”.
        /// </summary>
        public const string FileCountOne = "un fișier";
        public const string FileCountPlural = " fișiere";
        public const string CommaSeparator = ", ";
        public const string MoreFilesSuffix = " și altele: ";
        public const string NoOpenDocuments = "Nu există documente deschise.";

        // Planșele noi
        public const string ActPlansaA = "Planșă A (act)";
        public const string ActPlansaA3 = "Planșă A3 (act)";
        public const string ActPlansaA4 = "Planșă A4 (act)";
        public const string PlansaA = "Planșă A";
        public const string PlansaA3 = "Planșă A3";
        public const string PlansaA4 = "Planșă A4";
        public const string PlansaExtra = "Planșă extra";

        // Confirmarea ștergerii
        public const string DeleteTitle = "Ștergere";
        public const string DoYouWantToDelete = "Ștergeți ";
        /// <summary>
        /// Interrogation, PointNamedName and ArePointNamedNames are pure spacing and punctuation
        /// pieces, so editing one of them changes every sentence built from it.
        /// </summary>
        public const string Interrogation = "? ";
        public const string DeleteSubjectOne = "Fișierul";
        public const string DeleteSubjectMany = "Fișierele";
        public const string DeletePromptIn = " din ";
        public const string PointNamedName = " ";
        public const string DeleteVerbOne = "va fi șters";
        public const string DeleteVerbMany = "vor fi șterse";
        public const string ArePointNamedNames = ".";
        /// <summary>
        /// DeleteOriginal starts with a line feed, so when it is appended to a prompt it begins on
        /// a new line.
        /// </summary>
        public const string DeleteOriginal = "\nFișierul original se șterge și el.";

        // Districtul
        public const string SelectDistrictFolderDialogTitle = "Alegeți folderul districtului";
        public const string DistrictCreatedStatusPrefix = "District creat: ";
        public const string DistrictCreatingOverlay = "Se creează districtul...";
        public const string DistrictLoadingOverlay = "Se încarcă districtul...";
        public const string DistrictLoadedStatus = "Districtul a fost încărcat.";
        public const string DistrictLoadInProgressStatusShort = "Încărcarea districtului este în curs.";
        public const string DistrictOpenNotAllowedStatus = "Districtul nu poate fi deschis acum.";
        public const string StartupCheckSucceededStatus = "Verificarea de pornire a reușit.";
        public const string CgxmlValidationStartedStatus = "Validare CGXML pornită: documente ";
        public const string CgxmlValidationProgressStatus = "Validare CGXML: ";
        public const string CgxmlValidationErrorStatus = "Eroare la validarea CGXML: ";

        // Offset Id-uri
        public const string OffsetIdsBannerText = "Se renumerotează Id-urile...";
        /// <summary>
        /// The text has five placeholders, {0} to {4}; string.Format must receive at least five
        /// arguments or it throws FormatException. Format(text, 1000, 1, 50, 1001, 1050) yields
        /// „Offset 1000: Id 1 – 50 devin 1001 – 1050”.
        /// </summary>
        public const string OffsetIdsBannerDetailText = "Offset {0}: Id {1} – {2} devin {3} – {4}";
        public const string OffsetIdsDataErrorTitle = "Offset Id: date invalide";
        public const string OffsetIdsDataErrorStatus = "Offset Id: date invalide: ";
        public const string OffsetIdsExecutionErrorStatus = "Offset Id: eroare: ";
        public const string OffsetIdsAutomaticRollback = "Modificările au fost anulate automat.";
        public const string OffsetIdsErrorReportLocationLabel = "Raportul și copiile sunt în:";

        // Editorul PDF
        public const string PdfEditorView_Pagina = "Pagina ";
        public const string PdfEditorView_Paginile = " pagini";
        public const string PdfEditorView_SeIncarca = "Se încarcă...";
        public const string PdfEditorView_NuExistaAdnotari = "Nu există adnotări.";
        public const string PdfEditorView_AdnotArile = "Adnotare din fișier, creată în alt program.";
        public const string PdfEditorView_AdnotareExistenta = "Adnotare existentă";
        public const string PdfEditorView_Schita = "Schiță";
        public const string PdfEditorView_StergeAdnotarea = "Șterge adnotarea";
        public const string PdfEditorView_Del = "Del";
        public const string PdfEditorView_EroareCitire = "Eroare la citire: ";
        public const string PdfEditorView_ArgumentException = "Imaginea din clipboard nu poate fi folosită.";
        public const string PdfEditorView_ConfirmaptieineJoasaImaginePaste = "Imaginea a fost lipită pe pagină.";
        /// <summary>
        /// Uses the file-dialog filter syntax: a label, a bar, then patterns separated by
        /// semicolons. Each label must be followed by exactly one pattern entry, otherwise
        /// assigning it to a dialog's Filter throws ArgumentException.
        /// </summary>
        public const string PdfEditorView_FilterImagini = "Imagini (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp";
        public const string PdfEditorView_FOrmatSemnaturaOlografa = "Alegeți imaginea semnăturii olografe";
        public const string PdfEditorView_ImagineMiniatura = "Miniatura";
        public const string PdfEditorView_SemnaturaOlografaDeschideFolder = "Deschide folderul semnăturilor";
        public const string PdfEditorView_SemnaturaOlografaIncarcaNoua = "Încarcă o semnătură nouă...";
        public const string PdfEditorView_SemnaturaOlografaPuneTip = "Clic pentru a pune semnătura pe pagină";
        public const string PdfEditorView_SemnaturaOlografaStergeTip = "Semnătură olografă";
        public const string R113_NrPoint = " · ";
        /// <summary>
        /// R113_Sep1 is a lone carriage return, without a line feed.
        /// </summary>
        public const string R113_Sep1 = "\r";
        public const string R113_Sep2 = " ";
        /// <summary>
        /// R113_AutorBrush and Texting_Blend2 hold the same text; changing one leaves the other as
        /// it is.
        /// </summary>
        public const string R113_AutorBrush = "TextSecondaryBrush";
        public const string Texting_Blend2 = "TextSecondaryBrush";
    }
}
