/*
 * Maps fixed integer keys to the Romanian texts of the PDF editor's save flow; Şterge looks a key
 * up and returns its text.
 */
namespace VelviLin.Content;

/// <summary>Textele numerotate ale salvării din editorul PDF.</summary>
internal static class Limbi
{
    /// <summary>
    /// The static table is built once, and some keys share identical texts. TryGetValue in Şterge
    /// means a lookup never throws.
    /// </summary>
    private static readonly Dictionary<int, string> Texte = new()
    {
        [136] = "Modificări nesalvate",
        [178] = "Eroare",
        [274] = "Documentul are ",
        [363] = "Semnături digitale",
        [503] = "Documentul „",
        [504] = "” nu a putut fi deschis: ",
        [505] = "Nu există modificări de salvat.",
        [506] = "o semnătură digitală",
        [507] = " semnături digitale",
        [508] = ". Salvarea peste fișier le invalidează. Continuați?",
        [509] = ". Copia salvată nu le va mai avea valabile. Continuați?",
        [510] = "Salvat: ",
        [511] = "Documentul „",
        [512] = "” are modificări nesalvate. Le salvați?",
    };

    /// <summary>Textul cu numărul dat; un număr necunoscut dă textul gol.</summary>
    public static string Şterge(int numar) => Texte.TryGetValue(numar, out var text) ? text : "";
}
