namespace VelviLin.Content;

/// <summary>Textele generării geometriilor IE din editorul DXF.</summary>
internal sealed class Siruri
{
    public static Siruri Instanta { get; } = new();

    public string CheieFolderIe() => "caleVerificare";
    public string TitluLayerImobile() => "Layerul imobilelor";
    public string MesajGeometriiIeDoarInEditor() => "Geometriile IE se generează doar dintr-o planșă deschisă în editor.";
    public string MesajFaraLayerImobile() => "Nu a fost ales layerul imobilelor.";
    public string MesajFolderIeLipsa() => "Folderul IE „";
    public string MesajFolderIeLipsaSfarsit() => "” nu există.";
    public string MesajFaraImobile() => "Layerul „";
    public string MesajFaraImobileSfarsit() => "” nu conține imobile.";
    public string HintCalculGeometriiIe() => "Se calculează geometriile IE...";
    public string ProgresGeometriiIe() => "Geometrii IE: ";
    public string ProgresSeparator() => " / ";
    public string MesajDocumentSchimbat() => "Planșa s-a schimbat în timpul calculului; geometriile IE nu au fost aplicate.";
    public string DescriereComandaGeometriiIe() => "Geometrii IE";
    public string MesajGeometriiIeGenerate() => "Geometriile IE au fost generate.";
    public string MesajEroareGeometriiIe() => "Eroare la generarea geometriilor IE: ";
}
