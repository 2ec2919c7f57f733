using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VelviLin.Core.PdfEditor.Adnotari;

/// <summary>Un rând din layout-ul unei adnotări — textul + poziția lui în pagină, în unități punct PDF
/// (X de la stânga, <see cref="Baza"/> de la <b>marginea de sus</b> a adnotării).</summary>
public readonly record struct RandText(string Text, double X, double Baza, double Latime);

/// <summary>
/// Layout pur, fără efecte secundare, al adnotărilor: măsurarea textului face parte din layout - cu
/// metrice reale de font (glyphuri, avansuri), ca PDF-ul redat să reproducă exact ce s-a măsurat aici.
/// Coordonatele sunt raportate la marginea de sus a adnotării (natural pentru Adnotare); salvarea le convertește la spațiul paginii PDF.
/// </summary>
public static class AsezareText
{
    /// <summary>Margine interioară a ramei casetei, în puncte.</summary>
    public const double Margine = 3;

    /// <summary>Interliniere (multiplu din marimea fontului).</summary>
    public const double Interlinie = 1.2;

    /// <summary>Familia de font a textului din aspectul semnăturii.</summary>
    public const string Familie = "Arial";

    /// <summary>Tipografia pentru un font + stil (aldin / cursiv).</summary>
    public static Typeface Typeface(string font, bool aldin, bool cursiv) =>
        new(new FontFamily(font),
            cursiv ? FontStyles.Italic : FontStyles.Normal,
            aldin ? FontWeights.Bold : FontWeights.Normal,
            FontStretches.Normal);

    /// <summary>Glyphurile fontului ales, cache: fișierul se parsează la primul acces (nu la fiecare măsurare).</summary>
    private static readonly ConcurrentDictionary<(string Font, bool Aldin, bool Cursiv), GlyphTypeface?> Fonturi = new();

    /// <summary>
    /// The result, including null when even the default font fails, is cached per font and style,
    /// so a failed lookup is not retried.
    /// </summary>
    private static GlyphTypeface? Glifuri(string font, bool aldin, bool cursiv) => Fonturi.GetOrAdd((font, aldin, cursiv), static k =>
        Typeface(k.Font, k.Aldin, k.Cursiv).TryGetGlyphTypeface(out GlyphTypeface g)
            ? g
            : Typeface(BazaFonturi.FontImplicit, k.Aldin, k.Cursiv).TryGetGlyphTypeface(out g)
                ? g
                : null);

    /// <summary>Lățimea textului - suma avansurilor glyphurilor fontului ales, scalată cu <paramref name="marime"/> (puncte).</summary>
    public static double Latime(string text, string font, double marime, bool aldin, bool cursiv)
    {
        GlyphTypeface? g = Glifuri(font, aldin, cursiv);
        // Without usable glyphs, each character is assumed half an em wide.
        if (g is null) return text.Length * marime * 0.5;
        double unitati = 0;
        foreach (char ch in text)
            unitati += g.CharacterToGlyphMap.TryGetValue(ch, out ushort gi) ? g.AdvanceWidths[gi] : 0.5; // caracterul n-are glyph → aproximare
        return unitati * marime;
    }

    /// <summary>Urcarea de la marginea de sus a unui rând până la linia de bază, în multipli de mărime de font.</summary>
    public static double Urcare(string font, bool aldin, bool cursiv) =>
        Glifuri(font, aldin, cursiv)?.Baseline ?? 0.9;

    /// <summary>Împarte textul pe rânduri: respectă <c>\n</c> ca sfârșit de paragraf (nu ca spațiu), sparge la
    /// cuvinte ca să încapă în <paramref name="latimeMaxima"/> și, dacă ultimul rând al paragrafului e tot prea lung,
    /// îl taie pe litere la limită; paragraful gol rămâne rând gol.</summary>
    public static List<string> Randuri(string text, string font, double marime, bool aldin, bool cursiv, double latimeMaxima)
    {
        List<string> randuri = [];
        foreach (string paragraf in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            if (paragraf.Length == 0)
            {
                randuri.Add("");
                continue;
            }
            string rand = "";
            foreach (string cuvant in Cuvinte(paragraf))
            {
                string test = rand + cuvant;
                // The first word of a line is always accepted even if it is too wide; that
                // overflow is then split by letters below. Trailing spaces are ignored when
                // measuring.
                if (rand.Length == 0 || Latime(test.TrimEnd(), font, marime, aldin, cursiv) <= latimeMaxima)
                {
                    rand = test;
                    continue;
                }
                randuri.Add(rand.TrimEnd());
                // The leading spaces of the word that starts a new line are dropped.
                rand = cuvant.TrimStart();
            }
            // ultimul rând depășește cadrul: îl tăiem pe litere
            while (rand.Length > 1 && Latime(rand.TrimEnd(), font, marime, aldin, cursiv) > latimeMaxima)
            {
                int taietura = rand.Length - 1;
                while (taietura > 1 && Latime(rand[..taietura], font, marime, aldin, cursiv) > latimeMaxima) taietura--;
                randuri.Add(rand[..taietura]);
                rand = rand[taietura..];
            }
            randuri.Add(rand.TrimEnd());
        }
        return randuri;
    }

    /// <summary>Împarte un paragraf în unități ce se lipesc fără spațiu: fiecare unitate are exact un spațiu la
    /// sfârșit, cu excepția ultimei (spațiile multiple rămân atașate de unitatea care le începe - nimic nu se pierde).</summary>
    private static IEnumerable<string> Cuvinte(string paragraf)
    {
        int i = 0;
        while (i < paragraf.Length)
        {
            int start = i;
            while (i < paragraf.Length && paragraf[i] != ' ') i++;
            while (i < paragraf.Length && paragraf[i] == ' ') i++;
            yield return paragraf[start..i];
        }
    }

    /// <summary>Rândurile textului aşezate pentru o adnotare de stil Casetă cu cadrul lat de
    /// <paramref name="latimeCadru"/> puncte, rândul i pe linia de bază i·interliniere+urcare.</summary>
    public static List<RandText> Caseta(Adnotare a, double latimeCadru)
    {
        double marime = a.MarimeFont;
        // At least 1 point, so a frame narrower than both margins still wraps to one-word lines
        // instead of dividing by nothing.
        double latimeText = Math.Max(1, latimeCadru - 2 * Margine);
        List<string> randuri = Randuri(a.Text, a.Font, marime, a.Aldin, a.Cursiv, latimeText);
        double interlinie = marime * Interlinie;
        double urcare = Urcare(a.Font, a.Aldin, a.Cursiv) * marime;
        // Half the leading left over after a 1.12·size line box. With Interlinie 1.2 it is
        // 0.04·size, pushing each baseline slightly down.
        double spatiuJos = (interlinie - marime * 1.12) / 2;
        List<RandText> aseazate = new(randuri.Count);
        for (int i = 0; i < randuri.Count; i++)
        {
            double latime = Latime(randuri[i], a.Font, marime, a.Aldin, a.Cursiv);
            double x = a.Aliniere switch
            {
                AliniereText.Centru => Margine + (latimeText - latime) / 2,
                AliniereText.Dreapta => Margine + latimeText - latime,
                _ => Margine
            };
            // Baseline measured from the top of the annotation: margin, then i full line pitches,
            // then the leading share and ascent.
            aseazate.Add(new RandText(randuri[i], x, Margine + i * interlinie + Math.Max(0, spatiuJos) + urcare, latime));
        }
        return aseazate;
    }

    /// <summary>Înălțimea minimă, în puncte, a unei adnotări Casetă cu cadrul lat de
    /// <paramref name="latimeCadru"/>: atâtea rânduri câte rezultă la lățimea ei.</summary>
    public static double InaltimeCaseta(Adnotare a, double latimeCadru)
    {
        int randuri = Randuri(a.Text, a.Font, a.MarimeFont, a.Aldin, a.Cursiv,
            Math.Max(1, latimeCadru - 2 * Margine)).Count;
        // An empty result still reserves one line, so the box never collapses to just its margins.
        return 2 * Margine + Math.Max(1, randuri) * a.MarimeFont * Interlinie;
    }

    /// <summary>Rândurile textului aşezate pentru o adnotare de stil Stampilă: fontul e mărit cât de mult
    /// încape textul în cadru; blocul rândurilor stă centrat vertical pe înălțime, fiecare rând centrat orizontal.
    /// Întoarce rândurile și mărimea fontului ales.</summary>
    public static (List<RandText> Randuri, double Marime) Stampila(Adnotare a, Size cadru)
    {
        // Unlike Randuri, only "\r\n" and "\n" split lines here. Each line is trimmed, and there
        // is no word wrapping: one stamp line per paragraph.
        List<string> blocs = [.. a.Text.Replace("\r\n", "\n").Split('\n').Select(static s => s.Trim())];
        if (blocs.Count == 0) blocs.Add("");
        double latimeText = Math.Max(1, cadru.Width - 2 * MargineStampila(cadru));
        double inaltimeText = Math.Max(1, cadru.Height - 2 * MargineStampila(cadru));
        double widestBlock = blocs.Max(b => Latime(b, a.Font, 1, a.Aldin, a.Cursiv));
        // Font size is the largest that fits both ways. Text is measured at size 1, so width
        // scales linearly. An all-empty text has zero width and only height limits it. Example:
        // latimeText 80, widest 40 units, gives 2; inaltimeText 30 with 5 lines gives 5; the
        // result is 2.
        double marime = Math.Min(widestBlock > 0 ? latimeText / widestBlock : double.MaxValue,
            inaltimeText / (blocs.Count * Interlinie));
        // Never below 1 point, even if the frame is smaller than the text; the lines may then
        // overflow the frame.
        marime = Math.Max(1, marime);
        double blockHeight = blocs.Count * marime * Interlinie;
        // Centring uses the whole frame height, not the inner height without margins, so top can
        // be negative when marime was clamped to 1.
        double top = (cadru.Height - blockHeight) / 2;
        double urcare = Urcare(a.Font, a.Aldin, a.Cursiv) * marime;
        double spatiuJos = (marime * Interlinie - marime * 1.12) / 2;
        List<RandText> randuri = [];
        for (int i = 0; i < blocs.Count; i++)
        {
            double latime = Latime(blocs[i], a.Font, marime, a.Aldin, a.Cursiv);
            randuri.Add(new RandText(blocs[i], (cadru.Width - latime) / 2, top + i * marime * Interlinie + spatiuJos + urcare, latime));
        }
        return (randuri, marime);
    }

    /// <summary>Marginea textului Stampila față de cadru, puncte: <c>max(4, 22% din latura mică a cadrului)</c>.</summary>
    public static double MargineStampila(Size cadru) => Math.Max(4, Math.Min(cadru.Width, cadru.Height) * 0.22);

    /// <summary>Dimensiunea minimă a unei adnotări Stampila care ține textul la <paramref name="marimeFont"/>:
    /// înălțimea cât să încapă toate rândurile, iar lățimea cadrului să mai aibă <see cref="MargineStampila"/>
    /// pe orizontală.</summary>
    public static Size MarimeStampila(Adnotare a, double marimeFont)
    {
        List<string> blocs = [.. a.Text.Replace("\r\n", "\n").Split('\n').Select(static s => s.Trim())];
        double widestBlock = blocs.Max(b => Latime(b, a.Font, marimeFont, a.Aldin, a.Cursiv));
        double textH = blocs.Count * marimeFont * Interlinie;
        // Height so the vertical stamp margin fits: text takes 56% of the height, leaving 22%
        // above and below, matching MargineStampila when the height is the smaller side. For
        // example, textH = 28 gives h = 50 and a margin of 11 on each side. The +8 keeps the
        // 4-point minimum margin when the text is short.
        double h = Math.Max(textH + 8, textH / 0.56);
        // Width uses the same 22% of h as the margin on each side, plus 4 points. Example:
        // widestBlock = 100, h = 50 gives w = 100 + 22 + 4 = 126.
        double w = widestBlock + 2 * Math.Max(4, 0.22 * h) + 4;   // = textW + 2·marginea pe orizontală
        return new Size(w, h);
    }
}
