using System.Globalization;
using System.Text.RegularExpressions;

namespace RuleEngine;

/// <summary>
/// Expresia regulii se citeste si se scrie ca text.
/// </summary>
public static class ExpresieRegula
{
    /// <summary>
    /// Operatorii, in ordinea in care se cauta: cei mai lungi inaintea
    /// celor scurti, ca `<=` sa nu fie citit ca `<`.
    /// </summary>
    public static readonly IReadOnlyList<string> Operatori = [ "===", "<>", ">=", "<=", ">", "<" ];

    /// <summary>
    /// Textul unei conditii: si, sau, negatie, paranteze si operatorii de
    /// comparare intre valori; fiecare capat e un camp sau o valoare.
    /// Un text gol nu da nicio conditie.
    /// </summary>
    public static Expresie? CitesteConditia(string? text)
    {
        string curat = (text ?? "").Trim();
        // Whitespace-only or null text yields no condition at all, not a literal true; callers
        // must handle null.
        return curat.Length > 0 ? conditieDin(curat) : null;
    }

    /// <summary>
    /// Textul unei valori: un camp, o constanta sau un apel de functie.
    /// </summary>
    public static Expresie CitesteValoarea(string? text) => valoareDin(text ?? "");

    /// <summary>
    /// Argumentele unui apel, in ordine: in textul `f(1; 's'; pi)`,
    /// argumentele sunt `1`, `'s'` si `pi`.
    /// </summary>
    public static List<Expresie> CitesteArgumentele(string? text) =>
        RuleEngineCompiled.CitesteArgumentelePeByte(text ?? "").Select(argument => ExpresieRegula.valoareDin(argument.Trim())).ToList();

    /// <summary>
    /// Conditia din text: si, sau, paranteze, negatie, comparatie;
    /// altfel valoarea insasi, luata drept conditie.
    /// </summary>
    private static Expresie conditieDin(string text)
    {
        text = text.Trim();
        if (text.Length == 0) return new ExpresieLiteral(true, "");
        // Split on "&&" is tried before "||", so the first match becomes the root of the tree;
        // which occurrence is found, and which ones inside quotes or brackets are skipped, depends
        // on CatLaCandVine.
        int pozitie = RuleEngineCompiled.CatLaCandVine(text, "&&");
        if (pozitie >= 0) return new ExpresieSi(conditieDin(text[..pozitie]), conditieDin(text[(pozitie + 2)..]));
        pozitie = RuleEngineCompiled.CatLaCandVine(text, "||");
        if (pozitie >= 0) return new ExpresieSau(conditieDin(text[..pozitie]), conditieDin(text[(pozitie + 2)..]));
        // Outer brackets are removed only when the bracket at position 0 closes at the very last
        // character; "(a) && (b)" has already been split above, and "(a) > b" keeps its brackets.
        if (text.StartsWith('(') && RuleEngineCompiled.CatLaParantezaInchisa(text, 0) == text.Length - 1)
            return conditieDin(text[1..^1]);
        // Negation is checked after the and/or split, so "!a && b" becomes (not a) and b rather
        // than not (a and b).
        if (text.StartsWith('!')) return new ExpresieNu(conditieDin(text[1..]));
        // The first operator from Operatori that is found wins, so the order of that list decides
        // how "a <= b" is split.
        foreach (string op in Operatori)
        {
            pozitie = RuleEngineCompiled.CatLaCandApare(text, op);
            if (pozitie >= 0)
                return new ExpresieComparatie(valoareDin(text[..pozitie]), op, valoareDin(text[(pozitie + op.Length)..]));
        }
        // Text with no operator is a value used as a condition, kept inside ExpresieAdevarat so
        // that Scrie writes it back unchanged.
        return new ExpresieAdevarat(valoareDin(text));
	}

	private static Expresie valoareDin(string text)
	{
		if (string.IsNullOrEmpty(text)) return new ExpresieLiteral(null, text ?? "");
		text = text.Trim();
		if (text.Length == 0) return new ExpresieLiteral(null, "");
		// A "NUL:" prefix counts; the value is typed from the fifth character onward while the
		// whole text is kept as its source.
		if (text.StartsWith("NUL:", StringComparison.OrdinalIgnoreCase))
			return new ExpresieLiteral(RuleEngineCompiled.Tipizeaza(text[4..]), text);
		if (text.StartsWith("CALC", StringComparison.OrdinalIgnoreCase))
		{
			Match potrivireCalc = Regex.Match(text[4..].Trim(), @"^ *\((?<a>.*)\) *$", RegexOptions.Singleline);
			if (!potrivireCalc.Success) return new ExpresieInvalida(text, "calc() asteapta o expresie.");
			string expr = potrivireCalc.Groups["a"].Success ? potrivireCalc.Groups["a"].Value : "";
			// The calc pattern defines no group F, so the function name read here comes out empty;
			// the call is marked with the flag set to true and keeps its source text.
			return new ExpresieApel(potrivireCalc.Groups["F"].Value, ExpresieRegula.CitesteArgumentele(expr), true, text);
		}
		if (string.Equals(text, "null", StringComparison.OrdinalIgnoreCase)) return new ExpresieLiteral(null, text);
		if (string.Equals(text, "da", StringComparison.OrdinalIgnoreCase)) return new ExpresieLiteral(true, text);
		if (string.Equals(text, "nu", StringComparison.OrdinalIgnoreCase)) return new ExpresieLiteral(false, text);
		// The length test is needed because a single quote character both starts and ends with a
		// quote; "'" then gives the unterminated-sequence error and not an empty string.
		if (text.StartsWith('\'') && text.EndsWith('\'') || text.StartsWith('"') && text.EndsWith('"'))
		{
			if (text.Length < 2) return new ExpresieInvalida(text, "secventa neterminata");
			return new ExpresieLiteral(text[1..^1], text);
		}
		// A type prefix such as "integer:" is accepted, but only F and a are read. The argument
		// text may not contain brackets, so nested calls fall through to the number checks and end
		// up as a field.
		Match potrivire = Regex.Match(text, @"^(?:(?<A>integer|float|date|numeric|string|boolean|null)\:)?(?<F>[A-Za-z_]\w*)\s*\((?<a>[^()]*)\)$", RegexOptions.Singleline);
		if (potrivire.Success) return new ExpresieApel(potrivire.Groups["F"].Value, ExpresieRegula.CitesteArgumentele(potrivire.Groups["a"].Value), false, text);
		// Integer parsing comes before double parsing, so "3" stays an int and "3.5" becomes a
		// double; both use invariant culture, so the decimal separator is always '.'.
		if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out int intreg)) return new ExpresieLiteral(intreg, text);
		if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double real)) return new ExpresieLiteral(real, text);
		return new ExpresieCamp(text);
	}

	/// <summary>
	/// Textul unei expresii — forma in care se salveaza si se afiseaza
	/// regula. Literalii si apelurile calc pastreaza textul din care au
	/// fost citite.
	/// </summary>
	public static string Scrie(Expresie expresie) => expresie switch
	{
		ExpresieSi si => Operand(si.Stanga, false) + " && " + Operand(si.Dreapta, false),
		ExpresieSau sau => Operand(sau.Stanga, true) + " || " + Operand(sau.Dreapta, true),
		ExpresieNu nu => (nu.Operand is ExpresieApel or ExpresieCamp or ExpresieAdevarat { Valoare: ExpresieApel or ExpresieCamp })
			? "!" + Scrie(nu.Operand) : "!(" + Scrie(nu.Operand) + ")",
		ExpresieComparatie comp => Scrie(comp.Stanga) + " " + comp.Operator + " " + Scrie(comp.Dreapta),
		ExpresieAdevarat adev => Scrie(adev.Valoare),
		ExpresieLiteral lit => lit.Sursa.Length > 0 ? lit.Sursa : Literal(lit.Valoare),
		ExpresieCamp cam => cam.Cale,
		ExpresieApel apel => apel.Dyn && apel.Sursa.Length > 0 ? apel.Sursa : apel.Functie + "(" + string.Join("; ", apel.Argumente.Select(Scrie)) + ")",
		ExpresieInvalida inv => inv.Sursa,
		_ => ""
	};

	/// <summary>
	/// Operandul unui si/sau: un sau in interiorul unui si, ori un si in
	/// interiorul unui sau, primeste paranteze.
	/// </summary>
	private static string Operand(Expresie operand, bool inSau)
	{
		// Only a mix of and/or gets brackets; "a && b && c" is written without them, while an or
		// inside an and is written as "(x || y)".
		if (operand is ExpresieSi && inSau || operand is ExpresieSau && !inSau)
			return "(" + Scrie(operand) + ")";
		return Scrie(operand);
	}

	/// <summary>
	/// Valoarea scrisa ca literal: null, da/nu, numere in cultura
	/// invarianta, restul ca text.
	/// </summary>
	public static string Literal(object? valoare) => valoare switch
	{
		null => "null",
		bool adevar => adevar ? "da" : "nu",
		string text => Text(text),
		IFormattable format => format.ToString(null, CultureInfo.InvariantCulture),
		_ => Text(valoare.ToString() ?? "")
	};

	/// <summary>
	/// Textul unei valori: in apostroafe; daca textul contine apostrof
	/// si nu contine ghilimele, intre ghilimele.
	/// </summary>
	public static string Text(string text) =>
		!text.Contains('\'') || text.Contains('"') ? "'" + text + "'" : "\"" + text + "\"";

	/// <summary>
	/// Eroarea de sintaxa a textului: paranteze nepereche sau text
	/// neinchis; null daca nu e niciuna.
	/// </summary>
	public static string? ProblemaSintaxa(string text)
	{
		if (string.IsNullOrEmpty(text)) return null;
		int deschise = 0; // paranteze deschise
		bool inApostrof = false, inGhilimele = false; // sir deschis cu apostrof sau ghilimele
		foreach (char c in text)
		{
			// A quote character inside the other kind of quote is ordinary text, so "it's" inside
			// double quotes does not open a string.
			if (c == '\'' && !inGhilimele) { inApostrof = !inApostrof; continue; }
			if (c == '"' && !inApostrof) { inGhilimele = !inGhilimele; continue; }
			if (inApostrof || inGhilimele) continue;
			if (c == '(') deschise++;
			else if (c == ')' && --deschise < 0)
				return "Exista o paranteza inchisa in plus.";
		}
		if (inApostrof || inGhilimele) return "Exista un text neinchis intre ghilimele.";
		return deschise > 0 ? "Exista paranteze care nu au fost inchise." : null;
	}

	/// <summary>
	/// Toate nodurile expresiei, inclusiv ea insasi.
	/// </summary>
	public static IEnumerable<Expresie> Toate(Expresie? expresie)
	{
		// Enumeration is depth-first and parent-first: a node is yielded before its children, and
		// left children before right ones.
		if (expresie == null) yield break;
		yield return expresie;
		foreach (Expresie copil in expresie switch
		{
			ExpresieSi si => [si.Stanga, si.Dreapta],
			ExpresieSau sau => [sau.Stanga, sau.Dreapta],
			ExpresieNu nu => [nu.Operand],
			ExpresieComparatie comp => [comp.Stanga, comp.Dreapta],
			ExpresieAdevarat adev => [adev.Valoare],
			ExpresieApel apel => apel.Argumente,
			_ => Array.Empty<Expresie>()
		})
			foreach (Expresie nepot in Toate(copil))
				yield return nepot;
	}
}
