using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>Transformare afină 2D: X'=A·x+B·y+Tx, Y'=C·x+D·y+Ty.</summary>
public sealed record TransformareAfina(double A, double B, double C, double D, double Tx, double Ty)
{
	public Punct Aplica(Punct mm) => new(A * mm.X + B * mm.Y + Tx, C * mm.X + D * mm.Y + Ty);

	public Punct Inversa(Punct px)
	{
		var det = A * D - B * C;
		var dx = px.X - Tx;
		var dy = px.Y - Ty;
		return new((D * dx - B * dy) / det, (-C * dx + A * dy) / det);
	}

	/// <summary>sqrt(|det|) — scara liniară.</summary>
	public double Scara => Math.Sqrt(Math.Abs(A * D - B * C));

	/// <summary>
	/// For a similarity, A=D=a and C=-B=b, so this reduces to atan2(b,a).
	/// </summary>
	public double RotatieGrade => Math.Atan2(C - B, A + D) * 180.0 / Math.PI;

	public static TransformareAfina Scalare(double sx, double sy) => new(sx, 0, 0, sy, 0, 0);
}

/// <summary>Estimare robustă a transformării din perechi (mm, pixel): similitudine
/// 4-DOF pe perechi candidate, apoi afină dacă există ≥5 perechi bune bine răspândite.</summary>
public static class EstimareTransformare
{
	/// <summary>Similitudine (rotație+scară uniformă+translație) cu perechi (mm, pixel).</summary>
	public static TransformareAfina Similitudine(IReadOnlyList<(Punct Mm, Punct Px)> perechi)
	{
		// Two pairs are the minimum needed to fix the 4 degrees of freedom.
		if ( perechi.Count < 2 )
			return null;
		var cmx = perechi.Average(p => p.Mm.X);
		var cmy = perechi.Average(p => p.Mm.Y);
		var cpx = perechi.Average(p => p.Px.X);
		var cpy = perechi.Average(p => p.Px.Y);
		double num = 0, den = 0, st = 0;
		foreach ( var (mm, pp) in perechi )
		{
			var ux = mm.X - cmx;
			var uy = mm.Y - cmy;
			var vx = pp.X - cpx;
			var vy = pp.Y - cpy;
			num += ux * vx + uy * vy;
			den += ux * vy - uy * vx;
			st += ux * ux + uy * uy;
		}
		// All mm points coincide, so the scale and rotation are undefined.
		if ( st < 1e-9 )
			return null;
		// This is the closed-form least squares, with a = s·cosθ and b = s·sinθ. Example: mm
		// (0,0),(1,0) mapped to px (0,0),(0,2) gives num=0, den=1, st=0.5, so a=0 and b=2, meaning
		// scale 2 and rotation 90°.
		var a = num / st;
		var b = den / st;
		// The translation sends the mm centroid onto the pixel centroid.
		return new(a, -b, b, a, cpx - (a * cmx - b * cmy), cpy - (b * cmx + a * cmy));
	}

	/// <summary>Afină (6 parametri, minime pătrate) pe cel puțin 3 perechi:
	/// X' = A·x+B·y+Tx, Y' = C·x+D·y+Ty. Null dacă sistemul e singular.</summary>
	public static TransformareAfina Afina(IReadOnlyList<(Punct Mm, Punct Px)> perechi)
	{
		if ( perechi.Count < 3 )
			return null;
		double sxx = 0, sxy = 0, syy = 0, sx = 0, sy = 0;
		double sXx = 0, sXy = 0, sXn = 0;
		double sYx = 0, sYy = 0, sYn = 0;
		var n = perechi.Count;
		foreach ( var (mm, pp) in perechi )
		{
			sxx += mm.X * mm.X;
			sxy += mm.X * mm.Y;
			syy += mm.Y * mm.Y;
			sx += mm.X;
			sy += mm.Y;
			sXx += mm.X * pp.X;
			sXy += mm.Y * pp.X;
			sXn += pp.X;
			sYx += mm.X * pp.Y;
			sYy += mm.Y * pp.Y;
			sYn += pp.Y;
		}
		// ecuațiile normale 3x3 [sxx sxy sx; sxy syy sy; sx sy n]
		double[,] m =
		{
			{ sxx, sxy, sx },
			{ sxy, syy, sy },
			{ sx, sy, n },
		};
		// X' and Y' share the same regressors (x, y, 1), so one normal matrix serves both solves.
		var solX = Rezolva(m, new[] { sXx, sXy, sXn });
		if ( solX is null )
			return null;
		var solY = Rezolva(m, new[] { sYx, sYy, sYn });
		if ( solY is null )
			return null;
		return new(solX[0], solX[1], solY[0], solY[1], solX[2], solY[2]);
	}

	/// <summary>Transformare robustă: similitudinea din perechea candidată care acceptă
	/// cele mai multe perechi sub prag, re-estimată pe perechile acceptate.</summary>
	/// <param name="latimeMm">Lățimea planșei, pentru verificarea răspândirii perechilor.</param>
	public static (TransformareAfina Transformata, int[] Acceptate, double EroareMedMm)? Robusta(
		IReadOnlyList<(Punct Mm, Punct Px)> perechi,
		double pragMm, double latimeMm, double inaltimeMm)
	{
		var n = perechi.Count;
		if ( n < 2 )
			return null;
		// 1. similitudine din fiecare pereche de perechi; se păstrează cea cu
		//    cele mai multe perechi acceptate (la egalitate, eroarea minimă).
		int[] bune = null;
		var eroareBuna = double.MaxValue;
		for ( var i = 0; i < n; i++ )
			for ( var j = i + 1; j < n; j++ )
				if ( Distanta(perechi[i].Mm, perechi[j].Mm) < 3 )
					continue; // geometric instabilă
				else
				{
					var s = Similitudine(new[] { perechi[i], perechi[j] });
					if ( s is null )
						continue;
					var (acc, err) = Acceptate(s, perechi, pragMm);
					// More accepted pairs wins. On a tie, the lower summed error wins.
					if ( bune is null || acc.Length > bune.Length || (acc.Length == bune.Length && err < eroareBuna) )
					{
						bune = acc;
						eroareBuna = err;
					}
				}
		if ( bune is null || bune.Length < 2 )
			return null;
		// 2. re-estimare pe ansamblul bun.
		var perechiBune = bune.Select(k => perechi[k]).ToList();
		var final = Similitudine(perechiBune);
		// 2B. afină dacă perechile bune sunt ≥5 și acoperă cel puțin 25%
		//   din lățimea și înălțimea planșei.
		double dispX = perechiBune.Max(p => p.Mm.X) - perechiBune.Min(p => p.Mm.X);
		double dispY = perechiBune.Max(p => p.Mm.Y) - perechiBune.Min(p => p.Mm.Y);
		if ( perechiBune.Count >= 5 && dispX >= 0.25 * latimeMm && dispY >= 0.25 * inaltimeMm )
		{
			var af = Afina(perechiBune);
			if ( af is not null )
				final = af;
		}
		// Acceptance is recomputed over all pairs with the final transform, so this set can differ
		// from bune.
		var acceptate = Acceptate(final, perechi, pragMm).Idx;
		if ( acceptate.Length < 2 )
			return null;
		// 3. reziduu median pe perechile acceptate de transformarea finală.
		var residuri = acceptate.Select(k => Distanta(final.Inversa(perechi[k].Px), perechi[k].Mm)).Order().ToList();
		// For an even count this takes the upper of the two middle values.
		return (final, acceptate, residuri[residuri.Count / 2]);
	}

	/// <summary>Perechile acceptate + eroarea totală (sub prag).</summary>
	private static (int[] Idx, double Err) Acceptate(TransformareAfina t, IReadOnlyList<(Punct Mm, Punct Px)> perechi, double pragMm)
	{
		var idx = new List<int>();
		double err = 0;
		for ( var i = 0; i < perechi.Count; i++ )
		{
			var d = Distanta(t.Inversa(perechi[i].Px), perechi[i].Mm);
			if ( d <= pragMm )
			{
				idx.Add(i);
				err += d;
			}
		}
		return (idx.ToArray(), err);
	}

	private static double Distanta(Punct a, Punct b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

	/// <summary>Rezolvă un sistem 3x3 prin eliminare Gauss-Jordan cu pivotare parțială; null dacă e singular.</summary>
	private static double[] Rezolva(double[,] m, double[] b)
	{
		// Working on copies leaves m unchanged, so Afina can reuse it for the Y solve.
		var a = (double[,])m.Clone();
		var c = (double[])b.Clone();
		for ( var k = 0; k < 3; k++ )
		{
			// pivot partial
			var p = k;
			for ( var i = k + 1; i < 3; i++ )
				if ( Math.Abs(a[i, k]) > Math.Abs(a[p, k]) )
					p = i;
			// A pivot below 1e-9, even after row exchange, is treated as a singular system.
			if ( Math.Abs(a[p, k]) < 1e-9 )
				return null;
			if ( p != k )
			{
				for ( var j = 0; j < 3; j++ )
				{
					var t = a[k, j];
					a[k, j] = a[p, j];
					a[p, j] = t;
				}
				(c[k], c[p]) = (c[p], c[k]);
			}
			for ( var i = 0; i < 3; i++ )
				if ( i != k )
				{
					// Gauss-Jordan clears column k in every other row, leaving a diagonal matrix
					// that is read off at the end.
					var f = a[i, k] / a[k, k];
					for ( var j = k; j < 3; j++ )
						a[i, j] -= f * a[k, j];
					c[i] -= f * c[k];
				}
		}
		return new[] { c[0] / a[0, 0], c[1] / a[1, 1], c[2] / a[2, 2] };
	}
}
