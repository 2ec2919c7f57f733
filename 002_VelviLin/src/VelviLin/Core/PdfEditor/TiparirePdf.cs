using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using VelviLin.Core.PdfEditor.Motor;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Tipărirea pe imprimante de sistem: intervalul de pagini tipărite, alegerea
/// mărimii (implicit fiind micșorarea până la zona imprimabilă, fără mărire),
/// plasarea determinată și conducerea tipăririi.
/// </summary>
public static class TiparirePdf
{
    // indici pentru GetDeviceCaps
    private const int HORZRES = 8, VERTRES = 10, LOGPIXELSX = 88, LOGPIXELSY = 90;
    private const int PHYSICALWIDTH = 110, PHYSICALHEIGHT = 111, PHYSICALOFFSETX = 112, PHYSICALOFFSETY = 113;

    /// <summary>
    /// Device capabilities are read straight from the printer HDC because they give the physical
    /// paper and offsets in device pixels.
    /// </summary>
    [DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    /// <summary>
    /// Intervalul paginilor: numere izolate și intervale (ex. „1-3, 7“), 1 fiind
    /// prima pagină. Valoare absentă la text greșit sau pagină inexistentă.
    /// </summary>
    public static List<int>? IntervalPagini(string text, int numarPagini)
    {
        var pagini = new List<int>();
        foreach (string bucata in text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string[] parti = bucata.Split('-', StringSplitOptions.TrimEntries);
            if (parti.Length == 1)
            {
                // Any single bad token rejects the whole list instead of skipping it.
                if (!int.TryParse(parti[0], out int o) || o < 1 || o > numarPagini) return null;
                pagini.Add(o - 1);
            }
            else if (parti.Length == 2)
            {
                // An empty side of a range stands for the first or last page: "-3" means 1–3, "5-"
                // means 5 to the end.
                int de = 1, pana = numarPagini;
                if ((parti[0].Length > 0 && !int.TryParse(parti[0], out de))
                    || (parti[1].Length > 0 && !int.TryParse(parti[1], out pana))
                    || de < 1 || pana > numarPagini || de > pana) return null;
                // Indices become zero-based; duplicates and overlaps are kept, so "1,1" prints
                // page one twice.
                for (int o = de; o <= pana; o++) pagini.Add(o - 1);
            }
            else return null;
        }
        // Input with only separators gives an empty list and is treated as invalid.
        return pagini.Count > 0 ? pagini : null;
    }

    /// <summary>
    /// Suprafața unde se desenează pagina: origine în colțul zonei imprimabile
    /// și dimensiuni în pixeli de imprimantă. Când pagina e micșorată sau la
    /// încadrarea automată, ea e centrată în zona imprimabilă; altfel e centrată
    /// pe hârtie, originea fiind socotită din colțul hârtiei.
    /// </summary>
    public static Rect Plasare(Size paginaPuncte, double dpiX, double dpiY, Size zonaImprimabila,
                               Size hartie, Point decalajZona, MarimeTiparire mod)
    {
        // Page size is converted from points to printer pixels; at 600 dpi an A4 width of 595 pt
        // is about 4958 px.
        double lPag = paginaPuncte.Width * dpiX / 72.0, hPag = paginaPuncte.Height * dpiY / 72.0;
        // The smaller ratio fits the whole page inside the printable area without distortion.
        double potrivire = Math.Min(zonaImprimabila.Width / lPag, zonaImprimabila.Height / hPag);
        double factor = mod switch
        {
            MarimeTiparire.Potrivire => potrivire,
            MarimeTiparire.MarimeReala => 1.0,
            _ => Math.Min(1.0, potrivire)
        };
        double lDes = lPag * factor, hDes = hPag * factor;
        // The paper-centred branch subtracts the printable-area offset because drawing coordinates
        // start at the printable corner, not the paper edge.
        return mod == MarimeTiparire.Potrivire || factor < 1.0
            ? new Rect((zonaImprimabila.Width - lDes) / 2, (zonaImprimabila.Height - hDes) / 2, lDes, hDes)
            : new Rect((hartie.Width - lDes) / 2 - decalajZona.X, (hartie.Height - hDes) / 2 - decalajZona.Y, lDes, hDes);
    }

    /// <summary>
    /// Tipărește documentul pe imprimanta aleasă (setările au fost alese de
    /// caseta de dialog a sistemului); orientarea, dacă e bifată, pe fiecare
    /// foaie urmează pagina desenată.
    /// </summary>
    public static void Tipareste(DocumentPdfium document, IReadOnlyList<int> pagini,
                                 PrinterSettings setari, MarimeTiparire mod, bool orientareAutomata, string numeDocument)
    {
        // With no pages the handlers would index an empty list, so printing is skipped.
        if (pagini.Count == 0) return;
        using var imprimare = new PrintDocument { PrinterSettings = setari, DocumentName = numeDocument };
        int urmatoarea = 0;
        imprimare.QueryPageSettings += (_, e) =>
        {
            // QueryPageSettings fires before each PrintPage, so urmatoarea still points at the
            // page about to be printed.
            if (orientareAutomata && urmatoarea < pagini.Count)
            {
                var p = document.MarimePagina(pagini[urmatoarea]);
                e.PageSettings.Landscape = p.Width > p.Height;
            }
        };
        imprimare.PrintPage += (_, e) =>
        {
            int indice = pagini[urmatoarea];
            // The HDC must be released before the handler returns, even if drawing throws; GDI+
            // calls on this Graphics are not valid while it is held.
            IntPtr hdc = e.Graphics!.GetHdc();
            try
            {
                var zona = new Size(GetDeviceCaps(hdc, HORZRES), GetDeviceCaps(hdc, VERTRES));
                var hartie = new Size(GetDeviceCaps(hdc, PHYSICALWIDTH), GetDeviceCaps(hdc, PHYSICALHEIGHT));
                var decalaj = new Point(GetDeviceCaps(hdc, PHYSICALOFFSETX), GetDeviceCaps(hdc, PHYSICALOFFSETY));
                var plasat = Plasare(document.MarimePagina(indice), GetDeviceCaps(hdc, LOGPIXELSX), GetDeviceCaps(hdc, LOGPIXELSY), zona, hartie, decalaj, mod);
                document.DeseneazaPeContext(indice, hdc, (int)Math.Round(plasat.X), (int)Math.Round(plasat.Y), (int)Math.Round(plasat.Width), (int)Math.Round(plasat.Height));
            }
            finally { e.Graphics.ReleaseHdc(hdc); }
            // The counter advances only after the page is drawn, which keeps QueryPageSettings and
            // PrintPage in step.
            e.HasMorePages = ++urmatoarea < pagini.Count;
        };
        imprimare.Print();
    }
}
