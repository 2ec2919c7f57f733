namespace VelviLin.Core.Verificare;

/// <summary>
/// O linie a eşantionului ieşit la tragere.
/// </summary>
public sealed record RezultatVerificare(
    int             Id,
    MotivVerificare Motiv,
    SursaParteaIII  ParteaIII,
    string          Ie,
    string          Dosar,
    bool            ArePdf,
    bool            Vazut,
    string          Mentiune)
{
    /// <summary>
    /// Există mențiune de evidență atașată eșantionului.
    /// </summary>
    public bool AreMentiune => !string.IsNullOrWhiteSpace(Mentiune);
}
