/*
 * Tests the PDF engine on documents generated in memory with PdfSharp: opening and password
 * handling, page extraction, splitting, size-based segments, merging, text search positions, the
 * CMS signature, and the low-level object writer and reader. Page widths identify the pages.
 * Reading the widths back with Latimi shows which pages ended up where and in what order.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;
using Xunit;

namespace VelviLin.Tests;

public class PdfEngineTests
{
    // Fiecare pagină are lățimea 200 + 10 * numărul ei, ca ordinea să se vadă după lățimi.
    private static byte[] Pdf(int pagini, int primul = 1, string? parola = null)
    {
        using var doc = new PdfDocument();
        for (int i = 0; i < pagini; i++)
        {
            var p = doc.AddPage();
            p.Width = PdfSharp.Drawing.XUnit.FromPoint(200 + 10 * (primul + i));
            p.Height = PdfSharp.Drawing.XUnit.FromPoint(300);
        }
        if (parola != null) doc.SecuritySettings.UserPassword = parola;
        using var ms = new MemoryStream();
        doc.Save(ms, false);
        return ms.ToArray();
    }

    private static int[] Latimi(byte[] pdf)
    {
        // Import mode opens the bytes for reading pages only; widths are rounded to whole points
        // before comparing.
        using var doc = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        return doc.Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.Width.Point)).ToArray();
    }

    [Fact]
    public void Deschide_NumaraPaginile()
    {
        using var doc = DocumentPdfium.Deschide(Pdf(3));
        Assert.Equal(3, doc.NumarPagini);
    }

    [Fact]
    public void Deschide_ParolaGresitaSauLipsa()
    {
        var cifrat = Pdf(1, parola: "corecta");
        // A wrong password and a missing one both throw PdfParolaNecesaraException, told apart by
        // ParolaGresita.
        Assert.True(Assert.Throws<PdfParolaNecesaraException>(() => DocumentPdfium.Deschide(cifrat, "gresita")).ParolaGresita);
        Assert.False(Assert.Throws<PdfParolaNecesaraException>(() => DocumentPdfium.Deschide(cifrat)).ParolaGresita);
        // Interpreteaza scrie documentul fără securitate: se deschide apoi fără parolă.
        var (continut, pagini, _) = MotorPdfium.Interpreteaza(cifrat, "corecta");
        using var doc = DocumentPdfium.Deschide(continut);
        Assert.Equal(1, pagini);
        Assert.False(doc.EsteCriptat);
    }

    [Fact]
    public void Extrage_Paginile2Si3()
    {
        // Indexes are zero-based: 1 and 2 select the second and third pages, widths 220 and 230.
        Assert.Equal(new[] { 220, 230 }, Latimi(ScriitorPdf.Extrage(Pdf(4), null, new[] { 1, 2 })));
    }

    [Fact]
    public void Imparte_PeSegmente_InDosarulAles()
    {
        var dosar = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // A single start at index 2 over 5 pages gives parts 0-1 and 2-4, matching the widths
            // checked below; with no labels passed, the names carry only the part number.
            var parti = Impartire.DupaInceputuri(5, new[] { 2 });
            var nume = Impartire.Nume("parte", parti.Count);
            var fisiere = ScriitorPdf.Imparte(Pdf(5), null, parti);
            for (int i = 0; i < fisiere.Count; i++)
                ScriitorPdf.ScrieFisier(Path.Combine(dosar, nume[i]), fisiere[i]);
            Assert.Equal(new[] { 210, 220 }, Latimi(File.ReadAllBytes(Path.Combine(dosar, "parte 1.pdf"))));
            Assert.Equal(new[] { 230, 240, 250 }, Latimi(File.ReadAllBytes(Path.Combine(dosar, "parte 2.pdf"))));
        }
        finally { Directory.Delete(dosar, true); }
    }

    [Fact]
    public void SegmentePeMarime_FiecarePaginaLaLimitaMica()
    {
        // O limită sub mărimea unei pagini lasă câte o pagină pe segment.
        Assert.Equal(new[] { (0, 0), (1, 1), (2, 2) }, ScriitorPdf.SegmentePeMarime(Pdf(3), null, 10));
    }

    [Fact]
    public void Uneste_DouaDocumente()
    {
        // Merging keeps the input order; the second document numbers from 3, so the widths run 210
        // to 250 without a gap.
        Assert.Equal(new[] { 210, 220, 230, 240, 250 }, Latimi(ScriitorPdf.Uneste(new[] { Pdf(2), Pdf(3, primul: 3) })));
    }

    [Fact]
    public void Cauta_GasesteCuvantulPePaginaLui()
    {
        var r = Assert.Single(CautareText.Cauta(new[] { "Prima pagină", "Cadastru:  ŞCOALĂ nouă" }, "scoala", exact: false));
        // Start 11 and length 6 are positions in the original page text, which has two spaces
        // after "Cadastru:", so "ŞCOALĂ" begins at 11 and folding does not shift the offsets.
        Assert.Equal((1, 11, 6), (r.Pagina, r.Start, r.Numar));
    }

    [Fact]
    public void SemnaturaCms_ValidaApoiInvalidaDupaUnOctet()
    {
        using var rsa = RSA.Create(2048);
        // A self-signed certificate valid from a day before to a day after now keeps the test
        // independent of any certificate store.
        var cerere = new CertificateRequest("CN=Test VelviLin", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = cerere.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var date = Pdf(1);
        // Containerul din /Contents e umplut cu zerouri până la spațiul rezervat; FaraZerouri le taie.
        var cms = SemnaturaCms.FaraZerouri(SemnaturaCms.Semneaza(date, cert).Concat(new byte[64]).ToArray());
        bool Valida(byte[] semnate)
        {
            // The CMS is detached, so the signed bytes are supplied separately and the check
            // covers exactly them.
            var s = new SignedCms(new ContentInfo(semnate), detached: true);
            s.Decode(cms);
            try { s.CheckSignature(verifySignatureOnly: true); return true; }
            catch (CryptographicException) { return false; }
        }
        Assert.True(Valida(date));
        // Flipping one bit in the middle of the signed data must make the signature check fail.
        date[date.Length / 2] ^= 1;
        Assert.False(Valida(date));
    }

    [Fact]
    public void FluxulScrisLaSemnareSeCitesteInapoiIntreg()
    {
        // Datele conțin „endstream”, deci doar /Length (pus la zi de scriitor) le delimitează corect.
        var date = System.Text.Encoding.ASCII.GetBytes("q endstream Q");
        var dictionar = new ObDictionar();
        // The stored /Length of 1 is wrong for the 13 data bytes; the round trip returns all the
        // data only if the writer replaces it.
        dictionar["Length"] = ObNumar.Din(1L);
        var citit = Assert.IsType<ObFlux>(new CititorObiecte(ScriitorObiecte.Octeti(new ObFlux(dictionar, date))).Citeste());
        Assert.Equal(date, citit.Date);
    }
}
