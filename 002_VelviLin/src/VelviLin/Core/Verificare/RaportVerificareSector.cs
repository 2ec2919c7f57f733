/*
 * Builds the verification report PDF and the sample description used in its header. Scrie draws
 * with one vertical cursor y that the local helpers share and advance. Before each block it calls
 * Pagina, which starts a new page when the block would pass the 50-point bottom margin. Results
 * are split into three groups: those with a mention, which get a label from Eticheta and an
 * indented text. Seen and unseen results without a mention are laid out as grids of ids.
 */
using System.Globalization;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

using VelviLin.Core.FunctionLibrary;

namespace VelviLin.Core.Verificare;

/// <summary>
/// Randarea PDF-ului cu concluziile verificării (comentariul de calitate) și
/// descrierea eșantionului.
/// </summary>
public static class RaportVerificareSector
{
	/// <summary>
	/// Descrierea eșantionului, așa cum apare în plan și în raport.
	/// </summary>
	/// <param name="antet">Parametrii planului (<see cref="AntetRaportVerificare"/>).</param>
	public static string DescriereEsantion(AntetRaportVerificare antet)
	{
		// The singular form is chosen only when the population is exactly 1.
		string intregistrate = antet.Populatie == 1 ? cal.aCn() : cal.aCN();
		// In percent mode the requested size leads the text. Otherwise the sample value leads,
		// formatted with the invariant culture, and the requested count is appended afterwards.
		string baza = antet.Mod == ModEsantion.Procent
			? $"{antet.MarimeCeruta}{cal.gU()}{antet.Populatie}{cal.V()}{intregistrate}{cal.aCO()}{DeclaratieDosarIe(antet)}"
			: $"{antet.Valoare.ToString(cal.gx(), CultureInfo.InvariantCulture)}{cal.aCo()}{antet.Populatie}{cal.V()}{intregistrate}{cal.aCO()}{DeclaratieDosarIe(antet)}";
		return antet.Mod == ModEsantion.Procent
			? baza + cal.aCP()
			: $"{baza}{cal.gE()}{antet.MarimeCeruta}{cal.aCp()}";
	}

	/// <summary>
	/// Picks one of two fixed texts depending on whether the plan excludes parcels without a
	/// dossier.
	/// </summary>
	private static string DeclaratieDosarIe(AntetRaportVerificare d) =>
		d.FaraDosarIe ? cal.aCQ() : cal.v();

	/// <summary>Eticheta parcelei în plan.</summary>
	public static string Eticheta(RezultatVerificare r)
	{
		// The label starts with the id. Flag texts follow in a fixed order, then Ie, Dosar and a
		// missing-PDF note, and all parts are joined with one separator.
		var parti = new List<string> { $"{cal.hC()}{r.Id}" };
		var d = parti;
		if (r.Motiv.HasFlag(MotivVerificare.Esantion))
			d.Add(cal.aCq());
		if (r.Motiv.HasFlag(MotivVerificare.FaraDosarIe))
			d.Add(cal.aCR());
		if (r.Motiv.HasFlag(MotivVerificare.ParteaIII))
			d.Add((cal.aCr() + VerificareSector.Descriere(r.ParteaIII)).Trim());
		if (!string.IsNullOrWhiteSpace(r.Ie))
			d.Add(cal.Hv() + r.Ie.Trim());
		if (!string.IsNullOrWhiteSpace(r.Dosar))
			d.Add(cal.aCS() + r.Dosar.Trim());
		if (!r.ArePdf)
			d.Add(cal.aCs());
		return string.Join(cal.gj(), d);
	}

	/// <summary>Generează PDF-ul cu concluziile verificării (comentariul de calitate).</summary>
	public static void Scrie(string cale, AntetRaportVerificare antet, IReadOnlyList<RezultatVerificare> rezultate)
	{
		// This is a process-wide setting and must be set before the fonts below are created.
		PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;

		XFont fontTitlu = new XFont(cal.MO(), 16, XFontStyleEx.Bold);
		XFont fontSectiune = new XFont(cal.MO(), 11, XFontStyleEx.Bold);
		XFont fontCap = new XFont(cal.MO(), 10, XFontStyleEx.Bold);
		XFont fontRand = new XFont(cal.MO(), 10, XFontStyleEx.Regular);
		XPen creionLinie = new XPen(XColor.FromArgb(120, 120, 120), 0.8);
		XBrush estompat = new XSolidBrush(XColor.FromArgb(110, 110, 110));

		using PdfDocument pdf = new PdfDocument();
		pdf.Info.Title = cal.aCT() + antet.Sector;
		PdfPage pagina = pdf.AddPage();
		XGraphics gfx = XGraphics.FromPdfPage(pagina);
		// Sizes are in points. A 50-point margin is kept on every side, so text width is latime -
		// 100.
		double latime = pagina.Width.Point, inaltime = pagina.Height.Point;
		double y = 50;

		// The old graphics object is disposed before the new page's one replaces it. Because the
		// helpers capture gfx, they all draw on the new page afterwards.
		void Pagina(double necesar)
		{
			if (y + necesar > inaltime - 50)
			{
				gfx.Dispose();
				pagina = pdf.AddPage();
				gfx = XGraphics.FromPdfPage(pagina);
				y = 50;
			}
		}

		void ScrieParagraf(string text, XFont f, XBrush culoare, double indentare = 0)
		{
			// Line endings are normalised, and each source line is wrapped on its own. An empty
			// line still yields one blank row, so blank lines keep their 15-point spacing.
			foreach (string linie in (text ?? cal.v()).Replace(cal.Es(), cal.je()).Split('\n'))
			{
				List<string> randuri = PdfLib.WrapText(
						gfx, linie, f, latime - 100 - indentare)
					.ToList();
				if (randuri.Count == 0)
					randuri.Add(cal.v());
				foreach (string r in randuri)
				{
					Pagina(15);
					// An XPoint gives the baseline, so the font height is added to the cursor.
					gfx.DrawString(r, f, culoare, new XPoint(50 + indentare, y + f.GetHeight()));
					y += 15;
				}
			}
		}

		void Tabel(IReadOnlyCollection<RezultatVerificare> lista)
		{
			if (lista.Count == 0)
			{
				ScrieParagraf(cal.so(), fontRand, estompat);
				return;
			}
			List<string> carti = lista.Select(r => r.Motiv.HasFlag(MotivVerificare.ParteaIII)
					? $"{r.Id}{cal.azX()}"
					: r.Id.ToString(CultureInfo.InvariantCulture))
				.ToList();
			// Column width is the widest id plus an 18-point gap. For example, a usable width of
			// 495 and a widest id of 22 give 40-point columns and 12 ids per row. Math.Max keeps
			// at least one column.
			double coloana = carti.Max(t => gfx.MeasureString(t, fontRand).Width) + 18;
			int numarul = Math.Max(1, (int)((latime - 100) / coloana));
			foreach (string[] rand in carti.Chunk(numarul))
			{
				Pagina(15);
				for (int i = 0; i < rand.Length; i++)
					gfx.DrawString(rand[i], fontRand, XBrushes.Black, new XPoint(50 + i * coloana, y + fontRand.GetHeight()));
				y += 15;
			}
		}

		void Sectiune(string titlu)
		{
			y += 10;
			// Asking for 45 points keeps a title from being left alone at the foot of a page.
			Pagina(45);
			ScrieParagraf(titlu, fontSectiune, XBrushes.Black);
			y += 2;
		}

		gfx.DrawString(cal.aCt(), fontTitlu, XBrushes.Black, new XRect(0, y, latime, fontTitlu.GetHeight() + 4), XStringFormats.TopCenter);
		y += fontTitlu.GetHeight() + 10;
		gfx.DrawLine(creionLinie, 50, y, latime - 50, y);
		y += 10;

		// The three lists are disjoint, and each is sorted by Id.
		List<RezultatVerificare> cu = rezultate.Where(r => r.AreMentiune).OrderBy(r => r.Id).ToList();
		List<RezultatVerificare> dejaVazute = rezultate.Where(r => !r.AreMentiune && r.Vazut).OrderBy(r => r.Id).ToList();
		List<RezultatVerificare> nevazute = rezultate.Where(r => !r.AreMentiune && !r.Vazut).OrderBy(r => r.Id).ToList();
		int cuParteaIII = rezultate.Count(r => r.Motiv.HasFlag(MotivVerificare.ParteaIII));

		ScrieParagraf(cal.MP() + antet.Uat + cal.Mp() + antet.Sector, fontRand, XBrushes.Black);
		ScrieParagraf(cal.aCU() + DescriereEsantion(antet), fontRand, XBrushes.Black);
		int faraDosarIe = rezultate.Count(r => r.Motiv.HasFlag(MotivVerificare.FaraDosarIe));
		ScrieParagraf($"{cal.aCu()}{cuParteaIII}", fontRand, XBrushes.Black);
		if (faraDosarIe > 0)
			ScrieParagraf($"{cal.aCV()}{faraDosarIe}", fontRand, XBrushes.Black);
		ScrieParagraf($"{cal.aCv()}{rezultate.Count}{cal.aCW()}{cu.Count}{cal.aCw()}{dejaVazute.Count}{(nevazute.Count > 0 ? $"{cal.aCX()}{nevazute.Count}" : cal.v())}", fontRand, XBrushes.Black);
		ScrieParagraf(cal.Mq() + antet.Data.ToString(cal.MR()), fontRand, estompat);

		Sectiune($"{cal.aCx()}{cu.Count}{cal.aq()}");
		if (cu.Count == 0)
			ScrieParagraf(cal.aCY(), fontRand, estompat);
		foreach (RezultatVerificare r in cu)
		{
			y += 4;
			// Reserving 30 points keeps a label together with the start of its mention.
			Pagina(30);
			ScrieParagraf(Eticheta(r), fontCap, XBrushes.Black);
			ScrieParagraf(r.Mentiune.Trim(), fontRand, XBrushes.Black, indentare: 14);
		}

		Sectiune($"{cal.aCy()}{dejaVazute.Count}{cal.aq()}");
		Tabel(dejaVazute);

		// The unseen section, like its count in the summary, appears only when there are unseen
		// results.
		if (nevazute.Count > 0)
		{
			Sectiune($"{cal.aCZ()}{nevazute.Count}{cal.aq()}");
			Tabel(nevazute);
		}

		// The last page's graphics must be disposed before the document is saved.
		gfx.Dispose();
		pdf.Save(cale);
	}
}
