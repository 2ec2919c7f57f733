using VelviLin.CitireActe.ModA.Recunoastere;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.ModA.Extragere;
/// <summary>
/// Asociază rândurile de text detectate pe imagine cu câmpurile tipărite ale unei fețe de act.
/// Transformarea dintre milimetrii modelului și pixelii imaginii se estimează din ancore:
/// etichetele tipărite regăsite în text și liniile MRZ.
/// </summary>
public sealed class AtribuitorCampuri
{
	/// <summary>Pragul de similaritate peste care o etichetă devine ancoră.</summary>
	public const double PragAncora = 0.80;
	/// <summary>Cheile mai scurte nu se caută aproximativ.</summary>
	public const int LungimeMinimaCautareAproximativa = 5;
	/// <summary>Pragul de similaritate pentru cheile scurte, după ce transformarea e cunoscută.</summary>
	public const double PragRelaxatScurte = 0.66;
	/// <summary>Toleranța în mm a estimării robuste a transformării.</summary>
	public const double PragAncoraMm = 1.2;
	/// <summary>Numărul minim de ancore pentru o așezare de încredere.</summary>
	public const int AncoreMinime = 3;
	/// <summary>Distanța minimă în mm dintre două ancore folosite singure.</summary>
	public const double DistantaMinimaDouaAncoreMm = 8.0;
	/// <summary>Scorul minim pentru o atribuire.</summary>
	public const double ScorMinim = 0.45;
	/// <summary>Diferența de scor sub care atribuirea e ambiguă.</summary>
	public const double MarjaScor = 0.20;
	/// <summary>Scorul peste care al doilea câmp candidat contează.</summary>
	public const double ScorAlDoileaSemnificativ = 0.30;
	public const double FractieDespartire = 0.20;
	/// <summary>Distanța maximă în mm de la granița cerută la tăietura dintre caractere.</summary>
	public const double DistantaMaximaTaieturaMm = 3.0;
	/// <summary>Toleranța orizontală în mm dincolo de marginea regiunii.</summary>
	public const double ToleranteOrizontalaMm = 1.5;
	/// <summary>Depășirea maximă a regiunii, în înălțimi de rând.</summary>
	public const double DepasireMaximaH = 0.30;
	public const double GolMaximH = 1.5;
	public const double SuprapunereMaximaH = 0.25;
	/// <summary>Toleranța în mm față de poziția așteptată.</summary>
	public const double ToleranteStartMm = 1.2;
	/// <summary>Fracția de text necitit peste care o zonă e semnalată.</summary>
	public const double PragTextNecitit = 0.15;
	/// <summary>Lățimea minimă, în înălțimi de fantă, a unei zone verificate pentru text necitit.</summary>
	public const double LatimeMinimaTextNecititH = 1.5;
	/// <summary>Marginea în mm în jurul zonei MRZ.</summary>
	private const double MargineMrzMm = 2.5;

	public RezultatAtribuire Atribuie(
		DefinitieTipAct tip,
		VariantaTipAct varianta,
		string numeFata,
		int latimePx,
		int inaltimePx,
		IReadOnlyList<RandDetectat> randuri,
		// Funcția care măsoară cât text necitit e într-un poligon din imagine.
		Func<IReadOnlyList<Punct>, double>? textNecitit = null)
	{
		var fata = varianta.Fete[numeFata];
		double latime = tip.DimensiuniMm[0];
		double inaltime = tip.DimensiuniMm[1];
		var elemente = fata.Elemente;

		// Liniile etichetelor tipărite, cu punctul de referință în mm după aliniere.
		var etichete = new List<(int Index, string Text, string Cheie, Punct Reper)>();
		for (var i = 0; i < elemente.Count; i++)
		{
			var e = elemente[i];
			if (e is null || e.Tip != TipElement.Text || e.Text is null || e.RotireGrade != 0)
				continue;
			var linii = e.Text.Split('\n');
			for (var l = 0; l < linii.Length; l++)
			{
				var reg = e.Regiune;
				double x = e.Aliniere switch
				{
					Aliniere.Centru => reg.X + (reg.Latime / 2),
					Aliniere.Dreapta => reg.X + reg.Latime,
					_ => reg.X,
				};
				// The reference point is the middle of line l out of n. For a 6 mm region with 2
				// lines, the offsets are 1.5 mm and 4.5 mm.
				etichete.Add((i, linii[l], TextComparare.Cheie(linii[l]).Text, new Punct(x, reg.Y + (reg.Inaltime * (l + 0.5) / linii.Length))));
			}
		}
		// Doar etichetele unice pe față pot fi ancore.
		var aparitii = etichete.GroupBy(l => l.Cheie).ToDictionary(g => g.Key, g => g.Count());
		var ancore = new List<Ancora>();
		foreach (var (i, text, cheie, reper) in etichete)
		{
			// Keys shorter than two characters and labels repeated on the face are skipped.
			if (cheie.Length < 2 || aparitii[cheie] > 1)
				continue;
			for (var k = 0; k < randuri.Count; k++)
			{
				var (scor, start, sfarsit) = CautaEticheta(text, cheie, randuri[k].Text, relaxat: true);
				if (scor <= 0)
					continue;
				var pozitie = PunctImagine(randuri[k], start, sfarsit, elemente[i].Aliniere);
				if (pozitie is not Punct p)
					continue;
				ancore.Add(new Ancora(i, text, k, start, sfarsit, reper, p, scor, false, false));
			}
		}

		// A doua serie de ancore: liniile MRZ, recunoscute după alfabet și lungime.
		var mrz = varianta.Mrz;
		if (mrz is not null && mrz.Fata == numeFata)
		{
			var formatMrz = mrz.Format switch
			{
				FormatZonaMrz.Td1 => (randuri: 3, lungime: 30),
				FormatZonaMrz.Td2 => (randuri: 2, lungime: 36),
				_ => (randuri: 2, lungime: 44),
			};
			var (numarRanduri, lungimeRand) = formatMrz;
			// Rows within ±2 characters of the format length qualify. The anchors are used only if
			// exactly as many rows are found as the format has.
			var rIdx = Enumerable.Range(0, randuri.Count).Where(r => ArataCaMrz(randuri[r].Text) && Math.Abs(randuri[r].Text.Replace(" ", "").Length - lungimeRand) <= 2)
				.OrderBy(r => randuri[r].Poligon.Average(q => q.Y)).ToList();
			if (rIdx.Count == numarRanduri)
			{
				for (var s = 0; s < numarRanduri; s++)
				{
					var rand = randuri[rIdx[s]];
					// Leading spaces are skipped so the anchor is the first real MRZ character.
					var primul = rand.Text.TakeWhile(char.IsWhiteSpace).Count();
					if (PunctImagine(rand, primul, rand.Text.TrimEnd().Length, Aliniere.Stanga) is Punct p)
						ancore.Add(new Ancora(-1 - s, $"MRZ {s + 1}", rIdx[s], primul, primul,
							new Punct(mrz.Regiune.X, mrz.Regiune.Y + (mrz.Regiune.Inaltime * (s + 0.5) / numarRanduri)), p, 1.0, false, true));
				}
			}
		}

		// Fără ancore, transformarea rămâne scalarea decupajului la dimensiunile actului.
		var prior = TransformareAfina.Scalare(latimePx / latime, inaltimePx / inaltime);
		TransformareAfina t = prior;
		double rezidu = 0;
		var dinDecupaj = true;

		var ancoreDedupl = ancore
			.Where(a => a.Sigura || TextComparare.Cheie(a.Text).Text.Length >= LungimeMinimaCautareAproximativa && a.Similaritate >= PragAncora)
			.GroupBy(a => (a.IndexElement, a.Text))
			.Where(g => g.Count(x => x.Similaritate >= g.Max(y => y.Similaritate) - 0.05) == 1)
			.Select(g => g.MaxBy(x => x.Similaritate)!).ToList();
		var candidate = new List<Ancora>();
		// A robust fit needs at least AncoreMinime inliers; only when that fails is an exact
		// similarity from two long, distant anchors tried.
		var asezare = Aseaza(ancoreDedupl, prior, latime, inaltime) ?? AseazaDinDoua(ancoreDedupl, prior, latime, inaltime);
		if (asezare is { } prima)
		{
			// Cu prima transformare se alege, pentru fiecare etichetă, apariția cea mai apropiată de poziția așteptată.
			foreach (var grup in ancore.GroupBy(a => (a.IndexElement, a.Text)))
			{
				var scurta = TextComparare.Cheie(grup.Key.Text).Text.Length < LungimeMinimaCautareAproximativa;
				// Short keys accept the relaxed threshold here, because the expected position from
				// the first fit now guards against false matches.
				var aleasa = grup.Where(a => a.Similaritate >= (scurta ? PragRelaxatScurte : PragAncora))
					.Select(a => (a, reziduu: Distanta(prima.T.Inversa(a.Px), a.Mm))).Where(x => x.reziduu <= ToleranteStartMm)
					.OrderBy(x => x.reziduu).ThenByDescending(x => x.a.Similaritate).Select(x => x.a).FirstOrDefault();
				if (aleasa is not null)
					candidate.Add(aleasa);
			}
			candidate = FaraSuprapuneri(candidate);
			asezare = Aseaza(candidate, prior, latime, inaltime);
			// If the refined set no longer gives a plausible fit, both the anchor list and the
			// transform revert together, because the Incluse indices must refer to positions in
			// the same list the fit was computed from.
			if (asezare is null)
			{
				candidate = ancoreDedupl;
				asezare = prima;
			}
			t = asezare.Value.T; rezidu = asezare.Value.Rez;
			dinDecupaj = false;
			var acceptate = asezare.Value.Incluse.ToHashSet();
			// Incluse holds positions in candidate, so candidate must not be reordered or filtered
			// between the fit and this step.
			candidate = [.. candidate.Select((x, k) => x with { Acceptata = acceptate.Contains(k) })];
		}
		else
		{
			// Se reîncearcă doar cu ancorele unice; cheile scurte trebuie să se potrivească exact.
			candidate = FaraSuprapuneri([.. ancore.Where(a => a.Similaritate >= (TextComparare.Cheie(a.Text).Text.Length < LungimeMinimaCautareAproximativa ? 1.0 : PragAncora))
				.GroupBy(a => (a.IndexElement, a.Text)).Where(g => g.Count() == 1).Select(g => g.Single())]);
			asezare = Aseaza(candidate, prior, latime, inaltime);
			if (asezare is { } asezareNoua)
			{
				(t, _, rezidu) = asezareNoua;
				dinDecupaj = false;
				var acceptate = asezareNoua.Incluse.ToHashSet();
				candidate = [.. candidate.Select((x, k) => x with { Acceptata = acceptate.Contains(k) })];
			}
		}

		// Rândurile se taie în bucăți, fără textul ancorelor acceptate.
		var bucati = new List<Bucata>();
		for (var r = 0; r < randuri.Count; r++)
		{
			var ancoreRand = candidate.Where(a => a.Acceptata && a.Rand == r).OrderBy(a => a.Start).ToList();
			// Fără poziții de caractere rândul nu poate fi tăiat: rămâne întreg doar dacă ancorele nu îl acoperă aproape tot.
			if (ancoreRand.Count > 0 && randuri[r].PozitiiCaractere is null)
			{
				// A row without character positions cannot be cut around an anchor. If the
				// accepted anchors cover at least 90% of its trimmed text, the whole row is
				// treated as label text and dropped.
				if (ancoreRand.Sum(a => a.Sfarsit - a.Start) < 0.9 * randuri[r].Text.Trim().Length)
					bucati.Add(Intreg(r, randuri[r]));
			}
			else
			{
				var start = 0;
				foreach (var a in ancoreRand)
				{
					AdaugaSegment(bucati, r, randuri[r], start, a.Start);
					start = a.Sfarsit;
				}
				AdaugaSegment(bucati, r, randuri[r], start, randuri[r].Text.Length);
			}
		}

		// Bucățile din zona MRZ se adună pe linii și se scot din atribuire.
		var mrzRec = new List<RandDetectat>();
		var zona = varianta.Mrz;
		if (zona is not null && zona.Fata == numeFata)
		{
			var reg = zona.Regiune;
			var maxRanduri = zona.Format == FormatZonaMrz.Td1 ? 3 : 2;
			var bucatiMrz = bucati.Select(b => (Bucata: b, Poz: t.Inversa(new Punct(b.Poligon.Average(q => q.X), b.Poligon.Average(q => q.Y)))))
				.Where(x => ArataCaMrz(x.Bucata.Text) || SeamanaCuMrz(x.Bucata.Text) && x.Poz.X >= reg.X - MargineMrzMm && x.Poz.X <= reg.X + reg.Latime + MargineMrzMm
					&& x.Poz.Y >= reg.Y - MargineMrzMm && x.Poz.Y <= reg.Y + reg.Inaltime + MargineMrzMm)
				.OrderBy(x => x.Poz.Y).ToList();
			var grupuri = new List<List<(Bucata Bucata, Punct Poz)>>();
			foreach (var element in bucatiMrz)
			{
				// Pieces join the previous group when their centre is within half a line pitch of
				// its mean. For example, a 10 mm TD1 zone with 3 lines gives 10 / 3 / 2 ≈ 1.67 mm.
				if (grupuri.Count > 0 && Math.Abs(element.Poz.Y - grupuri[^1].Average(y => y.Poz.Y)) < (reg.Inaltime / maxRanduri / 2.0))
					grupuri[^1].Add(element);
				else
					grupuri.Add([element]);
			}
			foreach (var grup in grupuri)
			{
				var bucatile = grup.OrderBy(x => x.Poz.X).Select(x => x.Bucata).ToList();
				DecodorRand? decodor = null;
				if (bucatile.All(b => randuri[b.Rand].Decodor is not null))
				{
					var primulDecodor = randuri[bucatile[0].Rand].Decodor!;
					// The decoder slices are joined in left-to-right order, so the merged decoder
					// follows the concatenated text.
					decodor = DecodorRand.Din(DecodorRand.Uneste(bucatile.Select(b => randuri[b.Rand].Decodor!.Felie(b.Start, b.Sfarsit)).ToList(), primulDecodor.Blank), primulDecodor.Alfabet, primulDecodor.Blank);
				}
				var puncte = bucatile.SelectMany(b => b.Poligon).ToList();
				IReadOnlyList<Punct> poligon;
				if (bucatile.Count != 1)
				{
					IReadOnlyList<Punct> dreptunghi =
					[
						new(puncte.Min(q => q.X), puncte.Min(q => q.Y)),
						new(puncte.Max(q => q.X), puncte.Min(q => q.Y)),
						new(puncte.Max(q => q.X), puncte.Max(q => q.Y)),
						new(puncte.Min(q => q.X), puncte.Max(q => q.Y)),
					];
					poligon = dreptunghi;
				}
				else
					poligon = bucatile[0].Poligon;
				mrzRec.Add(new RandDetectat(poligon,
					string.Concat(bucatile.Select(b => b.Text.Replace(" ", ""))),
					bucatile.Min(b => b.Incredere), null, null, decodor));
				// MRZ pieces are removed before field assignment so they are never scored against
				// value fields.
				foreach (var b in bucatile)
					bucati.Remove(b);
			}
		}

		var indici = Enumerable.Range(0, elemente.Count).Where(i => elemente[i] is { } e && e.Tip == TipElement.Valoare && e.RotireGrade == 0).ToList();
		var motive = indici.ToDictionary(i => i, _ => new List<string>());
		var loc = indici.ToDictionary(i => i, _ => new List<(Bucata Bucata, int Fanta, double X0)>());
		var extra = new List<RandDetectat>();
		// Pieces produced by a split go back into the queue and are scored again. Desparte needs
		// at least two characters and always returns shorter pieces, so the loop ends.
		var lucru = new Queue<Bucata>(bucati);
		while (lucru.Count > 0)
		{
			var b = lucru.Dequeue();
			var (x0, x1, yc, h) = Geometrie(b.Poligon, t);
			var scorate = indici.Select(i =>
				{
					var scor = Scor(elemente[i], x0, x1, yc, h, rezidu, out var fanta, out var frac, out var vfit);
					return (Index: i, Scor: scor, Fanta: fanta, Frac: frac, Vfit: vfit);
				})
				.OrderByDescending(s => s.Scor).ToList();
			// Câmpurile atinse suficient de rând, de la stânga la dreapta.
			var castiguri = scorate.Where(s => s.Frac >= 0.2 && s.Vfit >= 0.5).OrderBy(s => elemente[s.Index].Regiune.X).ToList();

			if (castiguri.Count >= 2)
			{
				var r0 = elemente[castiguri[0].Index].Regiune;
				var r1 = elemente[castiguri[1].Index].Regiune;
				// Un rând peste două câmpuri alăturate se taie între ele, dacă se poate.
				if (r0.X + r0.Latime <= r1.X + 0.5)
				{
					if (Desparte(b, randuri[b.Rand], t, (r0.X + r0.Latime + r1.X) / 2.0, yc) is { } pereche)
					{
						lucru.Enqueue(pereche.Primul);
						lucru.Enqueue(pereche.Ultimul);
						continue;
					}
				}
				motive[castiguri[0].Index].Add("RAND_COMUN");
				motive[castiguri[1].Index].Add("RAND_COMUN");
				extra.Add(new RandDetectat(b.Poligon, b.Text, b.Incredere, null, null, null));
			}
			else
			{
				var sc = scorate.FirstOrDefault();
				if (sc.Scor < ScorMinim)
					extra.Add(new RandDetectat(b.Poligon, b.Text, b.Incredere, null, null, null));
				else
				{
					// Un rând care iese din regiune se taie la marginea ei; partea de afară trebuie explicată de model.
					var reg = elemente[sc.Index].Regiune;
					// The margin grows with the fit residual: a residual of 1 mm gives 1.5 + 0.5 =
					// 2 mm on each side.
					var marj = 1.5 + (0.5 * rezidu);
					var stanga = reg.X - marj - x0;
					var dreapta = x1 - (reg.X + reg.Latime + marj);
					// Overflow is measured against the row's own height. At h = 3 mm, more than
					// 0.9 mm beyond the margin triggers the cut.
					if (Math.Max(stanga, dreapta) > DepasireMaximaH * h)
					{
						var laStanga = stanga >= dreapta;
						if (Desparte(b, randuri[b.Rand], t, laStanga ? reg.X : reg.X + reg.Latime, yc) is { } pereche)
						{
							var (inauntru, afara) = laStanga ? (pereche.Ultimul, pereche.Primul) : (pereche.Primul, pereche.Ultimul);
							// The outside part is flagged only when no printed label, text or
							// signature, stamp or seal graphic accounts for it. Either way, both
							// parts are requeued.
							if (!Explicata(afara, elemente, etichete, t, marj))
								motive[sc.Index].Add("RAND_DEPASESTE_REGIUNEA");
							lucru.Enqueue(inauntru);
							lucru.Enqueue(afara);
							continue;
						}
						motive[sc.Index].Add("RAND_DEPASESTE_REGIUNEA");
					}
					var sc2 = scorate.Skip(1).FirstOrDefault();
					// A runner-up scoring at least ScorAlDoileaSemnificativ and within MarjaScor
					// of the winner marks both fields ambiguous. The piece still goes to the
					// winner.
					if (sc2.Scor >= ScorAlDoileaSemnificativ && sc.Scor - sc2.Scor < MarjaScor)
					{
						motive[sc.Index].Add("ATRIBUIRE_AMBIGUA");
						motive[sc2.Index].Add("ATRIBUIRE_AMBIGUA");
					}
					loc[sc.Index].Add((b, sc.Fanta, x0));
				}
			}
		}

		var campuri = new Dictionary<int, CampAtribuit>();
		var abateri = new List<(int, double)>();
		foreach (var idx in indici)
		{
			var e = elemente[idx];
			var randuriCamp = Math.Max(1, e.Randuri);
			var hFanta = e.Regiune.Inaltime / randuriCamp;

			// Text necitit într-o fantă, între două abscise în mm.
			bool TextNecititIntre(double bx0, double bx1, int k) =>
				textNecitit is not null && !dinDecupaj && bx1 - bx0 >= LatimeMinimaTextNecititH * hFanta
				&& textNecitit(Dreptunghi(t, bx0, e.Regiune.Y + ((k + 0.15) * hFanta), bx1, e.Regiune.Y + ((k + 0.85) * hFanta))) >= PragTextNecitit;

			if (loc[idx].Count == 0)
			{
				// A field with no pieces is kept only if it has at least one reason. Fields that
				// are empty and unflagged are omitted from the result.
				if (Enumerable.Range(0, randuriCamp).Any(k => TextNecititIntre(e.Regiune.X, e.Regiune.X + e.Regiune.Latime, k)))
					motive[idx].Add("TEXT_NECITIT");
				if (motive[idx].Count == 0)
					continue;
			}
			var linii = new List<LinieCamp>();
			foreach (var grupul in loc[idx].GroupBy(a => a.Fanta).OrderBy(g => g.Key))
			{
				var strat = new List<(Bucata Bucata, double X0, double X1, double H)>();
				foreach (var rand in grupul.OrderBy(a => a.X0))
				{
					var b = rand.Bucata;
					var x0 = rand.X0;
					var (_, x1, _, h) = Geometrie(b.Poligon, t);
					// A piece overlapping an earlier one by more than half of the shorter width is
					// a duplicate reading. Only the more confident of the two is kept.
					var existenta = strat.FindIndex(a => Suprapunere(a.X0, a.X1, x0, x1) > 0.5 * Math.Min(a.X1 - a.X0, x1 - x0));
					if (existenta < 0)
						strat.Add((b, x0, x1, h));
					else
					{
						motive[idx].Add("RANDURI_SUPRAPUSE");
						if (b.Incredere > strat[existenta].Bucata.Incredere)
							strat[existenta] = (b, x0, x1, h);
					}
				}
				strat = [.. strat.OrderBy(a => a.X0)];
				for (var k = 1; k < strat.Count; k++)
				{
					var hMediu = (strat[k - 1].H + strat[k].H) / 2.0;
					var gol = strat[k].X0 - strat[k - 1].X1;
					// For an average height of 3 mm, an overlap beyond 0.75 mm is flagged as
					// overlapping, and a gap beyond 4.5 mm as spaced.
					if (gol < -0.25 * hMediu)
						motive[idx].Add("RANDURI_SUPRAPUSE");
					else if (gol > 1.5 * hMediu)
						motive[idx].Add("RANDURI_DISTANTATE");
				}
				// Abaterea față de alinierea câmpului, comparată apoi cu mediana tuturor câmpurilor.
				var abatere = e.Aliniere is Aliniere.Centru
					? ((strat[0].X0 + strat[^1].X1) / 2.0) - (e.Regiune.X + (e.Regiune.Latime / 2.0))
					: e.Aliniere is Aliniere.Dreapta
						? strat[^1].X1 - (e.Regiune.X + e.Regiune.Latime)
						: strat[0].X0 - e.Regiune.X;
				abateri.Add((idx, abatere));
				// La câmpurile aliniate la stânga, textul necitit de după ultimul rând înseamnă o valoare trunchiată.
				if (e.Aliniere is Aliniere.Stanga)
				{
					// Unread text is sought only from 1.5 row heights past the last read piece, so
					// ordinary spacing after the value is not counted.
					var capat = strat[^1].X1 + (1.5 * strat[^1].H);
					if (TextNecititIntre(capat, e.Regiune.X + e.Regiune.Latime, Math.Clamp(grupul.Key, 0, randuriCamp - 1)))
						motive[idx].Add("TEXT_NECITIT");
				}
				linii.Add(new LinieCamp(string.Join(" ", strat.Select(a => a.Bucata.Text.Trim())), strat.Min(a => a.Bucata.Incredere), strat.Select(a => a.Bucata.Poligon).ToList(), grupul.Key, strat.Select(a => (a.Bucata.Rand, a.Bucata.Start, a.Bucata.Sfarsit)).ToList()));
			}
			// Lines are one per slot, so a first slot other than 0, or a slot span wider than the
			// count, means a row is missing.
			if (linii.Count > 0 && (linii[0].Fanta > 0 || linii[^1].Fanta - linii[0].Fanta + 1 != linii.Count))
				motive[idx].Add("RAND_LIPSA");
			// Slots after the last read line that hold unread text also mark the field.
			if (linii.Count > 0 && Enumerable.Range(linii[^1].Fanta + 1, Math.Max(0, (randuriCamp - 1) - linii[^1].Fanta)).Any(k => TextNecititIntre(e.Regiune.X, e.Regiune.X + e.Regiune.Latime, k)))
				motive[idx].Add("TEXT_NECITIT");
			if (dinDecupaj)
				motive[idx].Add("ANCORE_PUTINE");
			campuri[idx] = new CampAtribuit(idx, e, linii, motive[idx]);
		}

		// Câmpurile abătute mult de la mediana abaterilor sunt semnalate.
		if (!dinDecupaj && abateri.Count > 0)
		{
			var sortate = abateri.Select(d => d.Item2).Order().ToList();
			// The median needs at least three offsets; with fewer, offsets are compared to 0. For
			// example, [-0.4, 0.2, 0.9] gives a median of 0.2.
			var mediana = sortate.Count >= 3 ? sortate[sortate.Count / 2] : 0;
			foreach (var (idx, abatere) in abateri)
			{
				// The tolerance widens with the residual: at a residual of 0.8 mm, it is 1.2 + 0.4
				// = 1.6 mm.
				if (Math.Abs(abatere - mediana) > ToleranteStartMm + (0.5 * rezidu))
					motive[idx].Add("POZITIE_NEASTEPTATA");
			}
		}
		foreach (var kv in campuri.ToList())
		{
			var (idx, camp) = kv;
			// The same reason can be added several times in the loops above; only one copy of each
			// is kept.
			campuri[idx] = camp with { Motive = [.. motive[idx].Distinct()] };
		}
		// Fără ancore, câmpurile rămase goale sunt raportate și ele.
		if (dinDecupaj)
		{
			foreach (var idx in indici.Where(i => !campuri.ContainsKey(i)))
				campuri[idx] = new CampAtribuit(idx, elemente[idx], [], ["ANCORE_PUTINE"]);
		}
		return new RezultatAtribuire(numeFata, t, candidate, rezidu, dinDecupaj, campuri, mrzRec, extra);
	}

	private static IReadOnlyList<Punct> Dreptunghi(TransformareAfina t, double x0, double y0, double x1, double y1) =>
		[t.Aplica(new Punct(x0, y0)), t.Aplica(new Punct(x1, y0)), t.Aplica(new Punct(x1, y1)), t.Aplica(new Punct(x0, y1))];

	/// <summary>O bucată e explicată dacă seamănă cu o etichetă sau cade peste un text ori o grafică tipărită.</summary>
	private static bool Explicata(Bucata b, IReadOnlyList<ElementTiparit> elemente, IReadOnlyList<(int Index, string Text, string Cheie, Punct Reper)> liniiText, TransformareAfina t, double tol)
	{
		if (liniiText.Any(l => l.Cheie.Length >= 2 && TextComparare.Similaritate(l.Text, b.Text) >= PragAncora))
			return true;
		var (x0, x1, yc, _) = Geometrie(b.Poligon, t);
		return elemente.Any(e =>
			e is not null && (e.Tip == TipElement.Text || e.Grafica is TipGrafica.Semnatura or TipGrafica.Stampila or TipGrafica.Sigiliu)
			&& yc >= e.Regiune.Y - tol && yc <= e.Regiune.Y + e.Regiune.Inaltime + tol
			&& Suprapunere(x0, x1, e.Regiune.X - tol, e.Regiune.X + e.Regiune.Latime + tol) >= PragAncora * (x1 - x0));
	}

	/// <summary>Estimarea robustă a transformării din ancore, acceptată doar cu destule ancore și dacă e plauzibilă.</summary>
	private static (TransformareAfina T, int[] Incluse, double Rez)? Aseaza(IReadOnlyList<Ancora> ancore, TransformareAfina prior, double latimeMm, double inaltimeMm)
	{
		var robust = EstimareTransformare.Robusta(ancore.Select(a => (a.Mm, a.Px)).ToList(), PragAncoraMm, latimeMm, inaltimeMm);
		// The fit is rejected when fewer than AncoreMinime anchors are inliers, even if the
		// transform itself looks plausible.
		if (robust is (var t, { Length: >= AncoreMinime } incluse, var rez) && Plauzibila(t, prior, latimeMm, inaltimeMm))
			return (t, incluse, rez);
		return null;
	}

	/// <summary>Similitudinea exactă din două ancore lungi și depărtate.</summary>
	private static (TransformareAfina T, int[] Incluse, double Rez)? AseazaDinDoua(IReadOnlyList<Ancora> ancore, TransformareAfina prior, double latimeMm, double inaltimeMm)
	{
		if (ancore.Count != 2 || ancore.Any(a => TextComparare.Cheie(a.Text).Text.Length < LungimeMinimaCautareAproximativa) || Distanta(ancore[0].Mm, ancore[1].Mm) < DistantaMinimaDouaAncoreMm)
			return null;
		var t = EstimareTransformare.Similitudine([(ancore[0].Mm, ancore[0].Px), (ancore[1].Mm, ancore[1].Px)]);
		return t is not null && Plauzibila(t, prior, latimeMm, inaltimeMm) ? (t, [0, 1], 0) : null;
	}

	/// <summary>Păstrează, în ordinea similarității, ancorele care nu se suprapun pe același rând.</summary>
	private static List<Ancora> FaraSuprapuneri(IEnumerable<Ancora> ancore)
	{
		var ramane = new List<Ancora>();
		foreach (var a in ancore.OrderByDescending(a => a.Similaritate))
		{
			if (ramane.Any(b => b.Rand == a.Rand && a.Start < b.Sfarsit && b.Start < a.Sfarsit))
				continue;
			ramane.Add(a);
		}
		return ramane;
	}

	/// <summary>
	/// Căutarea unei etichete în textul unui rând. Cheile scurte cer potrivire exactă
	/// (sau relaxată, dacă se cere) și cuvânt întreg.
	/// </summary>
	internal static (double Scor, int Start, int Sfarsit) CautaEticheta(string eticheta, string cheie, string rand, bool relaxat = false)
	{
		if (cheie.Length >= LungimeMinimaCautareAproximativa)
			return TextComparare.CautaInText(eticheta, rand);
		var (scor, start, sfarsit) = TextComparare.CautaInText(eticheta, rand);
		// Keys of two characters always need an exact match. Relaxed matching applies only from
		// three characters up.
		var prag = relaxat && cheie.Length >= 3 ? PragRelaxatScurte : 1.0;
		// The 1e-9 keeps a score that is exactly 1.0, give or take float error, from failing the
		// exact threshold.
		if (start < 0 || scor < prag - 1e-9)
			return (0, -1, -1);
		// A short label must stand as a whole word: the characters on either side must not be
		// letters.
		var stanga = start == 0 || !char.IsLetter(rand[start - 1]);
		var dreapta = sfarsit >= rand.Length || !char.IsLetter(rand[sfarsit]);
		return stanga && dreapta ? (scor, start, sfarsit) : (0, -1, -1);
	}

	/// <summary>
	/// Punctul din imagine al unui interval de caractere, după aliniere. Fără poziții de caractere,
	/// intervalul trebuie să acopere aproape tot rândul.
	/// </summary>
	private static Punct? PunctImagine(RandDetectat r, int start, int sfarsit, Aliniere aliniere)
	{
		var (stanga, dreapta, _, _) = MarginiRand(r);
		Punct primul, ultimul;
		if (r.PozitiiCaractere is { Count: > 0 } poz && poz.Count == r.Text.Length)
		{
			var jum = JumatateCaracter(r);
			var dir = Directie(r);
			// Character positions are taken as centres, so half a pitch is added outward to reach
			// the outer edges of the interval.
			primul = new Punct(poz[start].X - dir.X * jum, poz[start].Y - dir.Y * jum);
			ultimul = new Punct(poz[sfarsit - 1].X + dir.X * jum, poz[sfarsit - 1].Y + dir.Y * jum);
		}
		else
		{
			var lung = r.Text.Trim().Length;
			// Without positions, only the row ends are known, so the interval must cover at least
			// 90% of the trimmed text.
			if (lung == 0 || sfarsit - start < (0.9 * lung))
				return null;
			primul = stanga;
			ultimul = dreapta;
		}
		return aliniere switch
		{
			Aliniere.Centru => new((primul.X + ultimul.X) / 2.0, (primul.Y + ultimul.Y) / 2.0),
			Aliniere.Dreapta => ultimul,
			_ => primul,
		};
	}

	/// <summary>Transformarea e plauzibilă dacă scara, rotația și deplasarea centrului rămân aproape de cele ale decupajului.</summary>
	private static bool Plauzibila(TransformareAfina t, TransformareAfina prior, double latimeMm, double inaltimeMm)
	{
		var scara = t.Scara / prior.Scara;
		var m = new Punct(latimeMm / 2.0, inaltimeMm / 2.0);
		var t1 = t.Aplica(m);
		var prev = prior.Aplica(m);
		// The centre shift is converted to mm by the crop scale. The fit is accepted within ±15%
		// scale, 4° of rotation and 6 mm of shift.
		var dev = Math.Sqrt(((t1.X - prev.X) * (t1.X - prev.X)) + ((t1.Y - prev.Y) * (t1.Y - prev.Y))) / prior.Scara;
		return scara is > 0.85 and < 1.15 && Math.Abs(t.RotatieGrade) <= 4.0 && dev <= 6.0;
	}

	/// <summary>Scorul unei bucăți pentru un câmp: acoperire orizontală, potrivire pe fantă și înălțime.</summary>
	private static double Scor(ElementTiparit e, double x0, double x1, double yc, double h, double rezidu,
		out int fanta, out double fractie, out double vfit)
	{
		var reg = e.Regiune;
		var randuri = Math.Max(1, e.Randuri);
		var hFanta = reg.Inaltime / randuri;
		var toleranta = ToleranteOrizontalaMm + (0.5 * rezidu);
		var tol = 0.4 * hFanta + 0.5 * rezidu;
		// For example, with region Y = 10 mm, height 8 mm and 2 rows, each slot is 4 mm; yc = 15.1
		// mm falls in slot 1. Values outside the region are clamped to the first or last slot.
		fanta = Math.Clamp((int)Math.Floor((yc - reg.Y) / hFanta), 0, randuri - 1);
		var yCentrul = reg.Y + ((fanta + 0.5) * hFanta);
		// vfit is 1 at the slot centre and reaches 0 at half a slot plus the tolerance away.
		vfit = Math.Clamp(1.0 - (Math.Abs(yc - yCentrul) / ((hFanta / 2.0) + tol)), 0.0, 1.0);
		fractie = x1 > x0 ? Suprapunere(x0, x1, reg.X - toleranta, reg.X + reg.Latime + toleranta) / (x1 - x0) : 0.0;
		var raportInaltime = h / hFanta;
		// The height factor is 1 for ratios from 0.35 to 1.7. It falls linearly to 0 at 0.15 and
		// at 2.6; for example, a ratio of 2.15 gives 0.5.
		var factorInaltime = raportInaltime is >= 0.35 and <= 1.7 ? 1.0
			: raportInaltime < 0.35 ? Math.Clamp((raportInaltime - 0.15) / 0.2, 0.0, 1.0)
			: Math.Clamp((2.6 - raportInaltime) / 0.9, 0.0, 1.0);
		return fractie * vfit * factorInaltime;
	}

	/// <summary>Lungimea suprapunerii a două intervale.</summary>
	private static double Suprapunere(double a0, double a1, double b0, double b1) => Math.Max(0, Math.Min(a1, b1) - Math.Max(a0, b0));

	/// <summary>Extinderea orizontală, centrul vertical și înălțimea unui poligon, în mm.</summary>
	private static (double X0, double X1, double Yc, double H) Geometrie(IReadOnlyList<Punct> poligon, TransformareAfina t)
	{
		var p = poligon.Select(t.Inversa).ToList();
		// For a quadrilateral, the height is the mean of its two side edges, so it stays correct
		// for a rotated row.
		var h = p.Count == 4 ? (Distanta(p[0], p[3]) + Distanta(p[1], p[2])) / 2.0 : p.Max(q => q.Y) - p.Min(q => q.Y);
		return (p.Min(q => q.X), p.Max(q => q.X), p.Average(q => q.Y), h);
	}

	/// <summary>Taie o bucată între caracterele cele mai apropiate de granița dată în mm, preferând spațiile.</summary>
	private static (Bucata Primul, Bucata Ultimul)? Desparte(Bucata b, RandDetectat rand, TransformareAfina t, double granitaMm, double ycMm)
	{
		var poz = rand.PozitiiCaractere;
		if (poz is null || poz.Count != rand.Text.Length || b.Sfarsit - b.Start < 2)
			return null;
		var tinta = t.Aplica(new Punct(granitaMm, ycMm));
		var dir = Directie(rand);
		double Proiectie(Punct p) => (p.X * dir.X) + (p.Y * dir.Y);
		var pr = Proiectie(tinta);
		var taietura = -1;
		var minim = double.MaxValue;
		for (var j = b.Start; j < b.Sfarsit - 1; j++)
		{
			// A gap next to a space counts half, so a nearby word boundary wins over a cut inside
			// a word.
			var distanta = Math.Abs((Proiectie(poz[j]) + Proiectie(poz[j + 1])) / 2 - pr)
				* (char.IsWhiteSpace(rand.Text[j]) || char.IsWhiteSpace(rand.Text[j + 1]) ? 0.5 : 1.0);
			if (distanta < minim) { minim = distanta; taietura = j; }
		}
		// The distance is in pixels; dividing by the scale checks it in mm against
		// DistantaMaximaTaieturaMm.
		if (taietura < 0 || minim / t.Scara > DistantaMaximaTaieturaMm)
			return null;
		var primul = Segment(b.Rand, rand, b.Start, taietura + 1);
		var ultimul = Segment(b.Rand, rand, taietura + 1, b.Sfarsit);
		return primul is null || ultimul is null ? null : (primul, ultimul);
	}

	private static void AdaugaSegment(List<Bucata> bucati, int r, RandDetectat rand, int start, int sfarsit)
	{
		if (Segment(r, rand, start, sfarsit) is { } bucata)
			bucati.Add(bucata);
	}

	private static Bucata Intreg(int r, RandDetectat rand) => new(r, 0, rand.Text.Length, rand.Text, rand.Incredere, rand.Poligon);

	/// <summary>Bucata dintr-un interval al rândului, fără semnele de la capete.</summary>
	private static Bucata? Segment(int r, RandDetectat rand, int start, int sfarsit)
	{
		var whole = start == 0 && sfarsit == rand.Text.Length;
		// '<' is kept at the start because it is the MRZ filler character.
		while (start < sfarsit && !char.IsLetterOrDigit(rand.Text[start]) && rand.Text[start] != '<')
			start++;
		while (sfarsit > start && (char.IsWhiteSpace(rand.Text[sfarsit - 1]) || rand.Text[sfarsit - 1] is ',' or '-' or '/' or ':' or ';' or '\\' or '|'))
			sfarsit--;
		if (sfarsit <= start)
			return null;
		// A range that still covers the whole row keeps the row's own polygon and confidence.
		if (start == 0 && sfarsit == rand.Text.Length)
			return Intreg(r, rand);
		var poz = rand.PozitiiCaractere;
		if (poz is null || poz.Count != rand.Text.Length)
			return whole ? Intreg(r, rand) : null;
		var inc = rand.IncrederiCaractere;
		// Piece confidence is the product of per-character confidences. For example, 0.9 × 0.8 =
		// 0.72.
		var incredere = inc is not null && inc.Count == rand.Text.Length ? Enumerable.Range(start, sfarsit - start).Aggregate(1.0, (p, k) => p * inc[k]) : rand.Incredere;
		return new Bucata(r, start, sfarsit, rand.Text[start..sfarsit], incredere, SubPoligon(rand, poz[start], poz[sfarsit - 1]));
	}

	/// <summary>Partea poligonului rândului dintre două caractere.</summary>
	private static IReadOnlyList<Punct> SubPoligon(RandDetectat rand, Punct primul, Punct ultimul)
	{
		var p = rand.Poligon;
		if (p.Count != 4)
			return p;
		var dir = Directie(rand);
		double Pr(Punct q) => ((q.X - p[0].X) * dir.X) + ((q.Y - p[0].Y) * dir.Y);
		static Punct Pe(Punct u, Punct v, double f) => new(u.X + ((v.X - u.X) * f), u.Y + ((v.Y - u.Y) * f));
		var b = JumatateCaracter(rand);
		var lung = Math.Max(1e-6, Pr(p[1]));
		// Both ends are clamped to the row, so padding by half a character never leaves the
		// polygon.
		var j1 = Math.Clamp((Pr(primul) - b) / lung, 0, 1);
		var j2 = Math.Clamp((Pr(ultimul) + b) / lung, 0, 1);
		return [Pe(p[0], p[1], j1), Pe(p[0], p[1], j2), Pe(p[3], p[2], j2), Pe(p[3], p[2], j1)];
	}

	private static (Punct Stanga, Punct Dreapta, Punct Sus, Punct Jos) MarginiRand(RandDetectat r)
	{
		var p = r.Poligon;
		if (p.Count == 4)
			return (Mijloc(p[0], p[3]), Mijloc(p[1], p[2]), Mijloc(p[0], p[1]), Mijloc(p[3], p[2]));
		var x0 = p.Min(q => q.X); var x1 = p.Max(q => q.X); var y0 = p.Min(q => q.Y); var y1 = p.Max(q => q.Y);
		return (new(x0, (y0 + y1) / 2), new(x1, (y0 + y1) / 2), new((x0 + x1) / 2, y0), new((x0 + x1) / 2, y1));
	}

	/// <summary>Versorul direcției de scriere a rândului.</summary>
	private static Punct Directie(RandDetectat r)
	{
		var (s, d, _, _) = MarginiRand(r);
		var dx = d.X - s.X;
		var dy = d.Y - s.Y;
		var n = Math.Sqrt((dx * dx) + (dy * dy));
		// A degenerate polygon falls back to a horizontal direction, which avoids division by
		// zero.
		return n < 1e-9 ? new(1.0, 0.0) : new(dx / n, dy / n);
	}

	/// <summary>Jumătatea pasului dintre caractere; fără poziții, o fracție din înălțimea rândului.</summary>
	private static double JumatateCaracter(RandDetectat r)
	{
		var poz = r.PozitiiCaractere;
		if (poz is { Count: >= 2 })
		{
			var trecere = Distanta(poz[0], poz[^1]);
			// The pitch is the span from the first to the last position over the n − 1 intervals.
			// For example, 40 px over 5 characters gives 10 px, so half is 5.
			if (trecere > 0) return (trecere / (poz.Count - 1)) / 2;
		}
		var (_, _, sus, jos) = MarginiRand(r);
		return Distanta(sus, jos) * 0.3;
	}

	internal static bool ArataCaMrz(string text)
	{
		var x = text.Replace(" ", "");
		// Spaces are ignored. The text must be at least 25 characters of only A–Z, 0–9 and '<',
		// with at least two '<'.
		return x.Length >= 25 && x.Count(c => c == '<') >= 2 && x.All(c => c is >= 'A' and <= 'Z' or >= '0' and <= '9' or '<');
	}

	internal static bool SeamanaCuMrz(string text)
	{
		var x = text.Replace(" ", "");
		return x.Length >= 8
			&& x.Count(c => c is >= 'A' and <= 'Z' or >= '0' and <= '9' or '<') >= 0.8 * x.Length
			&& (x.Contains('<') || x.Count(char.IsAsciiDigit) >= 0.4 * x.Length);
	}

	private static Punct Mijloc(Punct a, Punct b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2);
	private static double Distanta(Punct a, Punct b) => Math.Sqrt(((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y)));

	/// <summary>O bucată de text dintr-un rând detectat, cu intervalul de caractere și poligonul ei.</summary>
	private sealed record Bucata(int Rand, int Start, int Sfarsit, string Text, double Incredere, IReadOnlyList<Punct> Poligon);
}
