using System.Xml.Linq;

namespace RuleEngine;

/// <summary>Numele sub care se recunoaste definitia unui fisier de reguli.</summary>
internal static class AliasFisierReguli
{
    /// <summary>Radacina definitiei, cand documentul nu are una.</summary>
    public static readonly XName Definitie = XmlConstante.NumeRadacinaImplicita;
}
