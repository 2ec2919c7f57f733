using System.Globalization;
using System.Text;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>Comparare text fără diacritice și fără diferențe de majuscule.</summary>
public static class TextComparare
{
	/// <summary>Textul normalizat (litere și cifre, fără diacritice, majuscule) + pentru
	/// fiecare caracter indicele din textul ORIGINAL din care provine.</summary>
	public readonly record struct CheieText(string Text, int[] Indici);

	/// <summary>
	/// Each character is decomposed on its own, so a letter with a diacritic gives its base letter
	/// plus marks, and only the base is kept. Separators are dropped too. Example: "Ș-1" gives Text
	/// "S1" and Indici [0,2].
	/// </summary>
	public static CheieText Cheie(string text)
	{
		var sb = new StringBuilder(text.Length);
		var indici = new List<int>(text.Length);
		for ( var n = 0; n < text.Length; n++ )
		{
			// Normalizing one character at a time keeps n pointing into the original text. If a
			// character yields several kept characters, they all map to the same n.
			foreach ( var c in text[n].ToString().Normalize(NormalizationForm.FormD) )
				if ( CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && char.IsLetterOrDigit(c) )
				{
					sb.Append(char.ToUpperInvariant(c));
					indici.Add(n);
				}
		}
		return new CheieText(sb.ToString(), indici.ToArray());
	}

	/// <summary>Distanță Levenshtein (2 rânduri — texte lungi fără memorie).</summary>
	public static int Levenshtein(string a, string b)
	{
		var prec = new int[b.Length + 1];
		var cur = new int[b.Length + 1];
		for ( var j = 0; j <= b.Length; j++ )
			prec[j] = j;
		// The rows are swapped after each pass, so prec holds the last finished row. If a is
		// empty, the result is b.Length.
		for ( var i = 1; i <= a.Length; i++ )
		{
			cur[0] = i;
			for ( var j = 1; j <= b.Length; j++ )
				cur[j] = Math.Min(Math.Min(prec[j] + 1, cur[j-1] + 1), prec[j-1] + (a[i-1] == b[j-1] ? 0 : 1));
			(prec, cur) = (cur, prec);
		}
		return prec[b.Length];
	}

	/// <summary>Similaritate normalizată [0..1], independentă de diacritice/caz.</summary>
	public static double Similaritate(string a, string b)
	{
		var ka = Cheie(a).Text;
		var kb = Cheie(b).Text;
		var max = Math.Max(ka.Length, kb.Length);
		// Two empty keys count as identical. Example: "Casă" vs "casa" gives distance 0, so the
		// result is 1.
		return max == 0 ? 1 : 1.0 - (double)Levenshtein(ka, kb) / max;
	}

	/// <summary>Căutarea MODELULUI ca subșir la apropiere maximă în TEXT
	/// (Levenshtein semi-global): rândul 0 = zero cost (subșirul poate
	/// începe oriunde), rezultat = costul minim pe ultimul rând, cu
	/// începutul propagat prin matrice. Returnează (1-cost/lungime,
	/// startIndex, sfârșit exclusiv) în textul original.</summary>
	public static (double Similaritate, int Start, int Sfarsit) CautaInText(string model, string text)
	{
		var m = Cheie(model).Text;
		var t = Cheie(text);
		// A model or text with no letters or digits (for example, only punctuation) is reported as
		// not found.
		if ( m.Length == 0 || t.Text.Length == 0 )
			return (0, -1, -1);
		int nt = t.Text.Length;
		var cost = new int[m.Length + 1, nt + 1];
		var start = new int[m.Length + 1, nt + 1];
		for ( var j = 0; j <= nt; j++ )
		{
			// A zero cost on row 0 lets the match begin at any text position, and start records
			// that position.
			cost[0, j] = 0;
			start[0, j] = j;
		}
		for ( var i = 1; i <= m.Length; i++ )
		{
			cost[i, 0] = i;
			start[i, 0] = 0;
			for ( var j = 1; j <= nt; j++ )
			{
				var diag = cost[i - 1, j - 1] + (m[i - 1] == t.Text[j - 1] ? 0 : 1);
				var st = cost[i - 1, j] + 1;
				var dr = cost[i, j - 1] + 1;
				// Ties prefer the diagonal, then skipping a model character. This order decides
				// which start is reported when costs are equal.
				if ( diag <= st && diag <= dr )
				{
					cost[i, j] = diag;
					start[i, j] = start[i - 1, j - 1];
				}
				else if ( st <= dr )
				{
					cost[i, j] = st;
					start[i, j] = start[i - 1, j];
				}
				else
				{
					cost[i, j] = dr;
					start[i, j] = start[i, j - 1];
				}
			}
		}
		int best = -1;
		// The strict comparison keeps the leftmost end among equal minimum costs.
		for ( var j = 1; j <= nt; j++ )
			if ( best < 0 || cost[m.Length, j] < cost[m.Length, best] )
				best = j;
		int b = start[m.Length, best];
		// An empty matched span means the whole model was deleted, so it is reported as not found.
		if ( best <= b )
			return (0, -1, -1);
		// The cost on the last row is at most m.Length, so the similarity stays in [0..1]. The end
		// is one past the original index of the last matched character.
		return (1.0 - (double)cost[m.Length, best] / m.Length, t.Indici[b], t.Indici[best - 1] + 1);
	}
}
