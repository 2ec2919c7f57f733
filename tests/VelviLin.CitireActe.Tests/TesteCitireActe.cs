/*
 * Tests the library's standalone pieces: CNP analysis, TD1 machine-readable zone parsing,
 * splitting a domicile address into components, loading the shipped configuration, rendering a PDF
 * page, and checking a model package's hashes and license. Each test builds its input inline or in
 * a temporary directory and checks an accepted case next to a rejected one.
 */
using Xunit;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Documente.Pdf;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;
using VelviLin.CitireActe.Modele;

namespace VelviLin.CitireActe.Tests;

public class TesteCitireActe
{
    [Fact]
    public void CnpValidCifraGresitaDataImposibila()
    {
        // The first seven digits give sex M and birth date 1980-01-01, and the next two give
        // county 22. Changing only the last digit must break the control digit. Day 30 of month 02
        // must be reported as a date problem.
        var a = Cnp.Analizeaza("1800101221144");
        Assert.True(a.EsteValid);
        Assert.Equal(('M', new DateOnly(1980, 1, 1), "22"), (a.Sex!.Value, a.DataNasterii!.Value, a.CodJudet!));
        Assert.Equal(ProblemaCnp.CifraControl, Cnp.Analizeaza("1800101221145").Problema);
        Assert.Equal(ProblemaCnp.DataNasterii, Cnp.Analizeaza("1800230221144").Problema);
    }

    [Fact]
    public void MrzTd1CuCifreleDeControl()
    {
        // Three 30-character lines form a TD1 zone, and the names split on the << separator.
        string[] linii = ["I<UTOD231458907<<<<<<<<<<<<<<<", "7408122F1204159UTO<<<<<<<<<<<6", "ERIKSSON<<ANNA<MARIA<<<<<<<<<<"];
        var m = Mrz.Parseaza(linii)!;
        Assert.True(m.EsteValid);
        Assert.Equal(("D23145890", "740812", "ERIKSSON", "ANNA MARIA"), (m.NumarDocument.Valoare, m.DataNasterii.Valoare, m.Nume, m.Prenume));

        // This replaces the birth date's check digit 2 with 3. That single field and the whole
        // zone must then turn invalid.
        linii[1] = "7408123F1204159UTO<<<<<<<<<<<6";
        m = Mrz.Parseaza(linii)!;
        Assert.False(m.DataNasterii.CifraCorecta);
        Assert.False(m.EsteValid);
    }

    [Fact]
    public void AdresaDomiciliuPeComponente()
    {
        // Type prefixes such as Mun. and Str. are expected as components of their own, apart from
        // the names they precede.
        var a = ParserAdresa.Parseaza("Jud.CJ Mun.Cluj-Napoca\nStr.Memorandumului nr.28 bl.A1 ap.5", AsezareAdresa.Domiciliu);
        Assert.Empty(a.Probleme);
        Assert.Equal(["CJ", "Mun.", "Cluj-Napoca", "Str.", "Memorandumului", "28", "A1", "5"],
            new[] { "judet", "tip_uat", "uat", "tip_artera", "artera", "numar", "bloc", "apartament" }.Select(k => a.Componente[k]));
        // Județul București urmat de municipiul București nu e o componentă repetată.
        Assert.Empty(ParserAdresa.Parseaza("Jud.B Mun.București Sec.3\nStr.Baba Novac nr.4", AsezareAdresa.Domiciliu).Probleme);
    }

    [Fact]
    public void ConfigurareaLivrataSeIncarcaCeaStricataNu()
    {
        var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "local.yaml");
        // A null directory loads the shipped files. The local path is a fresh random name, so no
        // settings left by another run can be read from it.
        var cfg = IncarcatorConfigurare.Incarca(null, local);
        Assert.Equal("cpu", cfg.Config.Autodetectie.Fallback);

        var dir = Directory.CreateTempSubdirectory("cfg-").FullName;
        // This copies the shipped base file with the provider list switched to cuda, which must be
        // refused with a problem message that mentions CPU.
        File.WriteAllLines(Path.Combine(dir, IncarcatorConfigurare.FisierBaza),
            File.ReadAllLines(Path.Combine(IncarcatorConfigurare.DirectorImplicit, IncarcatorConfigurare.FisierBaza))
                .Select(l => l.Replace("provideri: [cpu]", "provideri: [cuda]")));
        var e = Assert.Throws<ConfigurareInvalidaException>(() => IncarcatorConfigurare.Incarca(dir, local));
        Assert.Contains(e.Probleme, p => p.Contains("CPU"));
        // A file holding only the schema version must be refused as well.
        File.WriteAllText(Path.Combine(dir, IncarcatorConfigurare.FisierBaza), "versiune_schema: 1\n");
        Assert.Throws<ConfigurareInvalidaException>(() => IncarcatorConfigurare.Incarca(dir, local));
    }

    [Fact]
    public void DocumentPdfDeschideSiRandeaza()
    {
        using var sursa = new PdfDocument();
        var pagina = sursa.AddPage();
        (pagina.Width, pagina.Height) = (XUnit.FromPoint(144), XUnit.FromPoint(72));
        using (var g = XGraphics.FromPdfPage(pagina))
            g.DrawRectangle(XBrushes.Black, 0, 0, 72, 72);
        using var flux = new MemoryStream();
        sursa.Save(flux);

        using var pdf = DocumentPdf.Deschide(flux.ToArray());
        Assert.Equal(1, pdf.NumarPagini);
        // At 144 DPI one point is 2 px, so the page renders at 288×144. On row 72, pixel 10 lies
        // in the black half and pixel 250 in the white half. Each offset is multiplied by Canale
        // because a row interleaves the channels.
        using var r = pdf.RandeazaPagina(0, 144);
        Assert.Equal((288, 144), (r.Latime, r.Inaltime));
        Assert.True(r.Rand(72)[10 * r.Canale] < 50 && r.Rand(72)[250 * r.Canale] > 200);
    }

    [Fact]
    public void PachetModelVerificaHashSiLicenta()
    {
        var dir = Directory.CreateTempSubdirectory("pachet-").FullName;
        var model = new Dictionary<string, byte[]> { ["model.onnx"] = PacheteMici.Detector() };
        const string intrare = "{ nume: intrare, forma: [1, 3, 64, 64], normalizare: { scala: 1, deplasare: 0 } }";
        var cale = PacheteMici.Scrie(dir, "det-randuri", model, intrare, "{ nume: harta, tip: harta_randuri }");
        Assert.Equal("det-randuri", PachetModel.Incarca(cale).Manifest.Id);

        var octeti = File.ReadAllBytes(Path.Combine(cale, "model.onnx"));
        // Flipping the lowest bit of the last byte keeps the file's size but changes its SHA-256,
        // so loading must now fail.
        octeti[^1] ^= 1;
        File.WriteAllBytes(Path.Combine(cale, "model.onnx"), octeti);
        Assert.Throws<PachetModelInvalidException>(() => PachetModel.Incarca(cale));

        // The same model under a GPL license must be refused, with a message naming the license.
        cale = PacheteMici.Scrie(dir, "alt", model, intrare, "{ nume: harta, tip: harta_randuri }", licenta: "GPL-3.0-only");
        Assert.Contains("licența", Assert.Throws<PachetModelInvalidException>(() => PachetModel.Incarca(cale)).Message);
    }
}
