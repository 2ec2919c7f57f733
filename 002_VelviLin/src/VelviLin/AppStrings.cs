namespace VelviLin
{
    /// <summary>
    /// Textele arborelui de fișiere al ferestrei principale. Membrii scurți sunt din tabelul ascuns
    /// (goi); cei lizibili sunt scriși după numele lor.
    /// </summary>
    internal static class AppStrings
    {
        public static string C => "";
        public static string D => "";
        public static string E => "";
        public static string H => "";
        public static string I => "";
        public static string L => "";
        public static string M => "";
        public static string Z => "";
        public static string _m => "";
        public static string _s => "";
        public static string _v => "";
        public static string _w => "";
        public static string _x => "";
        public static string _y => "";
        public static string ah => "";
        public static string e => "";
        public static string ef => "";
        public static string eg => "";
        public static string f => "";
        public static string i => "";
        public static string n => "";
        public static string o => "";
        public static string p => "";
        public static string q => "";
        public static string r => "";
        public static string s => "";
        public static string t => "";
        public static string u => "";
        public static string v => "";
        public static string za => "";

        public const string QuoteOpen = "„";
        public const string QuoteClose = "”";
        public const string EntryQuoteClose = "” este înregistrat în evidențe.";
        public const string DeleteCountPrefix = "cele ";
        public const string DeleteCountSuffix = " elemente";
        public const string BlockSeparator = "\n\n";
        public const string EntriesPrefix = "Sunt înregistrate în evidențe: ";
        public const string EntriesSuffix = ".";
        public const string FlaggedPrefix = "\nMarcate: ";
        public const string FlaggedSuffix = ".";
        public const string LinksHeader = "Legături către aceste fișiere:";
        public const string PasteCountSeparator = " ";
        public const string PasteTargetPrefix = " în „";
        public const string PasteTargetSuffix = "”.";
    }
}
