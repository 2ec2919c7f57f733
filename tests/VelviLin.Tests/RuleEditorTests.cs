/*
 * Tests the rule set store over a temporary sector folder. It lists sets from a server map and
 * from local files, creates and renames them, and switches them on and off with the state written
 * to a settings file. It also checks which sets the plan keeps. The second test loads a rule file
 * and checks how its XML maps to node kinds, including section banners, comments and unknown
 * elements.
 */
using System.Xml.Linq;
using RuleEngine;
using Xunit;

namespace VelviLin.Tests;

public class RuleEditorTests
{
    [Fact]
    public void SeturileSeListeazaSeCreeazaSeRedenumescSiIsiPastreazaStarea()
    {
        var sector = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // A null document stands for a server set that could not be read; it does not appear
            // in the listing.
            var server = new Dictionary<string, XDocument?>
            {
                ["general"] = XDocument.Parse("""<reguli><mesaj text="a" severitate="eroare" /></reguli>"""),
                ["necitit"] = null,
            };
            SeturiReguli.Creeaza(sector, "b", new FisierReguli { Descriere = "al doilea" });
            SeturiReguli.Creeaza(sector, "a", new FisierReguli());
            var seturi = SeturiReguli.Listeaza(sector, server);
            // Server sets come first, then local sets by name, although "b" was created before
            // "a".
            Assert.Equal(["general", "a", "b"], seturi.Select(s => s.Nume));
            Assert.Equal("al doilea", seturi[2].Descriere);

            // setul de la server e oprit implicit; pornirea lui se scrie în setări
            SeturiReguli.SeteazaActiv(sector, seturi[0], true);
            var general = SeturiReguli.Listeaza(sector, server)[0];
            Assert.True(general.Activ);

            // Switching a local set off and then renaming it must carry the off state to the new
            // name.
            SeturiReguli.SeteazaActiv(sector, seturi[1], false);
            SeturiReguli.Redenumeste(sector, seturi[1], "a2");

            var setari = XDocument.Load(Path.Combine(sector, SeturiReguli.FisierSetari)).Root!.Elements("voi")
                .Select(v => $"{v.Attribute("set")!.Value}={v.Attribute("activ")!.Value}");
            // Local sets are keyed by file name with the .rulexml extension and server sets by
            // bare name.
            Assert.Equal(["a2.rulexml=false", "general=true"], setari);

            seturi = SeturiReguli.Listeaza(sector, server);
            Assert.Equal(["general", "a2", "b"], seturi.Select(s => s.Nume));
            Assert.True(seturi[0].Activ);
            Assert.False(seturi[1].Activ);
            // Plan keeps only the active sets: the enabled server set and "b", which was never
            // switched off.
            Assert.Equal(["general", "b"], SeturiReguli.Plan(seturi).Select(s => s.Nume));
        }
        finally
        {
            Directory.Delete(sector, true);
        }
    }

    [Fact]
    public void FisierulSeCitesteCuSectiuniComentariiSiElementeNecunoscute()
    {
        var dosar = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var cale = Path.Combine(dosar, "s.rulexml");
            // The text uses CRLF line endings and ends with one, so the loader is checked against
            // that file layout.
            File.WriteAllText(cale, """
                <?xml version="1.0" encoding="utf-8"?>
                <reguli descriere="set de test">
                  <!-- ====================== -->
                  <!-- Parcele -->
                  <!-- ====================== -->

                  <!-- Categoria este obligatorie -->
                  <daca conditie="${useCat} == &quot;&quot;">
                    <mesaj text="Lipsește categoria" severitate="eroare" />
                  </daca>
                  <altceva x="1">
                    <y />
                  </altceva>
                  <seteaza tinta="notes" valoare="'a'" activ="false" />

                  <!-- o notă oarecare -->
                </reguli>
                """.ReplaceLineEndings("\r\n") + "\r\n");
            var fisier = FisierReguli.Incarca(cale);
            // The three banner comments make one Sectiune node. The comment just above daca
            // becomes its description rather than a separate node. The unknown altceva element is
            // kept as Necunoscut, and the trailing comment stays a Comentariu node, five nodes in
            // all.
            Assert.Equal([TipNodRegula.Sectiune, TipNodRegula.Daca, TipNodRegula.Necunoscut, TipNodRegula.Seteaza, TipNodRegula.Comentariu],
                fisier.Noduri.Select(n => n.Tip));
            Assert.Equal("Categoria este obligatorie", fisier.Noduri[1].Descriere);
        }
        finally
        {
            Directory.Delete(dosar, true);
        }
    }
}
