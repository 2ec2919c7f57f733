using System.Xml.Linq;

namespace RuleEngine
{
    /// <summary>
    /// Rezultatul evaluării unei reguli.
    /// </summary>
    /// <param name="Text">Textul mesajului afișat utilizatorului.</param>
    /// <param name="Severitate">Error | Warning | Notice</param>
    /// <param name="Context">
    /// Opțional: orice referință utilă (ex: ID feature, nume parcelă etc.)
    /// </param>
    public sealed record MesajRegula(string Text,
                                     string Severitate,
                                     XElement Sursa,
                                     object? Context = null);
}
