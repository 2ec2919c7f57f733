namespace VelviLin.Core.PdfEditor;

using System.Linq;
using System.Windows;

/// <summary>Așezarea paginilor într-un vizualizator derulabil cu zoom — toată matematica
/// geometrică, fără nicio dependență de interfață.</summary>
/// <remarks>
/// Fiecare pagină e un dreptunghi în unități independente de dispozitiv: lățime <c>Width ×
/// Scara(zoom)</c>. Coordonata y crește în jos.
/// Paginile se pun unele sub altele în ordine, cu <see cref="Spatiu"/> între ele și
/// <see cref="Margine"/> sus și jos, și stau centrate orizontal într-o bandă. Lățimea benzii e cea
/// mai lată pagină la zoomul curent plus margini, dar niciodată mai mică decât lățimea vizibilă.
/// • <see cref="Vizibile"/> — paginile a căror fâșie intersectează viewport-ul vertical.
/// • <see cref="ZoomLatime"/> / <see cref="ZoomPagina"/> — zoomul potrivit cu viewport-ul, limitat
/// prin <see cref="Limiteaza"/>.
/// • <see cref="TreaptaUrmatoare"/> / <see cref="TreaptaAnterioara"/> — pașii de zoom pe
/// <see cref="Trepte"/>.
/// </remarks>
public sealed class AsezarePagini
{
    /// <summary>Spațiul dintre două pagini alăturate, în unitățile suprafeței.</summary>
    public const double Spatiu = 12;

    /// <summary>Marginea dinaintea primei pagini și de după ultima, precum și cea laterală a benzii.</summary>
    public const double Margine = 16;

    /// <summary>Zoomul minim permis.</summary>
    public const double ZoomMinim = 0.1;

    /// <summary>Zoomul maxim permis.</summary>
    public const double ZoomMaxim = 16;

    /// <summary>
    /// Zoom steps in ascending order; the step lookups rely on this, and the first and last match
    /// ZoomMinim and ZoomMaxim.
    /// </summary>
    public static readonly double[] Trepte =
    {
        0.10, 0.25, 0.33, 0.50, 0.67, 0.75, 1.00, 1.25, 1.50, 2, 3, 4, 6, 8, 12, 16
    };

    /// <summary>Unități ale suprafeței per punct PDF la zoomul dat (96 / 72 la 100%).</summary>
    public static double Scara(double zoom) => zoom * 96d / 72;

    /// <summary>Așezarea paginilor — fâșiile și banda totală, la zoomul și viewport-ul date.</summary>
    /// <param name="marimi">Mărimile paginilor la zoom 1, în puncte.</param>
    /// <param name="latimeVizibila">Lățimea vizibilă, în unitățile suprafeței — banda nu e mai
    /// îngustă de atât.</param>
    public AsezarePagini(IReadOnlyList<Size> marimi, double zoom, double latimeVizibila)
    {
        double scara = Scara(zoom);
        // Only the widest page sets the band; an empty list gives 0, so the band falls back to the
        // margins or the visible width.
        double latimeCeaMaiMare = marimi.Count == 0 ? 0 : marimi.Max(d => d.Width) * scara;
        // Example: widest page 595 pt at zoom 1 is about 793.3 wide; plus 32 of margins gives
        // 825.3, unless the viewport is wider.
        LatimeTotala = Math.Max(latimeCeaMaiMare + 2 * Margine, latimeVizibila);

        var pagini = new Rect[marimi.Count];
        double y = Margine;
        for (int i = 0; i < marimi.Count; i++)
        {
            double latime = marimi[i].Width * scara;
            double inaltime = marimi[i].Height * scara;
            // Each page is centred in the band, so narrower pages get equal empty space on both
            // sides.
            pagini[i] = new Rect((LatimeTotala - latime) / 2, y, latime, inaltime);
            y += inaltime + Spatiu;
        }
        Pagini = pagini;
        // The last page adds a gap, which is taken off again and replaced by the bottom margin;
        // with no pages the height stays 0.
        InaltimeTotala = marimi.Count == 0 ? 0 : y - Spatiu + Margine;
    }

    /// <summary>Dreptunghiul fiecărei pagini, în unitățile suprafeței, cu originea în colțul
    /// stânga-sus al suprafeței.</summary>
    public IReadOnlyList<Rect> Pagini { get; }

    /// <summary>Lățimea totală a benzii; cel puțin lățimea vizibilă.</summary>
    public double LatimeTotala { get; }

    /// <summary>Înălțimea totală a suprafeței, în unitățile ei.</summary>
    public double InaltimeTotala { get; }

    /// <summary>Indexul paginii la <c>y</c> absolut; -1 dacă nu sunt pagini.</summary>
    /// <remarks>
    /// Jumătatea de <c>Spatiu</c> de deasupra unei pagini se socotește la pagina respectivă.
    /// </remarks>
    public int PaginaLa(double y)
    {
        if (Pagini.Count == 0) return -1;
        // Căutare binară — paginile sunt ordonate de sus în jos.
        int sus = 0, jos = Pagini.Count - 1;
        // The search keeps the last page whose top, less half a gap, is at or above y; a y above
        // the first page still gives page 0.
        while (sus < jos)
        {
            // Rounding up keeps the loop moving when sus and jos are adjacent, because sus =
            // mijloc always moves forward.
            int mijloc = (sus + jos + 1) / 2;
            if (Pagini[mijloc].Top - Spatiu / 2 <= y) sus = mijloc;
            else jos = mijloc - 1;
        }
        return sus;
    }

    /// <summary>Indicii paginilor ale căror fâșii intersectează intervalul vertical dat — singurele
    /// care trebuie redate.</summary>
    public IEnumerable<int> Vizibile(double sus, double jos)
    {
        if (Pagini.Count == 0) yield break;
        // The scan starts at the page under the top edge, and the bottom-edge check in the loop
        // drops it if y fell in the gap below it.
        for (int i = Math.Max(0, PaginaLa(sus)); i < Pagini.Count; i++)
        {
            // Pages are stacked downward, so once one starts below the viewport no later page can
            // be visible.
            if (Pagini[i].Top > jos) yield break;          // sub viewport — nimic mai departe nu e vizibil.
            if (Pagini[i].Bottom < sus) continue;          // deasupra viewport-ului — sărită.
            yield return i;
        }
    }

    /// <summary>Zoomul potrivit cu lățimea viewport-ului; pagina cea mai lată e referința.</summary>
    public static double ZoomLatime(IReadOnlyList<Size> marimi, double latimeVizibila)
    {
        // With no pages, 595 pt is the width used as the reference.
        double plafon = marimi.Count == 0 ? 595 : marimi.Max(d => d.Width);  // lățimea A4 fără pagini.
        // Example: a viewport 825.3 wide, less 32, over 595 pt and over 96/72 gives zoom 1.0.
        return Limiteaza((latimeVizibila - 2 * Margine) / plafon / Scara(1));
    }

    /// <summary>Zoomul la care o pagină întreagă încape în viewport.</summary>
    public static double ZoomPagina(Size pagina, double latimeVizibila, double inaltimeVizibila) =>
        Limiteaza(Math.Min((latimeVizibila - 2 * Margine) / pagina.Width,
                            (inaltimeVizibila - 2 * Margine) / pagina.Height) / Scara(1));

    /// <summary>Zoomul adus între <see cref="ZoomMinim"/> și <see cref="ZoomMaxim"/>.</summary>
    /// <remarks>
    /// O valoare infinită sau NaN (de exemplu dintr-o împărțire la o pagină de mărime zero) dă 100%.
    /// </remarks>
    public static double Limiteaza(double zoom)
    {
        // A zero-size page or an empty viewport can produce an infinite value or NaN; this returns
        // 100% instead of clamping.
        if (!double.IsFinite(zoom)) return 1;
        return Math.Clamp(zoom, ZoomMinim, ZoomMaxim);
    }

    /// <summary>Treapta următoare în sus de la zoomul dat; <see cref="ZoomMaxim"/> dacă nu mai e.</summary>
    public static double TreaptaUrmatoare(double zoom) =>
        Trepte.FirstOrDefault(d => d > zoom + 1e-6, ZoomMaxim);

    /// <summary>Treapta următoare în jos de la zoomul dat; <see cref="ZoomMinim"/> dacă nu mai e.</summary>
    public static double TreaptaAnterioara(double zoom) =>
        Trepte.LastOrDefault(d => d < zoom - 1e-6, ZoomMinim);
}
