namespace VelviLin.Content;

/// <summary>
/// Textele editorului de reguli, după cheie. Nu există un catalog de traduceri: rămâne textul propus
/// de apelant.
/// </summary>
internal sealed class rm
{
    public static rm p { get; } = new();

    public string Traducere(string cheie, string propunere) => propunere ?? cheie;

    public string EnglishProposal(string text) => text;
}
