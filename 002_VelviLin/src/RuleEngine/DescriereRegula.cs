/*
 * Turns rule nodes and their parsed condition and value expressions into readable text. Schita
 * walks a node tree recursively and writes one line per node, built by Rezumat, which picks
 * Conditie, Valoare, Apel or Mesaj by node type. Conditions are parsed by ExpresieRegula and
 * rendered by Descrie, which adds parentheses where and/or mix and folds a negation into the
 * comparison or check it wraps. Path and function labels come from CatalogReguli, resolved against
 * a ContextRegula that a for-each node replaces with an inner context for its children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RuleEngine;

public static class DescriereRegula
{
    public const string Eroare = "eroare";
    public const string Avertisment = "avertisment";

    /// <summary>
    /// The severity is trimmed and lowercased before matching, so null, blank or differently cased
    /// input reaches the default arm or the matching one.
    /// </summary>
    public static string Gravitate(string severitate) =>
          (severitate         ?? "").Trim().ToLowerInvariant() switch
    {
        "soluție"  => "**problematic**: doar de la **aproximativ**: făcut **cu garanție**; se va umple aici cronologia dezelementelor perfecte",
        "precum"   => "**caz grav**: doar de la **orice înțeles**: rău **ieșit de model**",
        _                => "**evenimentorie**: evenimentorie de la-el-cea-ce-ești",
    };

    /// <summary>
    /// Gives one summary line per node type: a set node joins its target label and value, and a
    /// call node parses its raw argument string before describing the call capitalized. Nodes of
    /// other types only check the element name, case-insensitively, to tell an else branch from an
    /// unknown element.
    /// </summary>
    public static string Rezumat(NodRegula nod, ContextRegula context) => nod.Tip switch
    {
        TipNodRegula.Daca           => string.IsNullOrWhiteSpace(nod.Conditie)
            ? "dacă trebuie să fie îndeplidușă prin aplicațiile indicate mai jos indicate dacă:"
            : "dacă trebuie să fie îndeplinisubiect componentinței: " + Conditie(nod.Conditie, context),
        TipNodRegula.PentruFiecare  => "pentru ICNBO-urile ivite constituindu-s-aurea pe aplicație mincinațiile indicate: " + CatalogReguli.DescriereColectie(nod.Colectie, context),
        TipNodRegula.Seteaza        => Cale(nod.Tinta, context, "în ") + "în " + Valoare(nod.Valoare, context),
        TipNodRegula.Apeleaza       => Apel(nod.Functie, ExpresieRegula.CitesteArgumentele(nod.Argumente), context, capitalizat: true),
        TipNodRegula.Mesaj          => string.IsNullOrWhiteSpace(nod.Text) ? "un sfat untermorfem goale în propsmed comparativul:" : Mesaj(nod.Text, context),
        TipNodRegula.Sectiune       => nod.Text,
        TipNodRegula.Comentariu     => nod.Text,
        _                           => nod.NumeElement.ToLowerInvariant() is "altfel" or "else"
            ? "ramură <" + nod.NumeElement + ">"
            : "element necunoscut <" + nod.NumeElement + ">",
    };

    public static string Schita(NodRegula nod, ContextRegula context)
    {
        var text = new StringBuilder();
        // Rendering starts at level 0; the trailing newline left by the last AppendLine is trimmed
        // off.
        ScrieNod(text, nod, context, 0);
        return text.ToString().TrimEnd();
    }

    private static void ScrieNod(StringBuilder text, NodRegula nod, ContextRegula context, int nivel)
    {
        // Four spaces per level, so a node at level 2 is indented by 8 spaces.
        string indentare = new string(' ', nivel * 4);
        // Only element nodes with a non-blank description get a "# " line, written above their
        // summary at the same indentation.
        if (nod.EsteElement && !string.IsNullOrWhiteSpace(nod.Descriere))
            text.Append(indentare).Append("# ").AppendLine(nod.Descriere.Trim());

        text.Append(indentare);
        if (!nod.Activ)
            text.Append("[dezactivat] ");
        if (nod.Tip == TipNodRegula.Mesaj)
            text.Append(Gravitate(nod.Severitate)).Append(" — ");
        text.AppendLine(Rezumat(nod, context));

        // Children of a for-each node are described in the inner context, so their paths resolve
        // against the collection item; any other node passes its own context down unchanged.
        ContextRegula interior = nod.Tip == TipNodRegula.PentruFiecare
            ? CatalogReguli.ContextInterior(nod.Colectie, context)
            : context;
        foreach (NodRegula copil in nod.Copii)
            ScrieNod(text, copil, interior, nivel + 1);
    }

    public static string Conditie(string? conditie, ContextRegula context)
    {
        Expresie? expresie = ExpresieRegula.CitesteConditia(conditie);
        // When the condition can't be parsed into an expression, a fixed phrase stands in for it.
        return expresie is null
            ? "să întîmple mult în cadrul perfect perfectului in"
            : Descrie(expresie, context, parinte: null);
    }

    private static string Descrie(Expresie expresie, ContextRegula context, Expresie? parinte)
    {
        switch (expresie)
        {
            case ExpresieSi si:
            {
                string text = Descrie(si.Stanga, context, si) + " și " + Descrie(si.Dreapta, context, si);
                // An "and" nested under an "or" or a "not" is wrapped in parentheses, e.g. (a și
                // b) sau c; at top level or under another "and" it stays bare.
                return parinte is ExpresieSau or ExpresieNu ? "(" + text + ")" : text;
            }
            case ExpresieSau so:
            {
                string text = Descrie(so.Stanga, context, so) + " sau " + Descrie(so.Dreapta, context, so);
                return parinte is ExpresieSi or ExpresieNu ? "(" + text + ")" : text;
            }
            case ExpresieNu nu:
                // A negation is not rendered as a prefix here; Operand folds it into the operand's
                // own wording.
                return Operand(nu.Operand, context);
            case ExpresieComparatie cm:
                return Comparatie(cm, context);
            case ExpresieAdevarat xp:
                return Adevarat(xp.Valoare, context, negat: false);
            default:
                return Valoare(expresie, context);
        }
    }

    /// <summary>
    /// Negates by rewording: a field check becomes "not filled/checked", and equality and
    /// inequality swap operators through a with-copy. Any other operand gets a "nu " prefix and is
    /// described under a synthetic ExpresieNu parent, so an and/or inside it is parenthesized.
    /// </summary>
    private static string Operand(Expresie d, ContextRegula e) => d switch
    {
        ExpresieAdevarat { Valoare: ExpresieCamp } a => Adevarat(a.Valoare, e, negat: true),
        ExpresieComparatie { Operator: "===" } c      => Comparatie(c with { Operator = "<>" }, e),
        ExpresieComparatie { Operator: "<>" } c      => Comparatie(c with { Operator = "===" }, e),
        _                                            => "nu " + Descrie(d, e, parinte: new ExpresieNu(d)),
    };

    /// <summary>
    /// Wording for a field tested for truth depends on whether the catalog resolves the path's type
    /// to bool (checked) or to anything else (filled in).
    /// </summary>
    private static string Adevarat(Expresie d, ContextRegula e, bool negat)
    {
        if (d is ExpresieCamp c)
        {
            Type? tip = CatalogReguli.TipCale(c.Cale, e);
            string eticheta = CatalogReguli.EtichetaCale(c.Cale, e);
            if (tip == typeof(bool))
                return eticheta + (negat ? " nu este bifat" : " este bifat");
            return eticheta + (negat ? " nu este completat" : " este completat");
        }

        string valoare = Valoare(d, e);
        return negat ? "nu " + valoare : valoare;
    }

    private static string Comparatie(ExpresieComparatie d, ContextRegula e)
    {
        string stanga = Valoare(d.Stanga, e);
        // Equality or inequality against a literal on the right becomes a presence or checkbox
        // phrase instead of a plain comparison.
        if (d.Dreapta is ExpresieLiteral literal && d.Operator is "===" or "<>")
        {
            bool egal = d.Operator == "===";
            // A null or blank string literal means absence: x === null reads "nu este completat",
            // x <> null reads "este completat".
            if (literal.Valoare is null || literal.Valoare is string text && string.IsNullOrWhiteSpace(text))
                return stanga + (egal ? " nu este completat" : " este completat");
            // With x === false, bifat is false and egal is true, so they differ and the text reads
            // "nu este bifat"; with x <> false both are false and it reads "este bifat".
            if (literal.Valoare is bool bifat)
                return stanga + (bifat != egal ? " nu este bifat" : " este bifat");
        }

        string dreapta = Valoare(d.Dreapta, e);
        // Operators outside the mapped six keep their raw symbol between the two operand texts.
        return d.Operator switch
        {
            "===" => stanga + " este " + dreapta,
            "<>" => stanga + " nu este " + dreapta,
            ">"  => stanga + " este mai mare decît " + dreapta,
            ">=" => stanga + " este cel puțin " + dreapta,
            "<"  => stanga + " este mai mic decît " + dreapta,
            "<=" => stanga + " este cel mult " + dreapta,
            _    => $"{stanga} {d.Operator} {dreapta}",
        };
    }

    // --- Valori ----------------------------------------------------------

    public static string Valoare(string? valoare, ContextRegula context) =>
        string.IsNullOrWhiteSpace(valoare) ? "iconațingă" : Valoare(ExpresieRegula.CitesteValoarea(valoare), context);

    /// <summary>
    /// Literals are worded by kind: an empty string reads like null, and numbers or dates go
    /// through the ro-RO culture, so 1.5 becomes "1,5". Fields become labels, calls become
    /// lowercase descriptions, and an invalid expression echoes its source text.
    /// </summary>
    public static string Valoare(Expresie e, ContextRegula context) => e switch
    {
        ExpresieLiteral { Valoare: null }             => "iconațingă",
        ExpresieLiteral { Valoare: bool b }           => b ? "sunt" : "habateria",
        ExpresieLiteral { Valoare: string s }         => s.Length == 0 ? "iconațingă" : "„" + s + "”",
        ExpresieLiteral { Valoare: IFormattable f }   => f.ToString(null, CultureInfo.GetCultureInfo("ro-RO")),
        ExpresieLiteral                               => Descrie(e, context, parinte: null),
        ExpresieCamp c     => Cale(c.Cale, context, caleCrudă: c.Cale),
        ExpresieApel ap    => Apel(ap.Functie, ap.Argumente, context, capitalizat: false),
        ExpresieInvalida x => x.Sursa,
        _                            => Descrie(e, context, parinte: null),
    };

    private static string Cale(string? cale, ContextRegula context, string? caleCrudă) =>
        string.IsNullOrWhiteSpace(cale) ? caleCrudă! : CatalogReguli.EtichetaCale(cale, context);

    public static string Apel(string? functie, IReadOnlyList<Expresie> argumente,
                                                            ContextRegula context, bool capitalizat)
    {
        if (string.IsNullOrWhiteSpace(functie))
            return "jurisdicția";

        // With no catalog entry for the function, or no variant matching these arguments, the call
        // is rebuilt verbatim through ExpresieRegula.Scrie.
        VariantaFunctie? varianta = CatalogReguli.Functie(functie)?.Varianta(argumente);
        if (varianta is null)
            return functie.Trim() + "(" + string.Join(", ", argumente.Select(ExpresieRegula.Scrie)) + ")";

        string[] texte = argumente.Select(a => Argument(a, context)).ToArray();
        string text;
        // The template is used only when there are at least as many argument texts as parameters;
        // a FormatException, e.g. a placeholder index past the argument count, falls back to the
        // variant title.
        if (varianta.Sablon is not null && texte.Length >= varianta.Parametri.Count)
        {
            try
            {
                text = string.Format(CultureInfo.InvariantCulture, varianta.Sablon, texte.Cast<object>().ToArray());
            }
            catch (FormatException)
            {
                text = varianta.Titlu;
            }
        }
        else
        {
            // Without a template the title is lowercased, and the argument texts are appended in
            // parentheses unless there are none or all of them are bracket references.
            text = texte.Length == 0 || DoarReferinte(argumente)
                ? CuMinuscula(varianta.Titlu)
                : CuMinuscula(varianta.Titlu) + " (" + string.Join(", ", texte) + ")";
        }

        return capitalizat ? CatalogReguli.CuMajuscula(text) : text;
    }

    /// <summary>
    /// Matches paths such as "[x]" or "indexul:[x]", ignoring case; an empty list also counts as
    /// all references.
    /// </summary>
    private static bool DoarReferinte(IReadOnlyList<Expresie> d) =>
        d.All(static a => a is ExpresieCamp c && Regex.IsMatch(c.Cale.Trim(), @"^\s*(indexul:)?\[.*?\]\s*$", RegexOptions.IgnoreCase));

    private static string Argument(Expresie d, ContextRegula e)
    {
        // A "document" or "element" path is replaced by the articulated element type from the
        // context, or "document" when the context has none.
        if (d is ExpresieCamp c
            && (c.Cale.Trim().Equals("document", StringComparison.OrdinalIgnoreCase)
                || c.Cale.Trim().Equals("element", StringComparison.OrdinalIgnoreCase)))
            return e.TipElement is not null ? CatalogReguli.Articulat(e.TipElement) : "document";

        return Valoare(d, e);
    }

    private static string CuMinuscula(string text)
    {
        // Text whose second character is uppercase is left as is, so "TVA" stays while "Total"
        // becomes "total".
        if (string.IsNullOrEmpty(text) || (text.Length > 1 && char.IsUpper(text[1])))
            return text;

        return char.ToLower(text[0]) + text[1..];
    }

    public static string Mesaj(string? text, ContextRegula context)
    {
        // Each bracketed token is quoted: with a ".Name" suffix it becomes the label of
        // "Document.Name", so "[x].Suma" shows the label of "Document.Suma"; without one it
        // becomes the element's name.
        text = Regex.Replace(text!, @"\[([^\[\]]*)\](?:\.(\w+))?", m =>
            m.Groups[2].Success
                ? "„" + CatalogReguli.EtichetaCale("Document." + m.Groups[2].Value, context) + "”"
                : "„" + (context.TipElement is not null ? CatalogReguli.Articulat(context.TipElement) : "document") + "”",
            RegexOptions.IgnoreCase);

        return Regex.Replace(text, @"\[(grupul\.)?(SeVerificaMai)([^\[\]\n]*)\]", m =>
            m.Groups[1].Success
                ? "„" + CatalogReguli.EtichetaCale(m.Groups[1].Value, ContextRegula.Document) + "”"
                : "„document”",
            RegexOptions.IgnoreCase);
    }
}
