/*
 * Checks the adapter that turns document reading results into acts. The two faces of an identity
 * card merge into one act whose fields become final, with the address resolved through the catalog
 * built from the nomenclature files. Differing values across faces are marked as a mismatch. A
 * theory also checks that the property data sheet title is recognised from read lines despite
 * character errors. The helpers C, Fata and Rezultat build minimal results.
 */
using ConfigLoader;
using PDFManager;
using VelviLin.CitireActe.Contracte.ModA;
using Xunit;
using Chei = VelviLin.CitireActeAdaptor.Chei;

namespace VelviLin.Tests;

public class OcrActeTests
{
    /// <summary>
    /// Loaded once for the class from the Data/Nomenclatoare folder beside the test assembly; the
    /// catalog and the adapter both read from it.
    /// </summary>
    private static readonly NomenclatoareOcr N =
        NomenclatoareOcr.DinDataLoader(new DataLoader(Path.Combine(AppContext.BaseDirectory, "Data", "Nomenclatoare")));

    /// <summary>
    /// Every field gets the given state, Acceptat by default, and confidence 0.99.
    /// </summary>
    private static Camp C(string v, StareCamp s = StareCamp.Acceptat) => new() { Valoare = v, Stare = s, Incredere = 0.99 };

    private static DocumentIdentitate Fata(string id, string fata, CampuriDocument campuri) => new()
    {
        Id = id, Pagina = 0, Poligon = [], Tip = new Clasificare("ci", 0.98), Fata = new Clasificare(fata, 0.97),
        Respins = false, OrientareGrade = 0, Calitate = new Calitate { Scor = 1 }, Campuri = campuri,
    };

    /// <summary>
    /// Every face id goes into a single group marked FataVerso, and the tests expect exactly one
    /// act out of it.
    /// </summary>
    private static RezultatModA Rezultat(params DocumentIdentitate[] fete) => new()
    {
        Motor = new InfoMotor { VersiuneModul = "1.0.0", Build = "test", ConfigSha256 = "", ProfilHardware = "cpu", Provider = ProviderInferenta.Cpu, ModPrecizieMaxima = false },
        Sursa = new SursaDocument(TipSursa.Imagine, "", 1), Stare = StareProcesare.Complet,
        Timp = new TimpProcesare { TotalMs = 1, BugetDepasit = false },
        Documente = fete, Grupuri = [new GrupDocumente(fete.Select(f => f.Id).ToList(), MotivGrup.FataVerso)],
    };

    [Fact]
    public void FeteleCartiiDevinUnActCuCampurileFinaleSiDomiciliulRezolvatPrinCatalog()
    {
        // Domiciliul rezolvat pe catalogul VelviLin, cum îl rezolvă motorul.
        var catalog = new CatalogUatVelviLin(N);
        // Single asserts that the county key "12" has exactly one UAT, and that UAT exactly one
        // locality, in the loaded nomenclature.
        var uat = catalog.Uaturi("12").Single();
        var loc = catalog.Localitati(uat.Id).Single();
        var domiciliu = new Adresa
        {
            Stare = StareCamp.Acceptat,
            Componente = new ComponenteAdresa { Uat = C(uat.Nume), Localitate = C(loc.Nume), TipArtera = C("Str."), Artera = C("Memorandumului"), Numar = C("28") },
            Siruta = new CandidatiSiruta
            {
                Uat = [new CandidatSiruta(uat.Siruta, uat.Nume, 1, uat.Id)], UatRezolvat = true,
                Localitate = [new CandidatSiruta(loc.Siruta, loc.Nume, 1, loc.Id)], LocalitateRezolvata = true,
            },
        };
        var rezultat = Rezultat(
            Fata("f", "fata", new CampuriDocument { Nume = C("POPESCU"), Prenume = C("ION"), Cnp = C("1800101125802"), Serie = C("KX"), Numar = C("123456") }),
            Fata("v", "verso", new CampuriDocument { Cnp = C("1800101125802"), Domiciliu = domiciliu }));

        // The map sends the classification type "ci" to the card type stored on the person,
        // checked below as IdCardType "CI".
        var act = Assert.Single(new CitireActeAdaptor(N, new Dictionary<string, string> { ["ci"] = "CI" }).Converteste(rezultat));

        Assert.Equal(2, act.Fete.Count);
        // County, postal code and the other address keys must be final although neither face read
        // them as fields; they come from the resolved address.
        foreach (var cheie in new[] { Chei.Nume, Chei.Prenume, Chei.Cnp, Chei.Serie, Chei.Numar, Chei.Judet, Chei.Uat, Chei.Localitate, Chei.TipArtera, Chei.CodPostal })
            Assert.True(act.Campuri[cheie].Final, cheie);
        var a = act.Persoana.Address;
        // StreetType "STR" comes from the read "Str."; the numeric codes are the expected values
        // for the catalog entries picked above.
        Assert.Equal(("54975", "54984", "400001", "STR", "CI"), (a.Sirsup, a.Siruta, a.Zipcode, a.StreetType, act.Persoana.IdCardType));
    }

    [Fact]
    public void ValoriDiferitePeFeteDauNeconcordanta()
    {
        var rezultat = Rezultat(
            Fata("f", "fata", new CampuriDocument { Nume = C("POPESCU"), Cnp = C("1800101125802") }),
            Fata("v", "verso", new CampuriDocument { Nume = C("POPESCO", StareCamp.DeVerificat) }));

        // An empty type map is enough here since only the name field is checked.
        var nume = Assert.Single(new CitireActeAdaptor(N, new Dictionary<string, string>()).Converteste(rezultat)).Campuri[Chei.Nume];

        // The accepted value from the front is kept over the DeVerificat value from the back, and
        // the state becomes Neconcordanta.
        Assert.Equal(("POPESCU", StareCamp.Neconcordanta), (nume.Valoare, nume.Stare));
    }

    [Theory]
    [InlineData(true, "REPUBLICA ROMÂNIA", "FIȘA DE DATE A IMOBILULUI")]
    [InlineData(true, "FISA DE DATF A", "IMOBILULUI")]
    [InlineData(false, "EXTRAS DE CARTE FUNCIARĂ", "PENTRU INFORMARE")]
    public void FisaDeDateSeRecunoasteDupaRandurileCitite(bool fisa, params string[] randuri)
    {
        // The title is normalized before comparing. The second case, with "DATF" and the title
        // split over two lines, still reaches the default threshold, while the extract title does
        // not.
        var scor = DetectorFisaDate.AsemanareSpatiala(randuri, DetectorFisaDate.Normalizeaza(DetectorFisaDate.TitluFisa));

        Assert.Equal(fisa, scor >= DetectorFisaDate.PragImplicit);
        // The expected candidates for the input [3, 4] are 0, 2, 3 and 5 in every case, since this
        // call does not use the read lines.
        Assert.Equal([0, 2, 3, 5], DetectorFisaDate.PaginiCandidate([3, 4]));
    }
}
