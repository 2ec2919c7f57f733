using System.Xml.Linq;
using RuleEngine;
using Xunit;

namespace VelviLin.Tests;

public class RuleEditorTests
{
    [Fact]
    public void SeturileSeListeazaSeCreeazaSeCopiazaSeRedenumescSiIsiPastreazaStarea()
    {
        var sector = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var server = new Dictionary<string, XDocument?>
            {
                ["general"] = XDocument.Parse("""<reguli><mesaj text="a" severitate="eroare" /></reguli>"""),
                ["necitit"] = null,
            };
            SeturiReguli.Creeaza(sector, "b", new FisierReguli { Descriere = "al doilea" });
            SeturiReguli.Creeaza(sector, "a", new FisierReguli());
            var seturi = SeturiReguli.Listeaza(sector, server);
            Assert.Equal(["general", "a", "b"], seturi.Select(s => s.Nume));
            Assert.Equal("al doilea", seturi[2].Descriere);

            // setul de la server e oprit implicit; pornirea lui se scrie în setări
            SeturiReguli.SeteazaActiv(sector, seturi[0], true);
            var general = SeturiReguli.Listeaza(sector, server)[0];
            Assert.True(general.Activ);

            // copia oprește originalul, care revine la implicit: setarea lui dispare
            SeturiReguli.CopiazaDinServer(sector, general, "copie", "", opresteOriginalul: true);
            SeturiReguli.SeteazaActiv(sector, seturi[1], false);
            SeturiReguli.Redenumeste(sector, seturi[1], "a2");

            var setari = XDocument.Load(Path.Combine(sector, SeturiReguli.FisierSetari)).Root!.Elements("voi")
                .Select(v => $"{v.Attribute("set")!.Value}={v.Attribute("activ")!.Value}");
            Assert.Equal(["a2.rulexml=false"], setari);

            seturi = SeturiReguli.Listeaza(sector, server);
            Assert.Equal(["general", "a2", "b", "copie"], seturi.Select(s => s.Nume));
            Assert.False(seturi[0].Activ);
            Assert.False(seturi[1].Activ);
            var copie = seturi[3];
            Assert.True(copie.EsteCopie && copie.OriginalExista && !copie.OriginalSchimbat);
            Assert.Equal(("general", 1), (copie.CopieDupa, copie.NumarReguli));
            Assert.Equal(["copie", "b"], SeturiReguli.Plan(seturi).Select(s => s.Nume));
        }
        finally
        {
            Directory.Delete(sector, true);
        }
    }

    [Fact]
    public void FisierulSeSalveazaNeschimbatInAfaraEditarii()
    {
        var dosar = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var cale = Path.Combine(dosar, "s.rulexml");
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
            var original = File.ReadAllText(cale);
            var fisier = FisierReguli.Incarca(cale);
            Assert.Equal([TipNodRegula.Sectiune, TipNodRegula.Daca, TipNodRegula.Necunoscut, TipNodRegula.Seteaza, TipNodRegula.Comentariu],
                fisier.Noduri.Select(n => n.Tip));
            Assert.Equal("Categoria este obligatorie", fisier.Noduri[1].Descriere);

            fisier.Noduri[1].Copii[0].Text = "Categoria lipsește";
            fisier.Salveaza(cale);
            Assert.Equal(original.Replace("Lipsește categoria", "Categoria lipsește"), File.ReadAllText(cale));
        }
        finally
        {
            Directory.Delete(dosar, true);
        }
    }
}
