/*
 * Exercises the rule engine end to end: XML rules run over a document's parcels, conditions are
 * read and written as text, rule files are checked for unknown names, two rule files are compared,
 * and every rule set of a sector directory is run. The tests build small documents and inline rule
 * files, then read back changed fields, collected messages or reported problems.
 */
using System.Xml.Linq;
using DocumentManager;
using DxfClasses;
using RuleEngine;
using Xunit;

namespace VelviLin.Tests;

public class RuleEngineTests
{
    /// <summary>
    /// Field paths inside pentruFiecare are written with this prefix, and the assertions show such
    /// paths acting on the current parcel.
    /// </summary>
    private static readonly string El = ConstanteCatalog.PrefixElement + ".";

    private static CGXmlDoc DouaParcele() => new()
    {
        parcels = [new Parcel { useCat = "CC" }, new Parcel { useCat = "A" }]
    };

    [Fact]
    public void RegulaSeteazaCampulSiDaMesajulPeElement()
    {
        var doc = DouaParcele();
        // Inside an XML attribute, && has to be written as &amp;&amp;. The last seteaza has
        // activ="false", and the check that useCat stays CC shows that a disabled action is
        // skipped even when the condition holds.
        var reguli = XDocument.Parse($"""
            <reguli>
              <pentruFiecare colectie="parcels">
                <daca conditie="{El}useCat === 'CC' &amp;&amp; IsCuiValid('18547290')">
                  <seteaza tinta="{El}notes" valoare="'curti constructii'" />
                  <mesaj text="Parcela CC" severitate="avertisment" />
                  <seteaza tinta="{El}useCat" valoare="'X'" activ="false" />
                </daca>
              </pentruFiecare>
            </reguli>
            """);

        var motor = new RuleEngineCompiled(doc) { TrimiteInBaraDeMesaje = false };
        motor.ExecuteRulesFromXDocument(reguli);

        Assert.Equal("curti constructii", doc.parcels[0].notes);
        Assert.Equal("CC", doc.parcels[0].useCat);
        Assert.Null(doc.parcels[1].notes);
        // Sursa and Context are checked with Assert.Same, so the message must hold the very mesaj
        // element and parcel object, not equal copies.
        var mesaj = Assert.Single(motor.Rezultate);
        Assert.Equal(("Parcela CC", "avertisment"), (mesaj.Text, mesaj.Severitate));
        Assert.Same(reguli.Descendants("mesaj").Single(), mesaj.Sursa);
        Assert.Same(doc.parcels[0], mesaj.Context);
    }

    [Fact]
    public void ConditiaScrisaSeCitesteLaFel()
    {
        // conditieDin splits on && before ||, so this text becomes an and whose left side is the
        // or. Scrie writes that or in brackets and the negated comparison as !(...), and parsing
        // that output must give an equal tree.
        var conditie = ExpresieRegula.CitesteConditia("useCat === 'CC' || !(Area > 100) && notes <> ''")!;
        Assert.Equal(conditie, ExpresieRegula.CitesteConditia(ExpresieRegula.Scrie(conditie)));

        var randuri = ConditieSimpla.Din("useCat === 'CC' && Area >= 10");
        var inapoi = ConditieSimpla.Din(randuri.CatreText());
        Assert.True(inapoi.Toate);
        Assert.Equal(randuri.Randuri.Select(r => (r.Cale, r.Operator, r.Valoare)), inapoi.Randuri.Select(r => (r.Cale, r.Operator, r.Valoare)));
    }

    [Fact]
    public void ValorileCareIncepCuNulSeCitescDupaCuvant()
    {
        // Only the NUL: prefix with its colon is special, so nul and Nulitate stay field names,
        // while null is the null literal that keeps its text.
        Assert.Equal(new ExpresieCamp("nul"), ExpresieRegula.CitesteValoarea("nul"));
        Assert.Equal(new ExpresieCamp("Nulitate"), ExpresieRegula.CitesteValoarea("Nulitate"));
        Assert.Equal(new ExpresieLiteral(null, "null"), ExpresieRegula.CitesteValoarea("null"));
    }

    [Fact]
    public void VerificatorulGasesteCampulSiFunctiaNecunoscute()
    {
        var fisier = FisierReguli.DinText("""
            <reguli>
              <daca conditie="FaraAsa(1)"><mesaj text="x" severitate="eroare" /></daca>
              <seteaza tinta="campInexistent" valoare="1" />
            </reguli>
            """);

        var probleme = VerificatorReguli.Verifica(fisier);

        Assert.Contains(probleme, p => p.Gravitate == GravitateProblema.Eroare && p.Mesaj.Contains("FaraAsa"));
        Assert.Contains(probleme, p => p.Gravitate == GravitateProblema.Eroare && p.Nod.Tip == TipNodRegula.Seteaza && p.Mesaj.Contains("campInexistent"));
    }

    [Fact]
    public void ComparatiaGasesteOReguluaAdaugataSiUnaSchimbata()
    {
        var original = FisierReguli.DinText("""<reguli><seteaza tinta="notes" valoare="1" /><mesaj text="a" severitate="eroare" /></reguli>""");
        var copie = FisierReguli.DinText("""<reguli><seteaza tinta="notes" valoare="2" /><mesaj text="a" severitate="eroare" /><mesaj text="b" severitate="eroare" /></reguli>""");

        var diferente = ComparatieReguli.Compara(copie, original);

        // Compara takes the copy first. The seteaza with a changed value is Diferita, the
        // identical message a gives no entry, and the extra message b is DoarInCopie.
        Assert.Equal([TipDiferentaReguli.Diferita, TipDiferentaReguli.DoarInCopie], diferente.Select(d => d.Tip));
        Assert.Equal("b", diferente[1].NodCopie!.Text);
    }

    [Fact]
    public void RulareaSectoruluiSareSeturileOprite()
    {
        var sector = Directory.CreateTempSubdirectory().FullName;
        try
        {
            File.WriteAllText(Path.Combine(sector, "a.rulexml"), $"""<reguli><pentruFiecare colectie="parcels"><seteaza tinta="{El}notes" valoare="'a'" /></pentruFiecare></reguli>""");
            File.WriteAllText(Path.Combine(sector, "b.rulexml"), $"""<reguli><pentruFiecare colectie="parcels"><seteaza tinta="{El}useCat" valoare="'b'" /></pentruFiecare></reguli>""");
            // The settings file turns off b.rulexml, so only a.rulexml runs: every parcel gets
            // notes a and the useCat values stay as they were.
            File.WriteAllText(Path.Combine(sector, SeturiReguli.FisierSetari), """<setari><voi set="b.rulexml" activ="false" /></setari>""");
            var doc = DouaParcele();

            RuleEngineRunner.ExecutaReguliSector(doc, sector);

            Assert.All(doc.parcels, p => Assert.Equal("a", p.notes));
            Assert.Equal(["CC", "A"], doc.parcels.Select(p => p.useCat));
        }
        finally
        {
            Directory.Delete(sector, true);
        }
    }
}
