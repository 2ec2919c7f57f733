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

/// <summary>Estimare robustă a transformării din perechi (pixel, mm): similitudine
/// 4-DOF pe perechi candidate, apoi afină dacă există ≥5 perechi bune bine răspândite.</summary>
public static class EstimareTransformare
{
	/// <summary>Similitudine (rotație+scară uniformă+translație) cu perechi (pixel, mm).</summary>
	public static TransformareAfina Similitudine(IReadOnlyList<(Punct Px, Punct Mm)> perechi)
	{
		// Two pairs are the minimum needed to fix the 4 degrees of freedom.
		if ( perechi.Count < 2 )
			return null;
		var cpx = perechi.Average(p => p.Px.X);
		var cpy = perechi.Average(p => p.Px.Y);
		var cmx = perechi.Average(p => p.Mm.X);
		var cmy = perechi.Average(p => p.Mm.Y);
		double num = 0, den = 0, st = 0;
		foreach ( var (pp, mm) in perechi )
		{
			var ux = pp.X - cpx;
			var uy = pp.Y - cpy;
			var vx = mm.X - cmx;
			var vy = mm.Y - cmy;
			num += ux * vx + uy * vy;
			den += ux * vy - uy * vx;
			st += ux * ux + uy * uy;
		}
		// All pixel points coincide, so the scale and rotation are undefined.
		if ( st < 1e-9 )
			return null;
		// This is the closed-form least squares, with a = s·cosθ and b = s·sinθ. Example: px
		// (0,0),(1,0) mapped to mm (0,0),(0,2) gives num=0, den=1, st=0.5, so a=0 and b=2, meaning
		// scale 2 and rotation 90°.
		var a = num / st;
		var b = den / st;
		// The translation sends the pixel centroid onto the mm centroid.
		return new(a, -b, b, a, cmx - (a * cpx - b * cpy), cmy - (b * cpx + a * cpy));
	}

	/// <summary>Afină (6 parametri, minime pătrate) pe cel puțin 3 perechi:
	/// X' = A·x+B·y+Tx, Y' = C·x+D·y+Ty. Null dacă sistemul e singular.</summary>
	public static TransformareAfina Afina(IReadOnlyList<(Punct Px, Punct Mm)> perechi)
	{
		if ( perechi.Count < 3 )
			return null;
		double sxx = 0, sxy = 0, syy = 0, sx = 0, sy = 0;
		double sXx = 0, sXy = 0, sXn = 0;
		double sYx = 0, sYy = 0, sYn = 0;
		var n = perechi.Count;
		foreach ( var (pp, mm) in perechi )
		{
			sxx += pp.X * pp.X;
			sxy += pp.X * pp.Y;
			syy += pp.Y * pp.Y;
			sx += pp.X;
			sy += pp.Y;
			sXx += pp.X * mm.X;
			sXy += pp.Y * mm.X;
			sXn += mm.X;
			sYx += pp.X * mm.Y;
			sYy += pp.Y * mm.Y;
			sYn += mm.Y;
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
		IReadOnlyList<(Punct Px, Punct Mm)> perechi,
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
				if ( Distanta(perechi[i].Px, perechi[j].Px) < 3 )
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
		var perecabine = bune.Select(k => perechi[k]).ToList();
		var final = Similitudine(perecabine);
		// 2B. afină dacă perechile bune sunt ≥5 și acoperă cel puțin 25%
		//   din lățimea și înălțimea planșei.
		double dispX = perecabine.Max(p => p.Px.X) - perecabine.Min(p => p.Px.X);
		double dispY = perecabine.Max(p => p.Px.Y) - perecabine.Min(p => p.Px.Y);
		if ( perecabine.Count >= 5 && dispX >= 0.25 * latimeMm && dispY >= 0.25 * inaltimeMm )
		{
			var af = Afina(perecabine);
			if ( af is not null )
				final = af;
		}
		// Acceptance is recomputed over all pairs with the final transform, so this set can differ
		// from bune.
		var acceptate = Acceptate(final, perechi, pragMm).Idx;
		if ( acceptate.Length < 2 )
			return null;
		// 3. reziduu median pe perechile acceptate de transformarea finală.
		var residuri = acceptate.Select(k => Distanta(final.Inversa(perechi[k].Mm), perechi[k].Px)).Order().ToList();
		// For an even count this takes the upper of the two middle values.
		return (final, acceptate, residuri[residuri.Count / 2]);
	}

	/// <summary>Perechile acceptate + eroarea totală (sub prag).</summary>
	private static (int[] Idx, double Err) Acceptate(TransformareAfina t, IReadOnlyList<(Punct Px, Punct Mm)> perechi, double pragMm)
	{
		var idx = new List<int>();
		double err = 0;
		for ( var i = 0; i < perechi.Count; i++ )
		{
			var d = Distanta(t.Inversa(perechi[i].Mm), perechi[i].Px);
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
