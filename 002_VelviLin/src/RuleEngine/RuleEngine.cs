/*
 * Declares immutable record nodes of an expression syntax tree deriving from Expresie: literals,
 * field paths, calls whose arguments are child nodes, and invalid entries carrying source text and
 * a reason.
 */
using System.Collections.Generic;
using System.Text.Json;
namespace RuleEngine
{
    // =====================================================================
    // AST — nodurile arborelui de sintaxă
    // =====================================================================

    public sealed record ExpresieAdevarat(Expresie Valoare) : Expresie;

    public sealed record ExpresieLiteral(object? Valoare, string Sursa = "") : Expresie;
    public sealed record ExpresieCamp(string Cale) : Expresie;
    /// <summary>
    /// Argumente holds nested subtrees, so calls form the tree's branches; Dyn and Sursa are
    /// optional and default to false and empty.
    /// </summary>
    public sealed record ExpresieApel(string Functie, IReadOnlyList<Expresie> Argumente, bool Dyn = false, string Sursa = "") : Expresie;

    public sealed record ExpresieInvalida(string Sursa, string Motiv) : Expresie;
}
