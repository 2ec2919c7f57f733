/*
 * Applies destructive edits to pages of a PDFium document: cropping, rescaling to a new page size,
 * and re-encoding large images as JPEG. Every public method holds the shared PDFium lock for its
 * whole run, and page edits go through ModificaPagina, which loads a page, runs the edit and
 * always closes it. Compression works on byte arrays rather than an open document. It compresses a
 * fresh copy, compares each changed page's rendering with the original, and, if any page differs
 * visibly, redoes the whole pass from the original bytes while skipping those pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelviLin.CitireActe.Documente.Pdf;
using A;
using NativPdfium = A.PdfiumNative;

namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>
/// Transformări destructive asupra paginilor unui <see cref="DocumentPdfium"/>: decupare,
/// redimensionare și compresia imaginilor.
/// </summary>
public static class TransformariPagini
{
    /// <summary>
    /// Shared lock object; each public method holds it for its entire run, so these edits never
    /// interleave with other code that locks the same object.
    /// </summary>
    private static object Poarta => PdfiumPartajat.Poarta;

    /// <summary>
    /// Decupează paginile <paramref name="indici"/> la <paramref name="margini"/> — aceeași
    /// fereastră pentru toate. Coordonatele se iau din geometria reală a fiecărei pagini.
    /// </summary>
    public static void Decupeaza(DocumentPdfium doc, IEnumerable<int> indici, Thickness margini)
    {
        lock (Poarta)
        {
            foreach (int i in indici)
            {
                System.Windows.Size format = doc.MarimePagina(i);
                // Margins become fractions of the page size. For example, on a 600-wide page with
                // 30 left and 30 right, st is 0.05 and dr is 0.95.
                double st = margini.Left / format.Width, sj = margini.Top / format.Height;
                double dr = 1 - margini.Right / format.Width, jos = 1 - margini.Bottom / format.Height;
                // The remaining window must keep at least 2% of both the width and the height;
                // otherwise the whole call throws. Pages processed before this one stay cropped.
                if (dr - st < 0.02 || jos - sj < 0.02)
                {
                    throw new InvalidOperationException($"Conținut trunchiat pe pagina {i + 1} — coboară suma marginilor.");
                }

                GeometriePagina geo = doc.Geometrie(i);
                // The two fractional corners are converted to page coordinates through the page's
                // geometry, which may swap or flip axes. The Min/Max calls below therefore
                // normalise them into a proper left-bottom, right-top box.
                System.Windows.Point coltA = geo.DinFractie(st, sj);
                System.Windows.Point coltB = geo.DinFractie(dr, jos);
                ModificaPagina(doc, i, pagina =>
                {
                    NativPdfium.FPDFPage_SetCropBox(pagina,
                        (float)Math.Min(coltA.X, coltB.X), (float)Math.Min(coltA.Y, coltB.Y),
                        (float)Math.Max(coltA.X, coltB.X), (float)Math.Max(coltA.Y, coltB.Y));
                });
            }
        }
    }

    /// <summary>
    /// Elimină decuparea — CropBox-ul paginii revine la MediaBox.
    /// </summary>
    public static void EliminaDecuparea(DocumentPdfium doc, IEnumerable<int> indici)
    {
        lock (Poarta)
        {
            foreach (int i in indici)
            {
                ModificaPagina(doc, i, static pagina =>
                {
                    // If the media box cannot be read, the crop box is left as it was.
                    if (NativPdfium.FPDFPage_GetMediaBox(pagina, out float st, out float jos, out float dr, out float sus) != 0)
                    {
                        NativPdfium.FPDFPage_SetCropBox(pagina, st, jos, dr, sus);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Refă dimensiunea paginilor la <paramref name="format"/>, cu conținutul scalat proporțional
    /// și centrat. Cu <paramref name="dupaOrientare"/> formatul se întoarce după orientarea paginii.
    /// </summary>
    public static void Redimensioneaza(DocumentPdfium doc, IEnumerable<int> indici, System.Windows.Size format,
                                       bool dupaOrientare)
    {
        lock (Poarta)
        {
            foreach (int i in indici)
            {
                ModificaPagina(doc, i, pagina =>
                {
                    // The crop box is used first and the media box is the fallback. If neither can
                    // be read, the page is left unchanged.
                    if (NativPdfium.FPDFPage_GetCropBox(pagina, out float st, out float jos, out float dr, out float sus) == 0 &&
                        NativPdfium.FPDFPage_GetMediaBox(pagina, out st, out jos, out dr, out sus) == 0)
                    {
                        return;
                    }

                    double latime = Math.Abs(dr - st), inaltime = Math.Abs(sus - jos);
                    double originX = Math.Min(st, dr), originY = Math.Min(jos, sus);
                    // Pages smaller than one unit in either direction are skipped, since scaling
                    // by their size would blow up.
                    if (latime < 1 || inaltime < 1)
                    {
                        return;
                    }

                    // Rotation is taken in quarter turns. An odd value means the page is shown
                    // turned 90°, so its visible orientation is the reverse of its unrotated box.
                    int rotirePdf = NativPdfium.FPDFPage_GetRotation(pagina) % 4;
                    bool esteOrizontala = rotirePdf % 2 == 0 ? latime > inaltime : inaltime > latime;
                    System.Windows.Size tinta = format;
                    // With dupaOrientare, the target is flipped to match the page. A 595×842
                    // target applied to a landscape page becomes 842×595.
                    if (dupaOrientare && esteOrizontala != tinta.Width > tinta.Height)
                    {
                        tinta = new System.Windows.Size(tinta.Height, tinta.Width);
                    }

                    // Pe pagina rotită, formatul se aplică suprafeței nerotite.
                    double tinteLarg = rotirePdf % 2 == 0 ? tinta.Width : tinta.Height;
                    double tinteInalt = rotirePdf % 2 == 0 ? tinta.Height : tinta.Width;

                    // Uniform scale that fits the box inside the target, with the leftover space
                    // split evenly. For example, a 612×792 box into 595×842 gives phi ≈ 0.972,
                    // deplX = 0 and deplJos ≈ 36.
                    double phi = Math.Min(tinteLarg / latime, tinteInalt / inaltime);
                    double deplX = (tinteLarg - latime * phi) / 2, deplJos = (tinteInalt - inaltime * phi) / 2;
                    // The matrix has no rotation or shear terms. E and F also subtract the scaled
                    // origin, so a box that does not start at 0,0 still lands at the centred
                    // offset.
                    var matrice = new FS_MATRIX
                    {
                        A = (float)phi,
                        D = (float)phi,
                        E = (float)(deplX - originX * phi),
                        F = (float)(deplJos - originY * phi),
                    };
                    var suprafata = new FS_RECTF
                    {
                        Left = (float)deplX,
                        Bottom = (float)deplJos,
                        Right = (float)(deplX + latime * phi),
                        Top = (float)(deplJos + inaltime * phi),
                    };
                    // Transforms all page content by the matrix and clips it to the scaled box. A
                    // failure throws and stops the remaining pages.
                    if (NativPdfium.FPDFPage_TransFormWithClip(pagina, ref matrice, ref suprafata) == 0)
                    {
                        throw new InvalidOperationException($"Pagina {i + 1} nu a putut fi dată la scară.");
                    }

                    // Annotations are not part of the content stream, so they are moved separately
                    // with the same matrix.
                    ScaleazaAnotari(pagina, matrice);
                    // Both boxes are reset to the target size at the origin, in unrotated
                    // coordinates.
                    NativPdfium.FPDFPage_SetMediaBox(pagina, 0, 0, (float)tinteLarg, (float)tinteInalt);
                    NativPdfium.FPDFPage_SetCropBox(pagina, 0, 0, (float)tinteLarg, (float)tinteInalt);
                });
            }
        }
    }

    /// <summary>
    /// Mută anotările odată cu conținutul — dreptunghiul fiecăreia trece prin aceeași scalare
    /// și deplasare ca pagina.
    /// </summary>
    private static void ScaleazaAnotari(nint pagina, FS_MATRIX matrice)
    {
        // Only A, D, E and F are applied to each rectangle. This is enough because the matrix
        // built in Redimensioneaza has no other terms.
        int numar = NativPdfium.FPDFPage_GetAnnotCount(pagina);
        for (int j = 0; j < numar; j++)
        {
            nint anotare = NativPdfium.FPDFPage_GetAnnot(pagina, j);
            if (anotare == nint.Zero)
            {
                continue;
            }

            try
            {
                if (NativPdfium.FPDFAnnot_GetRect(anotare, out FS_RECTF rect) == 0)
                {
                    continue;
                }

                var nou = new FS_RECTF
                {
                    Left = matrice.A * rect.Left + matrice.E,
                    Right = matrice.A * rect.Right + matrice.E,
                    Bottom = matrice.D * rect.Bottom + matrice.F,
                    Top = matrice.D * rect.Top + matrice.F,
                };
                NativPdfium.FPDFAnnot_SetRect(anotare, ref nou);
            }
            finally
            {
                // Each annotation handle is closed in finally, including when its rectangle could
                // not be read and the loop continues.
                NativPdfium.FPDFPage_CloseAnnot(anotare);
            }
        }
    }

    /// <summary>
    /// Compresia imaginilor din conținutul paginilor. Imaginile mari, folosite o singură dată,
    /// sunt re-encodate în JPEG la rezoluția și calitatea cerute. Paginile a căror randare se
    /// schimbă vizibil după compresie se lasă neatinse și sunt raportate în rezultat.
    /// </summary>
    public static (byte[] Date, RezultatCompresie Rezultat) Comprima(
        byte[] continut, string? parola, OptiuniCompresie optiuni)
    {
        lock (Poarta)
        {
            byte[] lucru;
            List<int> paginiModificate;
            int imaginiComprimate;
            // First pass: compress a freshly opened copy and save it without incremental updates,
            // so the result is a full rewritten file.
            using (DocumentPdfium doc = DocumentPdfium.Deschide(continut, parola, false))
            {
                paginiModificate = AnalizeazaPagini(doc, optiuni, new HashSet<int>(), out imaginiComprimate);
                lucru = doc.Salveaza(2 /* FPDF_NO_INCREMENTAL */);
            }

            if (paginiModificate.Count == 0)
            {
                // Nothing was compressed, so the input array itself is returned unchanged.
                return (continut, new RezultatCompresie(0, Array.Empty<int>()));
            }

            List<int> respinse = new List<int>();
            // The original and the compressed bytes are opened side by side, so each modified page
            // can be rendered in both and compared.
            using (DocumentPdfium inainte = DocumentPdfium.Deschide(continut, parola, false))
            using (DocumentPdfium dupa = DocumentPdfium.Deschide(lucru, parola, false))
            {
                foreach (int p in paginiModificate)
                {
                    if (!ArataLaFel(inainte, dupa, p))
                    {
                        respinse.Add(p);
                    }
                }
            }

            if (respinse.Count == 0)
            {
                return (lucru, new RezultatCompresie(imaginiComprimate, respinse));
            }

            // A doua trecere, de la original, fără paginile respinse.
            using (DocumentPdfium doc = DocumentPdfium.Deschide(continut, parola, false))
            {
                AnalizeazaPagini(doc, optiuni, respinse.ToHashSet(), out int imaginiRefacute);
                return (doc.Salveaza(2 /* FPDF_NO_INCREMENTAL */), new RezultatCompresie(imaginiRefacute, respinse));
            }
        }
    }

    /// <summary>
    /// Comprimă imaginile paginilor neexceptate și întoarce paginile modificate. Imaginile care
    /// apar de mai multe ori în document nu se ating.
    /// </summary>
    private static List<int> AnalizeazaPagini(DocumentPdfium doc, OptiuniCompresie optiuni,
        ISet<int> exceptate, out int imaginiComprimate)
    {
        nint handle = doc.Maner;
        int nrPagini = NativPdfium.FPDF_GetPageCount(handle);
        imaginiComprimate = 0;

        // First loop: count how often each image's raw-data fingerprint occurs across every page,
        // including exempt ones. This lets an image shared by several pages be recognised and left
        // alone.
        Dictionary<string, int> aparitii = new Dictionary<string, int>();
        for (int i = 0; i < nrPagini; i++)
        {
            nint pagina = NativPdfium.FPDF_LoadPage(handle, i);
            if (pagina == nint.Zero)
            {
                continue;
            }

            try
            {
                foreach (nint obiect in ImaginiPagina(pagina))
                {
                    string cheie = AmprentaImagine(obiect);
                    aparitii[cheie] = aparitii.GetValueOrDefault(cheie) + 1;
                }
            }
            finally
            {
                NativPdfium.FPDF_ClosePage(pagina);
            }
        }

        List<int> usi = new List<int>();
        for (int i = 0; i < nrPagini; i++)
        {
            if (exceptate.Contains(i))
            {
                continue;
            }

            nint pagina = NativPdfium.FPDF_LoadPage(handle, i);
            if (pagina == nint.Zero)
            {
                continue;
            }

            try
            {
                int reprezentate = 0;
                // The image list is materialised before any image is replaced, so objects are not
                // re-enumerated while their data changes.
                foreach (nint obiect in ImaginiPagina(pagina).ToList())
                {
                    if (aparitii.GetValueOrDefault(AmprentaImagine(obiect)) <= 1 &&
                        ComprimaImagine(pagina, obiect, optiuni))
                    {
                        reprezentate++;
                    }
                }

                if (reprezentate > 0)
                {
                    // The page content stream must be regenerated for the replaced images to be
                    // written when the document is saved.
                    if (NativPdfium.FPDFPage_GenerateContent(pagina) == 0)
                    {
                        throw new InvalidOperationException($"Pagina {i + 1} nu a putut fi regenerată.");
                    }

                    usi.Add(i);
                    imaginiComprimate = imaginiComprimate + reprezentate;
                }
            }
            finally
            {
                NativPdfium.FPDF_ClosePage(pagina);
            }
        }

        return usi;
    }

    private static IEnumerable<nint> ImaginiPagina(nint pagina)
    {
        int n = NativPdfium.FPDFPage_CountObjects(pagina);
        for (int i = 0; i < n; i++)
        {
            nint obiect = NativPdfium.FPDFPage_GetObject(pagina, i);
            // Only objects whose type is 3, image, are yielded. Text, paths and form objects are
            // not searched inside.
            if (obiect != nint.Zero && NativPdfium.FPDFPageObj_GetType(obiect) == 3 /* IMAGE */)
            {
                yield return obiect;
            }
        }
    }

    private static byte[] DateBrute(nint obiect)
    {
        // Two-call pattern: the first call with no buffer returns the size, and the second fills
        // the array. An image with no data yields an empty array.
        uint octeti = NativPdfium.FPDFImageObj_GetImageDataRaw(obiect, null, 0);
        var date = new byte[(int)octeti];
        if (octeti > 0)
        {
            NativPdfium.FPDFImageObj_GetImageDataRaw(obiect, date, octeti);
        }
        return date;
    }

    private static string AmprentaImagine(nint obiect)
    {
        // The fingerprint is the SHA-1 of the raw, still encoded stream. Identical streams
        // therefore match even when they are different objects.
        return Convert.ToHexString(SHA1.HashData(DateBrute(obiect)));
    }

    /// <summary>Numele filtrelor de codare ale imaginii.</summary>
    private static List<string> Filtre(nint obiect)
    {
        List<string> filtre = new List<string>();
        int nrFiltre = NativPdfium.FPDFImageObj_GetImageFilterCount(obiect);
        for (int i = 0; i < nrFiltre; i++)
        {
            // The reported length includes a terminating zero byte. Lengths of 0 or 1 mean an
            // empty name and are skipped, and the last byte is dropped when decoding.
            uint lungimea = NativPdfium.FPDFImageObj_GetImageFilter(obiect, i, null, 0);
            if (lungimea > 1)
            {
                var numele = new byte[(int)lungimea];
                NativPdfium.FPDFImageObj_GetImageFilter(obiect, i, numele, lungimea);
                filtre.Add(Encoding.ASCII.GetString(numele, 0, (int)lungimea - 1));
            }
        }

        return filtre;
    }

    private static bool ComprimaImagine(nint pagina, nint obiect, OptiuniCompresie optiuni)
    {
        // Images are skipped, and false is returned, when any of these holds: the image is
        // transparent, its raw data is under 20000 bytes, it is JBIG2 or JPX encoded, it has under
        // 8 bits per pixel, its size or matrix cannot be read, or it is drawn smaller than one
        // unit.
        if (NativPdfium.FPDFPageObj_HasTransparency(obiect) != 0)
        {
            return false;
        }

        byte[] original = DateBrute(obiect);
        if (original.Length < 20000)
        {
            return false;
        }

        List<string> filtre = Filtre(obiect);
        if (filtre.Any(f => f == "JBIG2Decode" || f == "JPXDecode"))
        {
            return false;
        }

        if (NativPdfium.FPDFImageObj_GetImageMetadata(obiect, pagina, out FPDF_IMAGEOBJ_METADATA metadate) == 0 ||
            metadate.BitsPerPixel < 8)
        {
            return false;
        }

        if (NativPdfium.FPDFImageObj_GetImagePixelSize(obiect, out uint latime, out uint inaltime) == 0 ||
            latime == 0 || inaltime == 0)
        {
            return false;
        }

        if (NativPdfium.FPDFPageObj_GetMatrix(obiect, out FS_MATRIX matrice) == 0)
        {
            return false;
        }

        // The matrix column lengths give the drawn width and height in points. These do not change
        // if the image is rotated.
        double scalaX = Math.Sqrt(matrice.A * matrice.A + matrice.B * matrice.B);
        double scalaY = Math.Sqrt(matrice.C * matrice.C + matrice.D * matrice.D);
        if (scalaX < 1 || scalaY < 1)
        {
            return false;
        }

        // Rezoluția efectivă rezultă din dimensiunea desenării pe pagină.
        double dpiEfectiv = Math.Min(latime / (scalaX / 72), inaltime / (scalaY / 72));
        // Downscaling happens only above 115% of the requested dpi. With Dpi 150, 353 exceeds
        // 172.5, so the factor is 150/353 ≈ 0.425, while 170 dpi would keep factor 1.
        double factor = dpiEfectiv > optiuni.Dpi * 1.15 ? optiuni.Dpi / dpiEfectiv : 1;
        // An image that is already plain JPEG and would not be downscaled is not re-encoded.
        if (filtre.Count == 1 && filtre[0] == "DCTDecode" && factor >= 1)
        {
            return false;
        }

        BitmapSource? imagine = BitmapImagine(obiect);
        if (imagine == null)
        {
            return false;
        }

        if (factor < 1)
        {
            var redusa = new TransformedBitmap(imagine, new ScaleTransform(factor, factor));
            redusa.Freeze();
            imagine = redusa;
        }

        var encoder = new JpegBitmapEncoder { QualityLevel = optiuni.CalitateJpeg };
        encoder.Frames.Add(BitmapFrame.Create(imagine));
        byte[] jpeg;
        using (var flux = new MemoryStream())
        {
            encoder.Save(flux);
            jpeg = flux.ToArray();
        }

        // Imaginile care nu scad cu cel puțin 10% se lasă intacte.
        if (jpeg.Length > original.Length * 0.9)
        {
            return false;
        }

        // PDFium pulls the JPEG through this callback in blocks, copying from the in-memory array
        // at the requested position. Returning 1 reports success.
        GetBlockDelegate citire = (param, pozitie, tampon, marime) =>
        {
            Marshal.Copy(jpeg, (int)pozitie, tampon, (int)marime);
            return 1;
        };
        var acces = new FPDF_FILEACCESS
        {
            FileLen = (uint)jpeg.Length,
            GetBlock = Marshal.GetFunctionPointerForDelegate(citire),
        };
        int incarcat = NativPdfium.FPDFImageObj_LoadJpegFileInline(new[] { pagina }, 1, obiect, ref acces);
        // The function pointer does not keep the delegate reachable, so the delegate is kept alive
        // until the native load has returned.
        GC.KeepAlive(citire);
        if (incarcat == 0)
        {
            return false;
        }

        // The matrix read before loading is set again, so the new image is drawn with the same
        // placement as the old one.
        NativPdfium.FPDFPageObj_SetMatrix(obiect, ref matrice);
        return true;
    }

    private static BitmapSource? BitmapImagine(nint obiect)
    {
        nint bitmap = NativPdfium.FPDFImageObj_GetBitmap(obiect);
        if (bitmap == nint.Zero)
        {
            return null;
        }

        try
        {
            int latime = NativPdfium.FPDFBitmap_GetWidth(bitmap);
            int inaltime = NativPdfium.FPDFBitmap_GetHeight(bitmap);
            int pas = NativPdfium.FPDFBitmap_GetStride(bitmap);
            // PDFium bitmap format codes map to WPF pixel formats. Any other code, or a
            // non-positive size, gives null, and the image is not compressed.
            PixelFormat format = NativPdfium.FPDFBitmap_GetFormat(bitmap) switch
            {
                1 => PixelFormats.Gray8,
                2 => PixelFormats.Bgr24,
                3 => PixelFormats.Bgr32,
                4 => PixelFormats.Bgra32,
                _ => PixelFormats.Default,
            };
            if (format == PixelFormats.Default || latime <= 0 || inaltime <= 0)
            {
                return null;
            }

            BitmapSource sursa = BitmapSource.Create(latime, inaltime, 96, 96, format, null,
                NativPdfium.FPDFBitmap_GetBuffer(bitmap), pas * inaltime, pas);
            if (format == PixelFormats.Bgra32)
            {
                // The alpha channel is dropped before JPEG encoding. Transparent images were
                // already excluded by the caller.
                sursa = new FormatConvertedBitmap(sursa, PixelFormats.Bgr32, null, 0);
            }

            sursa.Freeze();
            return sursa;
        }
        finally
        {
            // The PDFium bitmap is destroyed on every path, including the early null returns.
            NativPdfium.FPDFBitmap_Destroy(bitmap);
        }
    }

    /// <summary>
    /// Compară randarea paginii înainte și după compresie; fals dacă diferența e vizibilă sau
    /// randarea nu se poate compara.
    /// </summary>
    private static bool ArataLaFel(DocumentPdfium avant, DocumentPdfium dupa, int pagina)
    {
        // Both versions are rendered 400 pixels wide. A failed render or any size mismatch counts
        // as a visible difference.
        BitmapSource? avantData = avant.RandeazaLaLatime(pagina, 400);
        BitmapSource? dupaData = dupa.RandeazaLaLatime(pagina, 400);
        if (avantData == null || dupaData == null ||
            avantData.PixelWidth != dupaData.PixelWidth || avantData.PixelHeight != dupaData.PixelHeight)
        {
            return false;
        }

        // The row stride of width*4 and the weights at offsets 0, 1 and 2 treat each pixel as four
        // bytes in blue, green, red order.
        int pasRand = avantData.PixelWidth * 4;
        byte[] avantBiti = new byte[pasRand * avantData.PixelHeight],
               dupaBiti = new byte[pasRand * dupaData.PixelHeight];
        avantData.CopyPixels(avantBiti, pasRand, 0);
        dupaData.CopyPixels(dupaBiti, pasRand, 0);
        double diferentaTotala = 0;
        int pixeliDiferiti = 0;
        int nrPixeli = avantData.PixelWidth * avantData.PixelHeight;
        for (int i = 0; i < avantBiti.Length; i += 4)
        {
            double lumaAvant = 0.114 * avantBiti[i] + 0.587 * avantBiti[i + 1] + 0.299 * avantBiti[i + 2];
            double lumaDupa = 0.114 * dupaBiti[i] + 0.587 * dupaBiti[i + 1] + 0.299 * dupaBiti[i + 2];
            double diferentaPixel = Math.Abs(lumaAvant - lumaDupa);
            diferentaTotala += diferentaPixel;
            if (diferentaPixel > 64)
            {
                pixeliDiferiti++;
            }
        }

        // The page passes when the mean luma difference is at most 6 out of 255 and at most 2% of
        // pixels differ by more than 64. At 400×518 that allows 4144 such pixels.
        return diferentaTotala / nrPixeli <= 6.0 && pixeliDiferiti <= nrPixeli * 0.02;
    }

    private static void ModificaPagina(DocumentPdfium d, int i, Action<nint> modifica)
    {
        // Callers already hold Poarta. A page that cannot be loaded throws, and pages handled
        // earlier in the same call keep their edits.
        nint pagina = NativPdfium.FPDF_LoadPage(d.Maner, i);
        if (pagina == nint.Zero)
        {
            throw new InvalidOperationException($"Pagina {i + 1} nu a putut fi deschisă.");
        }

        try
        {
            modifica(pagina);
        }
        finally
        {
            NativPdfium.FPDF_ClosePage(pagina);
        }
    }
}
