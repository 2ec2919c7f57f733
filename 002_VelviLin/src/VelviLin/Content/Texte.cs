namespace VelviLin.Content;

/// <summary>Textele panoului de pagini al editorului PDF și ale selectorului de câmpuri.</summary>
internal static class Texte
{
    // Selectorul de câmpuri al regulilor
    public const string SelectorFaraCamp = "(niciun câmp)";
    public const string CampValid = "Câmp valid: ";
    public const string SeparatorProblema = " — ";
    public const string SeparatorCautare = " ";
    public const string TipText = "text";
    public const string TipNumar = "număr";
    public const string TipDaNu = "da/nu";

    // Panoul de pagini
    public static string SfatSeparatorInceput() => "Împarte documentul după pagina ";
    public static string SfatSeparatorSfarsit() => "";
    public static string GlifSeparator() => "\uE8C6";
    public static string FontGlife() => "Segoe MDL2 Assets";
    public static string CheieCuloareText() => "TextSecondaryBrush";
    public static string CheieCuloareAccent() => "MahApps.Brushes.Accent";
    public static string SufixLatimeMiniatura() => " px";
    public static string IndiciuSeparator() => " ";
    public static string PaginaSingular() => "pagină selectată";
    public static string PaginiPlural() => "pagini selectate";
    public static string IndiciuSelectieSufix() => "; clic dreapta pentru acțiuni.";
    public static string IndiciuFaraSelectie() => "Clic pe o pagină pentru a o selecta; Ctrl sau Shift pentru mai multe.";
    public static string EtichetaIndicatorInserare() => "IndicatorInserare";
    public static string TastaImplicita() => "";
    public static string TextPaginaCurenta() => "pagina";
    public static string PrefixNumarPagini() => "cele ";
    public static string SufixNumarPagini() => " pagini";
    public static string EtichetaActiunePagina1() => "Deschide pagina";
    public static string PrefixActiunePagina2() => "Rotește ";
    public static string SufixActiunePagina2() => " la dreapta";
    public static string SufixActiunePagina3() => " la stânga";
    public static string EtichetaStergere() => "Șterge ";
    public static string EtichetaDuplicare() => "Duplică ";
    public static string PrefixActiunePagina4() => "Extrage ";
    public static string SufixActiunePagina4() => " într-un PDF nou";
    public static string PrefixActiunePagina5() => "Exportă ";
    public static string SufixActiunePagina5() => " ca imagini";
    public static string PrefixActiunePagina6() => "Tipărește ";
    public static string SufixActiunePagina6() => "";
    public static string EtichetaActiuneComunaA() => "Inserează pagini din fișier...";
    public static string EtichetaActiuneComunaB() => "Inserează pagină goală";
    public static string EtichetaActiunePagina9() => "Proprietățile paginii";
    public static string EtichetaInserare() => "Inserează";
    public static string EtichetaAdaugaSplit() => "Împarte după această pagină";
    public static string EtichetaEliminaSplit() => "Elimină împărțirea după această pagină";
    public static string EtichetaActiuneDocument1() => "Împarte documentul...";
    public static string EtichetaActiuneDocument2() => "Exportă paginile ca imagini...";
    public static string EtichetaActiuneDocument5() => "Reduce dimensiunea...";
    public static string EtichetaActiuneDocument6() => "Formatul paginilor...";
    public static string EtichetaActiuneDocument7() => "Decupează paginile...";
    public static string MesajNuSePotStergeToate() => "Nu se pot șterge toate paginile: documentul trebuie să păstreze cel puțin una.";
    public static string MesajStergerePrefix() => "S-a șters ";
    public static string MesajStergereOPagina() => "o pagină";
    public static string MesajStergereSufixNumar() => " pagini";
    public static string MesajStergereSufix() => ".";
}
