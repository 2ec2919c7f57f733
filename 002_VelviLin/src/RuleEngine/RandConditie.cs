namespace RuleEngine;

/// <summary>
/// Un rand de conditie din editorul de reguli: un camp comparat cu o
/// valoare, o verificare sau un text liber.
/// </summary>
public sealed class RandConditie
{
    /// <summary>Felul randului: camp, verificare sau text liber.</summary>
    public TipRandConditie Tip { get; set; }

    /// <summary>Campul si operatorul, cand Tip e Camp.</summary>
    public string Cale { get; set; } = "";
    /// <summary>
    /// Operator and Valoare are used only when Tip is Camp; CereValoare tells whether Valoare is
    /// needed at all.
    /// </summary>
    public OperatorCamp Operator { get; set; }
    public string Valoare { get; set; } = "";

    /// <summary>Verificarea si argumentele ei, cand Tip e Verificare.</summary>
    public string Functie { get; set; } = "";
    /// <summary>
    /// Each argument is text that CatreExpresie parses with CitesteValoarea, so "'x'" becomes the
    /// string x and "x" becomes a field.
    /// </summary>
    public List<string> Argumente { get; set; } = new();

    /// <summary>Verificarea e negata.</summary>
    public bool Negat { get; set; }

    /// <summary>Textul conditiei, cand Tip e Expresie.</summary>
    public string Text { get; set; } = "";

    /// <summary>
    /// The four empty/filled and yes/no operators compare against a fixed literal, so whatever is
    /// typed in Valoare is ignored for them.
    /// </summary>
    public static bool CereValoare(OperatorCamp op) =>
        op is not (OperatorCamp.EsteGol or OperatorCamp.EsteCompletat or OperatorCamp.EsteDa or OperatorCamp.EsteNu);

    /// <summary>
    /// Randul are tot ce-i trebuie pentru a fi scris ca expresie.
    /// </summary>
    public bool EsteComplet => Tip switch
    {
        TipRandConditie.Camp => !string.IsNullOrWhiteSpace(Cale),
        TipRandConditie.Verificare => !string.IsNullOrWhiteSpace(Functie),
        _ => !string.IsNullOrWhiteSpace(Text)
    };

    /// <summary>
    /// Expresia echivalenta randului.
    /// </summary>
    public Expresie CatreExpresie()
    {
        if (Tip == TipRandConditie.Verificare)
        {
            var apel = new ExpresieApel(
                Functie.Trim(),
                Argumente.Select(ExpresieRegula.CitesteValoarea).ToList(),
                false,
                "");
            return Negat ? new ExpresieNu(apel) : apel;
        }
        if (Tip == TipRandConditie.Expresie)
            return ExpresieRegula.CitesteConditia(Text) ?? new ExpresieLiteral(true, "");

        var camp = new ExpresieCamp(Cale.Trim());
        // An empty value becomes the empty string literal, not null, so "EgalCu" with no value
        // compares the field against "".
        var valoare = string.IsNullOrWhiteSpace(Valoare)
            ? (Expresie)new ExpresieLiteral("", "")
            : ExpresieRegula.CitesteValoarea(Valoare);
        return Operator switch
        {
            OperatorCamp.EsteGol => new ExpresieComparatie(camp, "===", new ExpresieLiteral("", "")),
            OperatorCamp.EsteCompletat => new ExpresieComparatie(camp, "<>", new ExpresieLiteral("", "")),
            OperatorCamp.EsteDa => new ExpresieComparatie(camp, "===", new ExpresieLiteral(true, "")),
            OperatorCamp.EsteNu => new ExpresieComparatie(camp, "===", new ExpresieLiteral(false, "")),
            OperatorCamp.EgalCu => new ExpresieComparatie(camp, "===", valoare),
            OperatorCamp.DiferitDe => new ExpresieComparatie(camp, "<>", valoare),
            OperatorCamp.MaiMareDecat => new ExpresieComparatie(camp, ">", valoare),
            OperatorCamp.MaiMicDecat => new ExpresieComparatie(camp, "<", valoare),
            OperatorCamp.CelPutin => new ExpresieComparatie(camp, ">=", valoare),
            _ => new ExpresieComparatie(camp, "<=", valoare)
        };
    }

    /// <summary>
    /// Unde se poate, traduce expresia intr-un rand cu camp, operator si
    /// valoare sau cu o verificare; altfel, randul ramane text liber.
    /// </summary>
    public static RandConditie Din(Expresie e,
        Func<string, Type?>? tipCamp = null)
    {
        switch (e)
        {
            case ExpresieApel v when !v.Dyn:
                return DinApel(v, false);
            // Negation is recognised directly on the call or around ExpresieAdevarat, because
            // conditieDin wraps a lone call read after '!' in ExpresieAdevarat.
            case ExpresieNu { Operand: ExpresieApel v } when !v.Dyn:
                return DinApel(v, true);
            case ExpresieNu { Operand: ExpresieAdevarat { Valoare: ExpresieApel v } } when !v.Dyn:
                return DinApel(v, true);
            case ExpresieNu { Operand: ExpresieAdevarat { Valoare: ExpresieCamp cam } }
                when DinCamp(cam.Cale, true, tipCamp) is { } rand:
                return rand;
            // Calls with Dyn set (calc) are never turned into a check row; they fall through to
            // free text so that their source text is preserved.
            case ExpresieAdevarat { Valoare: ExpresieApel v } when !v.Dyn:
                return DinApel(v, false);
            case ExpresieAdevarat { Valoare: ExpresieCamp cam }
                when DinCamp(cam.Cale, false, tipCamp) is { } rand:
                return rand;
            // The row form is used only when the right side is a literal or a field, and not a
            // literal written with a NUL prefix, since a row could not write that prefix back.
            case ExpresieComparatie { Stanga: ExpresieCamp cam,
                                      Dreapta: ExpresieLiteral or ExpresieCamp } comp
                when comp.Dreapta is not ExpresieLiteral { Sursa: string sursa }
                  || !sursa.StartsWith("NUL", StringComparison.OrdinalIgnoreCase):
                return DinComparatie(cam.Cale, comp.Operator, comp.Dreapta);
        }
        return new RandConditie { Tip = TipRandConditie.Expresie, Text = ExpresieRegula.Scrie(e) };
    }

    private static RandConditie DinApel(ExpresieApel apel, bool negat) => new()
    {
        Tip = TipRandConditie.Verificare,
        Functie = apel.Functie,
        Argumente = apel.Argumente.Select(ExpresieRegula.Scrie).ToList(),
        Negat = negat
    };

    /// <summary>
    /// Campul si operatorul pentru un camp folosit singur ca conditie,
    /// cand tipul campului e cunoscut (bool sau text).
    /// </summary>
    private static RandConditie? DinCamp(string cale, bool negat, Func<string, Type?>? tipCamp)
    {
        Type? t = tipCamp?.Invoke(cale);
        // Without a known type (tipCamp missing or returning null), a lone field cannot become a
        // row and stays free text.
        if (t == typeof(bool))
            return new RandConditie { Cale = cale, Operator = negat ? OperatorCamp.EsteNu : OperatorCamp.EsteDa };
        if (t == typeof(string))
            return new RandConditie { Cale = cale, Operator = negat ? OperatorCamp.EsteGol : OperatorCamp.EsteCompletat };
        return null;
    }

    /// <summary>
    /// Campul, operatorul si valoarea unei comparatii; valorile goale si
    /// cele da/nu devin operatorii fara valoare.
    /// </summary>
    private static RandConditie DinComparatie(string cale, string operatorText, Expresie valoare)
    {
        if (valoare is ExpresieLiteral lit)
        {
            // Null or blank compared with === or <> becomes EsteGol or EsteCompletat; "x <> ''"
            // therefore shows as EsteCompletat.
            if ((lit.Valoare is null || lit.Valoare is string s && string.IsNullOrWhiteSpace(s)) && (operatorText == "===" || operatorText == "<>"))
                return new RandConditie { Cale = cale, Operator = operatorText == "===" ? OperatorCamp.EsteGol : OperatorCamp.EsteCompletat };
            if (lit.Valoare is bool vb && (operatorText == "===" || operatorText == "<>"))
                return new RandConditie { Cale = cale, Operator = (vb) == (operatorText == "===") ? OperatorCamp.EsteDa : OperatorCamp.EsteNu };
        }
        OperatorCamp op = operatorText switch
        {
            "===" => OperatorCamp.EgalCu,
            "<>" => OperatorCamp.DiferitDe,
            ">" => OperatorCamp.MaiMareDecat,
            "<" => OperatorCamp.MaiMicDecat,
            ">=" => OperatorCamp.CelPutin,
            _ => OperatorCamp.CelMult
        };
        return new RandConditie { Cale = cale, Operator = op, Valoare = ExpresieRegula.Scrie(valoare) };
    }
}
