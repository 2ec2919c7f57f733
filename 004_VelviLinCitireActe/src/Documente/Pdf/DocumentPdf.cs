using System.Runtime.InteropServices;
using System.Security.Cryptography;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.Documente.Pdf;

/// <summary>
/// PDF-ul deschis prin PDFium. Octeții stau într-un buffer nativ unmanaged (nu un
/// <c>byte[]</c> mutat de GC), cu hash-ul SHA-256 calculat o dată la deschidere; bufferul se
/// zeroizează la <see cref="Dispose"/>.
/// </summary>
public sealed class DocumentPdf : IDisposable
{
    /// <summary>
    /// Acoperirea minimă a paginii de către imaginea principală pentru ca pagina să fie
    /// tratată ca o scanare și extrasă direct, fără randare.
    /// </summary>
    public const double AcoperireScanare = 0.85;
    private const double AcoperireNeglijabila = 0.02;

    private nint _buffer;
    private readonly int _lungime;
    private nint _document;

    /// <summary>Numărul paginilor documentului.</summary>
    public int NumarPagini { get; }

    /// <summary>
    /// SHA-256 (cu minuscule) al conținutului PDF brut din care se citește documentul.
    /// </summary>
    public string Sha256 { get; }

    private DocumentPdf(nint buffer, int lungime, nint document, int pagini, string sha)
    {
        _buffer = buffer;
        _lungime = lungime;
        _document = document;
        NumarPagini = pagini;
        Sha256 = sha;
    }

    /// <summary>
    /// Deschide un PDF din octeți. Conținutul se copiază într-un buffer nativ propriu, separat, care
    /// trebuie să rămână valid cât timp PDFium citește — de aici zeroizarea la <see cref="Dispose"/>.
    /// </summary>
    public static unsafe DocumentPdf Deschide(ReadOnlySpan<byte> pdf)
    {
        var hash = Convert.ToHexStringLower(SHA256.HashData(pdf)); // captat o dată, înainte de orice copie suplimentară
        // Baza PDFium e nativ single-threaded (arena globală, cache-ul de font,
        // FPDF_*/FPDFText_* interzic explicit apelurile concurente) — toate
        // chemările spre el de mai jos stau sub aceeași poartă.
        lock (PdfiumNativ.Poarta)
        {
            PdfiumNativ.AsiguraInitializarea();
            // At least one byte is allocated, so an empty input still gets a real native buffer
            // that is handed over, zeroed and freed like any other.
            var buffer = Marshal.AllocHGlobal(Math.Max(1, pdf.Length));
            pdf.CopyTo(new Span<byte>((void*)buffer, pdf.Length));
            // The document is loaded straight from this buffer without copying it, so the buffer
            // must stay allocated until FPDF_CloseDocument in Dispose.
            var document = PdfiumNativ.FPDF_LoadMemDocument64(buffer, (nuint)pdf.Length, null);
            if (document == nint.Zero)
            {
                // The error code is read first, before anything else touches PDFium and could
                // overwrite it.
                var cod = PdfiumNativ.FPDF_GetLastError();
                // On failure the copy is wiped and freed here, because no instance exists to do it
                // in Dispose.
                Zeroizeaza(buffer, pdf.Length);
                Marshal.FreeHGlobal(buffer);
                var motiv = cod switch
                {
                    PdfiumNativ.ErrFormat => "Fișierul nu este un PDF valid sau este deteriorat.",
                    PdfiumNativ.ErrPassword => "PDF-ul este protejat cu parolă.",
                    PdfiumNativ.ErrSecurity => "PDF-ul folosește o protecție nesuportată.",
                    _ => $"PDF-ul nu a putut fi deschis (cod PDFium {cod}).",
                };
                throw new DocumentPdfInvalidException(motiv);
            }
            return new DocumentPdf(buffer, pdf.Length, document, PdfiumNativ.FPDF_GetPageCount(document), hash);
        }
    }

    /// <summary>Deschide un PDF de pe disc.</summary>
    public static DocumentPdf Deschide(string cale) => Deschide(File.ReadAllBytes(cale));

    /// <summary>
    /// O pagină la indexul ei (0-based), cu sursa raster-ului
    /// (<see cref="SursaRaster"/>). O scanare care acoperă pagina se citește direct
    /// din imaginea incorporată; altfel pagina se randează întreagă.
    /// </summary>
    /// <param name="index">Index 0-based; o eroare pentru index în afara documentului.</param>
    /// <param name="dpiRandare">Rezoluția randării când pagina nu are imagini cu dpi
    /// cunoscut (nu alterează raster-ul imaginilor extrase direct).</param>
    /// <exception cref="ArgumentOutOfRangeException">Index în afara documentului.</exception>
    /// <exception cref="DocumentPdfInvalidException">Pagina nu poate fi încărcată.</exception>
    public PaginaSursa CitestePagina(int index, double dpiRandare = 300)
    {
        // The uint cast also rejects negative indexes in the same comparison: -1 becomes
        // 4294967295, which is never below the page count.
        if ((uint)index >= (uint)NumarPagini)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        lock (PdfiumNativ.Poarta)
        {
            // This check sits inside the lock, so a concurrent Dispose cannot close the document
            // between the check and FPDF_LoadPage.
            ObjectDisposedException.ThrowIf(_document == nint.Zero, this);
            var pagina = PdfiumNativ.FPDF_LoadPage(_document, index);
            if (pagina == nint.Zero)
            {
                throw new DocumentPdfInvalidException($"Pagina {index + 1} nu poate fi încărcată.");
            }
            try
            {
                var g = GeometriePagina.Citeste(pagina);
                var imagini = Imagini(pagina, g);
                // The character count is taken before the decision and reported with either
                // source, so native text never changes which path is used.
                var caractere = NumaraCaractere(pagina);
                // O imagine care acoperă aproape toată pagina ține decizia —
                // chiar dacă textul nativ e prezent.
                var principala = imagini.OrderByDescending(i => i.Info.Acoperire).FirstOrDefault();
                // Direct extraction needs all of these: the largest image is axis-aligned, covers
                // at least 85% of the page, every other image covers under 2%, and the extracted
                // bitmap has the exact pixel size. If any of them fails, the page is rendered
                // instead.
                if (principala is not null && principala.Info.AliniataLaAxe
                    && principala.Info.Acoperire >= AcoperireScanare
                    && imagini.Where(i => !ReferenceEquals(i, principala)).All(i => i.Info.Acoperire < AcoperireNeglijabila)
                    && ExtrageNativ(principala) is { } extrasa)
                {
                    return new PaginaSursa(index, extrasa,
                        SursaRaster.ImagineIncorporata, g.LatimeAfisata, g.InaltimeAfisata, caractere);
                }
                // Altfel pagina se randează întreagă, la rezoluția scanărilor
                // incorporate dominante.
                double[] dpis = imagini
                    .Where(i => i.Info.Acoperire >= 0.05 && i.Info.DpiEfectiv > 0)
                    .Select(i => i.Info.DpiEfectiv)
                    .DefaultIfEmpty(dpiRandare)
                    .ToArray();
                // The page is rendered at the highest dpi among images covering at least 5% of it.
                // With no such image, dpiRandare is used.
                var redare = dpis.Max();
                // Example: a 200 dpi scan renders at 200; a 72 dpi image is raised to 150; a 1200
                // dpi image is capped at 600.
                redare = Math.Clamp(redare, 150, 600);
                return new PaginaSursa(index, Randeaza(pagina, g, redare), SursaRaster.Randare,
                    g.LatimeAfisata, g.InaltimeAfisata, caractere);
            }
            finally
            {
                // The page is closed even when extraction or rendering throws. The returned raster
                // already holds its own pixel copy at this point.
                PdfiumNativ.FPDF_ClosePage(pagina);
            }
        }
    }

    /// <summary>
    /// Randează complet o pagină (alb + imaginile + textul) la dpi-ul cerut,
    /// doar fracțiunea ei de sus.
    /// </summary>
    public Raster RandeazaPagina(int index, double dpi, double fractieSus = 1.0)
    {
        if ((uint)index >= (uint)NumarPagini)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        lock (PdfiumNativ.Poarta)
        {
            ObjectDisposedException.ThrowIf(_document == nint.Zero, this);
            var pagina = PdfiumNativ.FPDF_LoadPage(_document, index);
            if (pagina == nint.Zero)
            {
                throw new DocumentPdfInvalidException($"Pagina {index + 1} nu poate fi încărcată.");
            }
            try
            {
                return Randeaza(pagina, GeometriePagina.Citeste(pagina), dpi, fractieSus);
            }
            finally
            {
                PdfiumNativ.FPDF_ClosePage(pagina);
            }
        }
    }

    /// <summary>
    /// Imaginile incorporate ale unei pagini — doar metadate (filtre, bpp,
    /// pixeli, dpi efectiv la scalarea din matrice, acoperire) pentru
    /// diagnostic; nicio decodare a pixelilor.
    /// </summary>
    public IReadOnlyList<ImagineIncorporata> ImaginiPagina(int index)
    {
        if ((uint)index >= (uint)NumarPagini)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        lock (PdfiumNativ.Poarta)
        {
            ObjectDisposedException.ThrowIf(_document == nint.Zero, this);
            var pagina = PdfiumNativ.FPDF_LoadPage(_document, index);
            if (pagina == nint.Zero)
            {
                throw new DocumentPdfInvalidException($"Pagina {index + 1} nu poate fi încărcată.");
            }
            try
            {
                return Imagini(pagina, GeometriePagina.Citeste(pagina)).Select(i => i.Info).ToList();
            }
            finally
            {
                PdfiumNativ.FPDF_ClosePage(pagina);
            }
        }
    }

    private static List<ImagineAsezata> Imagini(nint pagina, GeometriePagina g)
    {
        var rezultat = new List<ImagineAsezata>();
        // Math.Max(1, …) keeps a zero-sized page from dividing by zero; coverage then comes out as
        // 0.
        var suprafataPagina = Math.Max(1, g.LatimeAfisata * g.InaltimeAfisata);
        FsMatrix m = default;
        var total = PdfiumNativ.FPDFPage_CountObjects(pagina);
        for (var i = 0; i < total; i++)
        {
            var obiect = PdfiumNativ.FPDFPage_GetObject(pagina, i);
            if (obiect == nint.Zero || PdfiumNativ.FPDFPageObj_GetType(obiect) != PdfiumNativ.ObjImage)
            {
                continue;
            }
            if (PdfiumNativ.FPDFImageObj_GetImagePixelSize(obiect, out var latimePx, out var inaltimePx) == 0
                || latimePx == 0 || inaltimePx == 0)
            {
                continue;
            }
            if (PdfiumNativ.FPDFPageObj_GetMatrix(obiect, out m) == 0)
            {
                continue;
            }
            // colțurile pătratului unitar al imaginii, transformate de propria matrice
            var (x0, y0) = Afisat(0, 1);
            var (x1, y1) = Afisat(1, 1);
            var (x2, y2) = Afisat(0, 0);
            var (x3, y3) = Afisat(1, 0);
            var ax = x1 - x0;
            var ay = y1 - y0;
            var bx = x2 - x0;
            var by = y2 - y0;
            var cutieX0 = Math.Min(Math.Min(x0, x1), Math.Min(x2, x3));
            var cutieX1 = Math.Max(Math.Max(x0, x1), Math.Max(x2, x3));
            var cutieY0 = Math.Min(Math.Min(y0, y1), Math.Min(y2, y3));
            var cutieY1 = Math.Max(Math.Max(y0, y1), Math.Max(y2, y3));
            // Doar partea care chiar cade pe pagină contează pentru acoperire.
            var px0 = Math.Max(0, cutieX0);
            var py0 = Math.Max(0, cutieY0);
            var px1 = Math.Min(g.LatimeAfisata, cutieX1);
            var py1 = Math.Min(g.InaltimeAfisata, cutieY1);
            var acoperire = px1 > px0 && py1 > py0 ? (px1 - px0) * (py1 - py0) / suprafataPagina : 0;
            // aliniată dacă laturile imaginii cad pe axele paginii, eventual
            // rotite cu un sfert de tură — atunci decuparea e directă, fără interpolare
            var aliniata = (Math.Abs(ay) <= 0.01 * Math.Abs(ax) && Math.Abs(bx) <= 0.01 * Math.Abs(by))
                || (Math.Abs(ax) <= 0.01 * Math.Abs(ay) && Math.Abs(by) <= 0.01 * Math.Abs(bx));
            // transpusă dacă liniile imaginii cad pe verticala paginii
            var transpusa = Math.Abs(ax) <= 0.01 * Math.Abs(ay) && Math.Abs(by) <= 0.01 * Math.Abs(bx);
            // For a transposed image, the stored height runs across the page, so the pixel counts
            // are swapped to match the displayed axes.
            var latimeExtras = (int)(transpusa ? inaltimePx : latimePx);
            var inaltimeExtras = (int)(transpusa ? latimePx : inaltimePx);
            // dpi pe fiecare axă, din întinderea afișată a imaginii
            var intindereX = Math.Max(
                Math.Max(x0, x1), Math.Max(x2, x3)) - Math.Min(Math.Min(x0, x1), Math.Min(x2, x3));
            var intindereY = Math.Max(
                Math.Max(y0, y1), Math.Max(y2, y3)) - Math.Min(Math.Min(y0, y1), Math.Min(y2, y3));
            // Example: 2550 px spread over 612 pt (8.5 in) gives 300 dpi. The 72 converts points
            // to inches.
            var dpiX = intindereX > 0 ? latimeExtras / (intindereX / 72.0) : 0;
            var dpiY = intindereY > 0 ? inaltimeExtras / (intindereY / 72.0) : 0;
            // oglindirile urmează semnele laturilor transformate
            var oglindaX = transpusa ? bx < 0 : ax < 0;
            var oglindaY = transpusa ? ay < 0 : by < 0;
            var bitsPerPixel = PdfiumNativ.FPDFImageObj_GetImageMetadata(obiect, pagina, out var metadate) != 0
                ? (int)metadate.BitsPerPixel
                : 0;
            var info = new ImagineIncorporata(
                (int)latimePx, (int)inaltimePx, Filtre(obiect), bitsPerPixel,
                Math.Min(dpiX, dpiY), acoperire, aliniata);
            rezultat.Add(new ImagineAsezata(obiect, info, transpusa, oglindaX, oglindaY));
        }
        return rezultat;

        (double X, double Y) Afisat(double ux, double uy) =>
            g.Afisat(m.A * ux + m.C * uy + m.E, m.B * ux + m.D * uy + m.F);
    }

    /// <summary>
    /// Numele filtrelor imaginii, în ordinea din PDF.
    /// </summary>
    private static IReadOnlyList<string> Filtre(nint obj)
    {
        var numar = PdfiumNativ.FPDFImageObj_GetImageFilterCount(obj);
        var lista = new List<string>(numar);
        for (var i = 0; i < numar; i++)
        {
            var lungime = PdfiumNativ.FPDFImageObj_GetImageFilter(obj, i, null, 0);
            if (lungime == 0)
            {
                continue;
            }
            var buffer = new byte[lungime];
            PdfiumNativ.FPDFImageObj_GetImageFilter(obj, i, buffer, lungime);
            // The reported length includes a terminating NUL, hence the -1. A length of 0 is
            // skipped above, so this never goes negative.
            lista.Add(System.Text.Encoding.ASCII.GetString(buffer, 0, (int)lungime - 1));
        }
        return lista;
    }

    private static int NumaraCaractere(nint pagina)
    {
        var tp = PdfiumNativ.FPDFText_LoadPage(pagina);
        if (tp == nint.Zero)
        {
            return 0;
        }
        try
        {
            return Math.Max(0, PdfiumNativ.FPDFText_CountChars(tp));
        }
        finally
        {
            PdfiumNativ.FPDFText_ClosePage(tp);
        }
    }

    /// <summary>
    /// Imaginea incorporată, extrasă direct din obiectul ei: bitmap-ul PDFium se
    /// păstrează doar dacă are exact dimensiunile în pixeli ale imaginii, apoi se
    /// orientează după matricea de pe pagină; altfel <c>null</c>.
    /// </summary>
    private static Raster? ExtrageNativ(ImagineAsezata img)
    {
        var bitmap = PdfiumNativ.FPDFImageObj_GetBitmap(img.Obiect);
        if (bitmap == nint.Zero)
        {
            return null;
        }
        try
        {
            using var bruta = DinBitmap(bitmap, img.Info.DpiEfectiv);
            // A bitmap whose size differs from the image's pixel size is rejected, and the caller
            // then falls back to rendering.
            if (bruta is null || bruta.Latime != img.Info.LatimePx || bruta.Inaltime != img.Info.InaltimePx)
            {
                return null;
            }
            return Orienteaza(bruta, img.Transpusa, img.OglindaX, img.OglindaY,
                img.Info.DpiEfectiv);
        }
        finally
        {
            PdfiumNativ.FPDFBitmap_Destroy(bitmap);
        }
    }

    /// <summary>
    /// Randează în memorie regiunea de sus a paginii (de la 0 până la fracția cerută).
    /// </summary>
    private static Raster Randeaza(nint pagina, GeometriePagina g, double dpi, double fractieSus = 1.0)
    {
        // Example: 612 pt at 300 dpi gives 2550 px. Math.Max keeps degenerate pages at least 1 px.
        var latime = Math.Max(1, (int)Math.Round(g.LatimeAfisata / 72.0 * dpi));
        var inaltimeTotala = Math.Max(1, (int)Math.Round(g.InaltimeAfisata / 72.0 * dpi));
        // Example: 3300 rows with fractieSus 0.5 gives 1650. The clamp keeps at least one row and
        // never exceeds the full height.
        var inaltimeRegiune = Math.Clamp((int)Math.Round(inaltimeTotala * fractieSus), 1, inaltimeTotala);

        var bitmap = PdfiumNativ.FPDFBitmap_Create(latime, inaltimeRegiune, 0);
        if (bitmap == nint.Zero)
        {
            throw new OutOfMemoryException($"Nu se poate aloca o imagine de {latime}×{inaltimeRegiune} pentru randare.");
        }
        try
        {
            // The bitmap is filled with white first, so transparent or empty page areas come out
            // white rather than as the bitmap's initial contents.
            PdfiumNativ.FPDFBitmap_FillRect(bitmap, 0, 0, latime, inaltimeRegiune, uint.MaxValue);
            PdfiumNativ.FPDF_RenderPageBitmap(
                bitmap, pagina, 0, 0, latime, inaltimeTotala, 0,
                PdfiumNativ.RenderAnnotate);
            return DinBitmap(bitmap, dpi)
                ?? throw new InvalidOperationException("Format de imagine PDFium necunoscut.");
        }
        finally
        {
            PdfiumNativ.FPDFBitmap_Destroy(bitmap);
        }
    }

    /// <summary>Bitmap PDFium (gri, BGR sau BGRx/BGRA, cu al patrulea octet ignorat) →
    /// rastrul intern, gri sau RGB.</summary>
    private static unsafe Raster? DinBitmap(nint bitmap, double dpi)
    {
        var format = PdfiumNativ.FPDFBitmap_GetFormat(bitmap);
        var latime = PdfiumNativ.FPDFBitmap_GetWidth(bitmap);
        var inaltime = PdfiumNativ.FPDFBitmap_GetHeight(bitmap);
        var linie = PdfiumNativ.FPDFBitmap_GetStride(bitmap);
        var baza = (byte*)PdfiumNativ.FPDFBitmap_GetBuffer(bitmap);
        if (latime <= 0 || inaltime <= 0 || baza == null)
        {
            return null;
        }
        var canaleSursa = format switch
        {
            PdfiumNativ.BitmapGray => 1,
            PdfiumNativ.BitmapBgr => 3,
            PdfiumNativ.BitmapBgrAlfa or PdfiumNativ.BitmapBgrx => 4,
            _ => 0,
        };
        if (canaleSursa == 0)
        {
            return null;
        }

        var raster = new Raster(latime, inaltime, canaleSursa == 1 ? 1 : 3, dpi);
        var px = raster.Pixeli;
        for (var rand = 0; rand < inaltime; rand++)
        {
            // The long cast keeps row × stride from overflowing int on very large bitmaps.
            var src = baza + (long)rand * linie;
            var dst = rand * raster.Pas;
            if (canaleSursa == 1)
            {
                new ReadOnlySpan<byte>(src, latime).CopyTo(px.Slice(dst, latime));
                continue;
            }
            for (var col = 0; col < latime; col++)
            {
                var sp = src + col * canaleSursa;
                var dp = dst + col * 3;
                // PDFium stores pixels as BGR(x); the bytes are swapped into RGB order, and any
                // fourth byte is dropped.
                px[dp] = sp[2];
                px[dp + 1] = sp[1];
                px[dp + 2] = sp[0];
            }
        }
        return raster;
    }

    /// <summary>O imagine aliniată cu axele, față de ordinea liniilor ei reale.</summary>
    private static Raster Orienteaza(
        Raster s,
        bool transpusa,
        bool oglindaX,
        bool oglindaY,
        double dpi)
    {
        var latime = transpusa ? s.Inaltime : s.Latime;
        var inaltime = transpusa ? s.Latime : s.Inaltime;
        var canale = s.Canale;
        var d = new Raster(latime, inaltime, canale, dpi);
        var src = s.Pixeli;
        var dst = d.Pixeli;
        for (var r = 0; r < inaltime; r++)
        {
            for (var c = 0; c < latime; c++)
            {
                // Each destination pixel pulls from its mirrored, and then possibly transposed,
                // source position. The destination sizes already have width and height swapped for
                // transposed images.
                var col = oglindaX ? latime - 1 - c : c;
                var rand = oglindaY ? inaltime - 1 - r : r;
                var sc = transpusa ? rand : col;
                var sr = transpusa ? col : rand;
                src.Slice(sr * s.Pas + sc * canale, canale)
                   .CopyTo(dst.Slice(r * d.Pas + c * canale, canale));
            }
        }
        return d;
    }

    /// <summary>
    /// Suprascrie cu zero bufferul nativ.
    /// </summary>
    private static unsafe void Zeroizeaza(nint buffer, int lungime)
    {
        new Span<byte>((void*)buffer, lungime).Clear();
    }

    /// <summary>
    /// Geometria afișată a paginii: dimensiunile după rotire, cutia paginii și
    /// rotirea în sferturi de tură (0–3, conform <c>FPDFPage_GetRotation</c>).
    /// </summary>
    private sealed record GeometriePagina(
        double LatimeAfisata,
        double InaltimeAfisata,
        double Stanga,
        double Jos,
        double LatimeCutie,
        double InaltimeCutie,
        int Rotire)
    {

        /// <summary>
        /// CropBox are prioritate, apoi MediaBox; fără niciuna, cutia e pagina întreagă.
        /// </summary>
        public static GeometriePagina Citeste(nint pagina)
        {
            var w0 = PdfiumNativ.FPDF_GetPageWidthF(pagina);
            var h0 = PdfiumNativ.FPDF_GetPageHeightF(pagina);
            // The mask keeps the rotation within 0–3 quarter turns.
            var rotire = PdfiumNativ.FPDFPage_GetRotation(pagina) & 3;
            if (PdfiumNativ.FPDFPage_GetCropBox(pagina, out var l, out var b, out var r, out var t) == 0
                && PdfiumNativ.FPDFPage_GetMediaBox(pagina, out l, out b, out r, out t) == 0)
            {
                l = 0;
                b = 0;
                // Without either box, the unrotated box is rebuilt from the displayed size,
                // swapping width and height for 90° and 270° rotations.
                r = rotire % 2 == 1 ? h0 : w0;
                t = rotire % 2 == 1 ? w0 : h0;
            }
            return new GeometriePagina(
                w0, h0, Math.Min(l, r), Math.Min(b, t), Math.Abs(r - l), Math.Abs(t - b), rotire);
        }

        public (double X, double Y) Afisat(double px, double py)
        {
            var x = px - Stanga;
            // PDF y grows upward from the bottom of the box, while display y grows downward from
            // the top, so y is measured from the box's upper edge.
            var y = Jos + InaltimeCutie - py;
            return Rotire switch
            {
                1 => (InaltimeCutie - y, x),
                2 => (LatimeCutie - x, InaltimeCutie - y),
                3 => (y, LatimeCutie - x),
                _ => (x, y),
            };
        }
    }

    private sealed record ImagineAsezata(
        nint Obiect,
        ImagineIncorporata Info,
        bool Transpusa,
        bool OglindaX,
        bool OglindaY);

    public void Dispose()
    {
        lock (PdfiumNativ.Poarta)
        {
            // Each handle is zeroed after release, so repeated Dispose calls do nothing.
            if (_document != nint.Zero)
            {
                PdfiumNativ.FPDF_CloseDocument(_document);
                _document = nint.Zero;
            }
            if (_buffer != nint.Zero)
            {
                // PDFium citește din buffer cât timp documentul e deschis:
                // zeroizarea vine doar după închidere, ambele sub aceeași poartă.
                Zeroizeaza(_buffer, _lungime);
                Marshal.FreeHGlobal(_buffer);
                _buffer = nint.Zero;
            }
        }
    }
}
