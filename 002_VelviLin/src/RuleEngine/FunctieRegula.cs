using System.Collections.Generic;
using System.Linq;

namespace RuleEngine;

/// <summary>
/// Descrie o functie builtin accesibila scripturilor, cu variantele ei.
/// </summary>
public sealed class FunctieRegula
{
    public required string Nume { get; init; }
    public required IReadOnlyList<VariantaFunctie> Variante { get; init; }

    /// <summary>
    /// Alege varianta cu aritatea argumentelor; la mai multe variante cu aceeasi aritate
    /// o alege pe cea cu cei mai multi parametri compatibili cu argumentele.
    /// Returneaza <c>null</c> cand nicio varianta nu are aritatea ceruta.
    /// </summary>
    public VariantaFunctie? Varianta(IReadOnlyList<Expresie> argumente)
    {
        var potrivite = Variante
            .Where(d => d.Parametri.Count == argumente.Count)
            .ToList();

        // With zero or one overload of the right count there is nothing to rank; an empty list
        // yields null.
        if (potrivite.Count <= 1)
        {
            return potrivite.FirstOrDefault();
        }

        // Ties keep the earlier entry in Variante, since OrderByDescending is a stable sort.
        // Non-literal arguments never add to the score, so two overloads differing only at such
        // positions tie.
        return potrivite
            .OrderByDescending(d => d.Parametri.Zip(argumente).Count(p => VariantaCompatibila(p.First.Tip, p.Second)))
            .First();
    }

    /// <summary>
    /// Compatibilitate varianta↔argument la selectie: doar literalii sunt comparati,
    /// dupa tipul valorii lor; orice alta expresie nu conteaza la scor.
    /// </summary>
    private static bool VariantaCompatibila(System.Type? @tip, Expresie expresie)
    {
        return expresie switch
        {
            ExpresieLiteral l => l.Valoare switch
            {
                string => tip == typeof(string),
                int or double => tip != typeof(string),
                bool => tip == typeof(bool),
                _ => false
            },
            _ => false
        };
    }
}
