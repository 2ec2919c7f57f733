using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentManager;
using VelviLin.Core.FunctionLibrary;
using VelviLin.Core.Verificare;
using Xunit;

namespace VelviLin.Tests;

public class SectorTests
{
    [Fact]
    public void ListaDeDosareSeCitesteSiUnDosarSeRedenumeste()
    {
        string cale = Path.Combine(Directory.CreateTempSubdirectory().FullName, Dosar.FisierLista);
        File.WriteAllText(cale, "[15]\nActe=C;1/2001\nArieLegala=500\n; nota\n[16]\nParcele=300,A,false\n");
        var dosare = Dosar.CitesteLista(cale);
        Assert.Equal(("C;1/2001", "500", "300,A,false"), (dosare["15"].Acte, dosare["15"].ArieLegala, dosare["16"].Parcele));

        Assert.NotNull(RedenumireDosar.Muta(dosare, dosare["15"], "16"));
        var d15 = dosare["15"];
        Assert.Null(RedenumireDosar.Muta(dosare, d15, "17"));
        Assert.Equal(new[] { "17", "16" }, dosare.Keys);
        Assert.Equal("17", d15.NrDosar);
        Assert.NotNull(RedenumireDosar.Muta(dosare, new Dosar { NrDosar = "99" }, "98"));
    }

    [Fact]
    public void PlanulIaEsantionulSiToateCuParteaIII()
    {
        var pdf = VerificareSector.PotrivestePdf(new[] { "1.pdf", "2_CF.pdf", "3.pdf", "4.pdf", "5.pdf", "x.pdf", "01.pdf" }, new HashSet<int> { 1, 2, 3, 4, 5, 6 });
        Assert.Equal(new[] { "x.pdf", }, pdf.Necorelate);
        Assert.Equal(new[] { "01.pdf" }, pdf.Duble);

        var plan = VerificareSector.Planifica(pdf, new Dictionary<int, SursaParteaIII> { [2] = SursaParteaIII.Ie },
            ModEsantion.Procent, 50, new Random(1), new HashSet<int> { 6 });
        Assert.Equal((5, 3), (plan.Populatie, plan.MarimeCeruta));
        Assert.Equal(3, plan.InEsantion);
        Assert.DoesNotContain(plan.Elemente, e => e.Motiv.HasFlag(MotivVerificare.Esantion) && e.Id is 2 or 6);
        Assert.Equal(MotivVerificare.ParteaIII, plan.Elemente.Single(e => e.Id == 2).Motiv);
        Assert.Equal((MotivVerificare.FaraDosarIe, (string?)null), plan.Elemente.Single(e => e.Id == 6) is var e6 ? (e6.Motiv, e6.CalePdf) : default);
    }

    [Fact]
    public void SablonulDocxSeCompleteaza()
    {
        string dir = Directory.CreateTempSubdirectory().FullName, sablon = Path.Combine(dir, "s.docx"), iesire = Path.Combine(dir, "o.docx");
        using (var doc = WordprocessingDocument.Create(sablon, WordprocessingDocumentType.Document))
        {
            doc.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Dosar {NR"), new Text("DOSAR} la {UAT}"))),
                new Paragraph(new Run(new Text("Vanzatori: (|Name| {Name} |Pren| {Pren})")))));
        }
        DocxTemplateEngine.FillTemplate(sablon, iesire, new() { ["NRDOSAR"] = "15" },
            new() { new() { ["ND"] = "1", ["Name"] = "Pop", ["Pren"] = "Ion", ["CNP"] = "180" }, new() { ["ND"] = "2", ["Name"] = "Pop", ["Pren"] = "Ana", ["CNP"] = "280" } });

        using var rezultat = WordprocessingDocument.Open(iesire, false);
        var texte = rezultat.MainDocumentPart!.Document!.Body!.Elements<Paragraph>().Select(p => p.InnerText).ToList();
        Assert.Equal("Dosar 15 la ", texte[0]);
        Assert.Contains("Pop", texte[1]);
        Assert.Contains("Ana", texte[1]);
        Assert.Contains("Ion", texte[1]);
        Assert.DoesNotContain("{", string.Concat(texte));
    }
}
