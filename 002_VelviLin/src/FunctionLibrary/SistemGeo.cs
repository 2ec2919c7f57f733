namespace FunctionLibrary;

/// <summary>Textele zonei intravilane: numele entităților ignorate (din tabelul ascuns, goale) și formatul coordonatelor.</summary>
internal static class SistemGeo
{
    public static string LN => "";
    public static string LO => "";
    public static string LP => "";
    public static string Ln => "";
    public static string Lo => "";
    public const string PrecizieXyz = "0.000";
}
