/*
 * Covers the small helpers of the PDF editor: text search with and without diacritic folding,
 * splitting page ranges and naming the parts, the recent files list kept in a text file, print
 * range parsing, and formatting of file sizes and PDF dates.
 */
using VelviLin.Core.PdfEditor;
using Xunit;

namespace VelviLin.Tests;

public class PdfEditorTests
{
    [Fact]
    public void Cauta_ExactNuPliazaDiacriticele()
    {
        var pagini = new[] { "Şcoala", "scoala" };
        Assert.Equal(2, CautareText.Cauta(pagini, "scoala", exact: false).Count);
        // Non-exact search folds "Ş" to "s" and matches both pages; exact search matches only the
        // second page, index 1.
        Assert.Equal(1, Assert.Single(CautareText.Cauta(pagini, "scoala", exact: true)).Pagina);
    }

    [Fact]
    public void Impartire_LaFiecare_UltimaParteECeaRamasa()
    {
        // For 7 pages split every 3, the ranges are zero-based and inclusive: 0-2, 3-5, then the
        // remainder 6-6; a step of 0 gives no parts.
        Assert.Equal(new[] { (0, 2), (3, 5), (6, 6) }, Impartire.LaFiecare(7, 3));
        Assert.Empty(Impartire.LaFiecare(7, 0));
    }

    [Fact]
    public void Impartire_Nume_SeTerminaCuUnSingurPdf()
    {
        Assert.Equal(new[] { "X 01 Cap.pdf", "X 2.pdf" }, Impartire.Nume("X", 2, new[] { "Cap", "" }));
    }

    [Fact]
    public void FisiereRecente_AdaugaMutaSiEliminaSterse()
    {
        string dosar = Path.Combine(Path.GetTempPath(), "vl-recente-" + Guid.NewGuid().ToString("N"));
        var recente = new FisiereRecente(Path.Combine(dosar, "recente.txt"));
        string a = Path.Combine(dosar, "acte", "a.pdf"), b = Path.Combine(dosar, "b.pdf");
        recente.Adauga(a);
        recente.Adauga(b);
        // The upper-case path does not add a third entry, so entries compare without regard to
        // case.
        recente.Adauga(a.ToUpperInvariant());
        Assert.Equal(2, recente.Lista().Count);

        recente.Muta(Path.Combine(dosar, "acte"), Path.Combine(dosar, "dosar"));
        Assert.Contains(Path.Combine(dosar, "dosar", "a.pdf"), recente.Lista(), StringComparer.OrdinalIgnoreCase);

        // Entries are dropped by the given folder, not by a disk check: b.pdf was never created,
        // yet it stays.
        recente.EliminaSterse(new[] { Path.Combine(dosar, "dosar") });
        Assert.Equal(new[] { b }, recente.Lista());
        Directory.Delete(dosar, true);
    }

    [Fact]
    public void IntervalPagini_CitesteIntervaleSiRespingePaginiInexistente()
    {
        // Input is one-based and output zero-based. An open end "5-" runs to the last page. A page
        // beyond the count or a reversed range rejects the whole input with null.
        Assert.Equal(new[] { 0, 1, 2, 4 }, TiparirePdf.IntervalPagini("1-3,5", 6));
        Assert.Equal(new[] { 4, 5 }, TiparirePdf.IntervalPagini("5-", 6));
        Assert.Null(TiparirePdf.IntervalPagini("1-3,7", 6));
        Assert.Null(TiparirePdf.IntervalPagini("3-1", 6));
    }

    [Fact]
    public void ProprietatiPdf_MarimeFisierSiDataPdf()
    {
        Assert.Equal("512 o", ProprietatiPdf.MarimeFisier(512));
        // Units step by 1024: 2048 bytes give "2 kb" and 3·1024·1024 bytes give "3 MB".
        Assert.Equal("2 kb", ProprietatiPdf.MarimeFisier(2048));
        Assert.Equal("3 MB", ProprietatiPdf.MarimeFisier(3L * 1024 * 1024));
        Assert.Equal(new DateTimeOffset(2024, 1, 31, 12, 30, 0, TimeSpan.FromHours(2)), ProprietatiPdf.DataPdf("D:20240131123000+02'00'"));
        Assert.Null(ProprietatiPdf.DataPdf("nu e o dată"));
    }
}
