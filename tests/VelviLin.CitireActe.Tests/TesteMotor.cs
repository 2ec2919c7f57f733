/*
 * Tests the reading engine and its parts against the tiny packages from PacheteMici and the
 * shipped configuration and document-type catalogue. It covers a full read of a drawn card, the
 * page text reader, image quality measurement, value extraction with cross-checks, constrained
 * decoding of a machine-readable row, duplicate type detection and hardware profile choice. Config
 * loads the shipped settings with a fresh random local path in the temp folder.
 */
using Xunit;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Configurare.Hardware;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.ModA.Extragere;
using VelviLin.CitireActe.ModA.Recunoastere;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.Motor;

namespace VelviLin.CitireActe.Tests;

public class TesteMotor
{
    private static ConfigurareIncarcata Config() =>
        IncarcatorConfigurare.Incarca(null, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "local.yaml"));

    /// <summary>Un act ID-1 la 10 px/mm, alb, cu trei rânduri negre pe locurile valorilor.</summary>
    private static Raster Act()
    {
        // 856×540 px is the 85.6×54 mm ID-1 size at 10 px/mm, which is 254 dots per inch.
        var act = new Raster(856, 540, 3, 254);
        act.Pixeli.Fill(255);
        // Each tuple is the x, y and length in pixels of a 24-px-tall black bar. The slice is
        // scaled by 3 because each pixel takes three bytes in a three-channel row.
        foreach (var (x, y, l) in new[] { (300, 155, 300), (300, 210, 260), (360, 95, 200) })
            for (var r = y; r < y + 24; r++)
                act.Rand(r).Slice(x * 3, l * 3).Clear();
        return act;
    }

    [Fact]
    public async Task MotorulCitesteOImagine()
    {
        using var act = Act();
        await using var motor = MotorCitireActe.DinPachete(PacheteMici.PacheteMotor(), configurare: Config());
        // The expectations rest on the packages' fixed outputs. The classifier always picks
        // ci/ci_2009, and the recognizer reads every dark strip as A, so the surname field should
        // read A.
        var rez = await motor.ProceseazaImagineAsync(act, esteDecupaj: true);
        // The crops must be disposed, and this releases them when the test ends.
        using var decupaje = rez.Decupaje;

        Assert.Single(rez.Pagini);
        var doc = Assert.Single(rez.Documente);
        Assert.Equal(("ci", "ci_2009", false), (doc.Tip.Valoare, doc.Varianta!.Valoare, doc.Respins));
        Assert.Equal("A", doc.Campuri.Nume?.Valoare);
        Assert.Superset(new HashSet<string> { "clasificare", "detectie", "recunoastere" }, rez.Timp.EtapeMs.Keys.ToHashSet());
        Assert.NotEqual(StareProcesare.Respins, rez.Stare);
    }

    [Fact]
    public async Task CititorulDeTextAlPaginii()
    {
        using var act = Act();
        using var cititor = CititorTextPagina.DinPachete(PacheteMici.PacheteMotor(), Config());
        // The three bars should give three lines, each a single A, because CTC merges the repeated
        // A of consecutive dark strips.
        Assert.Equal(["A", "A", "A"], await cititor.CitesteAsync(act, 10, 10));
    }

    [Fact]
    public void CalitateaUneiScanariGriMariAlbeLa50Dpi()
    {
        // A plain white, single-channel 2000×1000 image at 50 DPI must be flagged both for glare
        // and for low resolution.
        using var scanare = new Raster(2000, 1000, 1, 50);
        scanare.Pixeli.Fill(255);
        var calitate = CalitateImagine.Masoara(scanare, 50);
        Assert.Contains(ProblemaCalitate.Reflexii, calitate.Probleme);
        Assert.Contains(ProblemaCalitate.RezolutieMica, calitate.Probleme);
    }

    [Fact]
    public void ExtragereValoriCanoniceSiMotive()
    {
        var tip = IncarcatorTipuriActe.IncarcaDirector("CitireActe/tipuri-acte").Tip("ci");
        var varianta = tip.Variante["cei_2021"];
        var elemente = varianta.Fete["fata"].Elemente;
        // Finds the front-face element that holds exactly this field and attaches one OCR line
        // with confidence 0.9.
        CampAtribuit Camp(string camp, string text)
        {
            var i = elemente.ToList().FindIndex(e => e.Campuri.SequenceEqual([camp]));
            return new CampAtribuit(i, elemente[i], [new LinieCamp(text, 0.9, [], 0)], []);
        }
        // The CNP encodes 1980-01-01 while the printed date is 02.01.1980, and 31.02.2030 is no
        // real date. So the printed birth date is kept with a mismatch reason, the expiry is
        // dropped as badly formatted, and the sex is derived from the CNP.
        var campuri = new[] { Camp("nume", "POPESCU"), Camp("cnp", "1800101221144"),
            Camp("data_nasterii", "02.01.1980"), Camp("data_expirarii", "31.02.2030") };
        var atribuire = new RezultatAtribuire("fata", TransformareAfina.Scalare(1, 1), [], 0, false,
            campuri.ToDictionary(c => c.IndexElement), [], []);

        var v = ExtragereValori.Extrage(tip, varianta, atribuire, [], null, new DateOnly(2025, 1, 1), null, (_, _) => null);

        Assert.Equal(("POPESCU", "1980-01-02"), (v["nume"].Valoare, v["data_nasterii"].Valoare));
        Assert.Contains("CNP_DISCORDANT_DATA_NASTERII", v["data_nasterii"].Motive);
        Assert.Null(v["data_expirarii"].Valoare);
        Assert.Contains("FORMAT_INVALID", v["data_expirarii"].Motive);
        Assert.Equal("M", v["sex"].Valoare);
        Assert.Equal("cnp", v["sex"].Derivat);
    }

    [Fact]
    public void TiparulMrzDecodeazaUnRand()
    {
        var def = IncarcatorTipuriActe.IncarcaDirector("CitireActe/tipuri-acte").Tip("ci").Variante["cei_2021"].Mrz!;
        // The blank sits at column 0 and each alphabet character c at column c + 1.
        const string alfabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ<", rand = "IDROUXB12345670<1800101221144<";
        // Câte un pas per caracter, urmat de un pas blank.
        var logp = new float[rand.Length * 2, alfabet.Length + 1];
        // Even steps put log-probability 0 on the expected character and −20 on every other
        // symbol. Odd steps put 0 on the blank, so the doubled 0, 1 and 4 in the row stay separate
        // and Viterbi should return the row unchanged.
        for (var t = 0; t < logp.GetLength(0); t++)
            for (var c = 0; c <= alfabet.Length; c++)
                logp[t, c] = (t % 2 == 1 ? c == 0 : c > 0 && alfabet[c - 1] == rand[t / 2]) ? 0 : -20;
        Assert.Equal(rand, DecodareTipar.Viterbi(logp, DecodareTipar.TipareMrz(def)![0], alfabet, 0)?.Secventa);
    }

    [Fact]
    public void CatalogulRefuzaUnTipDublat()
    {
        // Two copies of the shipped ci.yaml under different names declare the same type twice,
        // which must make loading fail.
        var dir = Directory.CreateTempSubdirectory("tipuri-").FullName;
        var ci = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CitireActe", "tipuri-acte", "ci.yaml"));
        File.WriteAllText(Path.Combine(dir, "a.yaml"), ci);
        File.WriteAllText(Path.Combine(dir, "b.yaml"), ci);
        Assert.Throws<ConfigurareInvalidaException>(() => IncarcatorTipuriActe.IncarcaDirector(dir));
    }

    [Fact]
    public void SelectorulDeProfil()
    {
        var c = Config().Config;
        // With a GPU present the shipped config chooses the gpu profile. A forced profile
        // overrides detection. With no GPU, and autodetection listing only gpu, the fallback cpu
        // is used.
        var gpu = new DetectieHardware(new GpuDetectat(1, "placa", 4096), 4);
        Assert.Equal("gpu", SelectorProfil.Alege(c, gpu).Nume);
        Assert.Equal("cpu", SelectorProfil.Alege(c with { ProfilHardwareFortat = "cpu" }, gpu).Nume);
        Assert.Equal("cpu", SelectorProfil.Alege(c with { Autodetectie = new Autodetectie(["gpu"], "cpu") }, new DetectieHardware(null, 4)).Nume);
    }
}
