/*
 * Covers sector-level work on cadastral documents: fitting parcel areas to a total, reading and
 * renaming the dosar list, matching PDFs and planning a verification sample, filling a Word
 * template, grouping the parts of a dosar, shifting and exporting IDs, comparing with IE data,
 * explaining rule errors, and grouping CGXMLs that have no dosar. Most tests build small CGXmlDoc
 * objects in memory and write files only to fresh temporary directories. Manager supplies a
 * CGDocManager that holds just the given documents, for code that needs one.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.CompilerServices;
using DocumentManager;
using Land = DxfClasses.Land;
using Person = DxfClasses.Person;
using Registration = DxfClasses.Registration;
using Deed = DxfClasses.Deed;
using PresetManager;
using VelviLin.Core.FunctionLibrary;
using VelviLin.Core.Verificare;
using Xunit;

namespace VelviLin.Tests;

public class SectorTests
{
    [Fact]
    public void AriaLuataDinPrimaParcelaTreceLaUrmatoareaCandNuAjunge()
    {
        // Cutting parcels of 10 and 100 down to a total of 50 is expected to drop parcel 1 and
        // leave parcel 2 with area 50.
        var parcele = new List<DxfClasses.Parcel> { new(10, "A", false, "1"), new(100, "A", false, "2") };
        AriiParcele.AjusteazaLaTotal(parcele, 50);
        Assert.Equal(("2", 50), (Assert.Single(parcele).number, parcele[0].Area));
    }

    [Fact]
    public void ListaDeDosareSeCitesteSiUnDosarSeRedenumeste()
    {
        string cale = Path.Combine(Directory.CreateTempSubdirectory().FullName, Dosar.FisierLista);
        // The list uses bracketed dosar numbers as sections and key=value lines. The assertions
        // show both sections still read with a line starting with ; placed between them.
        File.WriteAllText(cale, "[15]\nActe=C;1/2001\nArieLegala=500\n; nota\n[16]\nParcele=300,A,false\n");
        var dosare = Dosar.CitesteLista(cale);
        Assert.Equal(("C;1/2001", "500", "300,A,false"), (dosare["15"].Acte, dosare["15"].ArieLegala, dosare["16"].Parcele));

        // A non-null result is a refusal. Renaming 15 to the existing 16 is refused and leaves 15
        // in place. Renaming it to 17 succeeds, keeps the entry's position in the key order and
        // updates its NrDosar. A dosar that is not in the list is refused.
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
        // x.pdf has no number and is reported as unmatched, while 01.pdf maps to the same id as
        // 1.pdf and is reported as a duplicate. 2_CF.pdf ends up in neither list.
        var pdf = VerificareSector.PotrivestePdf(new[] { "1.pdf", "2_CF.pdf", "3.pdf", "4.pdf", "5.pdf", "x.pdf", "01.pdf" }, new HashSet<int> { 1, 2, 3, 4, 5, 6 });
        Assert.Equal(new[] { "x.pdf", }, pdf.Necorelate);
        Assert.Equal(new[] { "01.pdf" }, pdf.Duble);

        // With a population of 5 and 50 percent, the requested size is 3, so 2.5 is rounded up,
        // and the seeded Random makes the draw repeatable. Id 2 has an IE Part III source and is
        // checked only for that, never drawn. Id 6 is listed as having no IE dosar and has no PDF,
        // so it gets only FaraDosarIe and no path.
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
            // The first paragraph splits {NRDOSAR} across two Text elements. The expected "Dosar
            // 15 la " shows that the placeholder is joined before it is replaced, and that {UAT},
            // which has no value, becomes empty.
            doc.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Dosar {NR"), new Text("DOSAR} la {UAT}"))),
                new Paragraph(new Run(new Text("Vanzatori: (|Name| {Name} |Pren| {Pren})")))));
        }
        // The dictionary fills single placeholders, and the list of rows fills the repeated
        // (|Name| ... |Pren| ...) group, so both rows' given names must appear in the second
        // paragraph.
        DocxTemplateEngine.FillTemplate(sablon, iesire, new() { ["NRDOSAR"] = "15" },
            new() { new() { ["ND"] = "1", ["Name"] = "Pop", ["Pren"] = "Ion", ["CNP"] = "180" }, new() { ["ND"] = "2", ["Name"] = "Pop", ["Pren"] = "Ana", ["CNP"] = "280" } });

        using var rezultat = WordprocessingDocument.Open(iesire, false);
        var texte = rezultat.MainDocumentPart!.Document!.Body!.Elements<Paragraph>().Select(p => p.InnerText).ToList();
        Assert.Equal("Dosar 15 la ", texte[0]);
        Assert.Contains("Pop", texte[1]);
        Assert.Contains("Ana", texte[1]);
        Assert.Contains("Ion", texte[1]);
        // No placeholder brace may remain in any paragraph.
        Assert.DoesNotContain("{", string.Concat(texte));
    }
    // CGDocManager se încarcă din LoadDatabase, care nu rulează aici (mesajele cu pensule WPF): un manager gol.
    private static CGDocManager Manager(params CGXmlDoc[] docs)
    {
        // GetUninitializedObject skips every constructor, and xmlDocList is then set by reflection
        // to the documents keyed by ID.
        var m = (CGDocManager)RuntimeHelpers.GetUninitializedObject(typeof(CGDocManager));
        typeof(CGDocManager).GetProperty(nameof(CGDocManager.xmlDocList))!.SetValue(m, docs.ToDictionary(d => d.ID));
        return m;
    }

    /// <summary>
    /// Every document gets legal area 1200, while Area is the measured value that the grouping adds
    /// up.
    /// </summary>
    private static CGXmlDoc Doc(int id, string dosar, string parte, int arie) =>
        new(id) { NrDosar = dosar, dosarPieceNR = parte, land = new Land { landId = id, legalArea = "1200", Area = arie } };

    [Fact]
    public void TreiPartiAleUnuiDosarFormeazaUnGrupImpartit()
    {
        // Dosar 15 has three parts, given out of order, with areas 200, 300 and 500, so the group
        // totals 1000 and lists parts 1, 2, 3. Doc 4 belongs to dosar 16 and has no part number.
        var docs = new[] { Doc(3, "15", "3", 200), Doc(1, "15", "1", 300), Doc(2, "15", "2", 500), Doc(4, "16", null!, 90) };
        var grup = PartiDosar.Grupeaza(docs).Single(g => g.Cheie == "15");
        Assert.Equal((TipGrupParti.Dosar, true, 1000, 1), (grup.Tip, grup.EsteImpartit, grup.ArieMasurataTotala, grup.PrimaParte!.ID));
        Assert.Equal(new[] { 1, 2, 3 }, grup.Parti.Select(d => d.ID));
        // docs[2] is the part with ID 2, so its other parts are 1 and 3, which is also the list
        // the note names.
        Assert.Equal(new[] { 1, 3 }, grup.CelelalteParti(docs[2]));
        Assert.Equal("Scris la notarul public si modificat Nr. hot. 1, 3", PartiDosar.NoteCuDiferentaSuprafata(docs[2], grup, []));
        // La o nouă rulare, nota scrisă înainte se înlocuiește, nu se repetă.
        docs[2].land.notes = "Teren imprejmuit. Scris la notarul public si modificat Nr. hot. 1, 3";
        Assert.Equal("Teren imprejmuit. Scris la notarul public si modificat Nr. hot. 1, 3", PartiDosar.NoteCuDiferentaSuprafata(docs[2], grup, []));
        // Cu o parte a dosarului în alt sector, totalul părților (1000) față de aria din act (1200) intră în notă.
        Assert.EndsWith("1, 3 Diferenta de suprafata", PartiDosar.NoteCuDiferentaSuprafata(docs[2], grup, [new IdentificatorParte("15", "4")]));
    }

    [Fact]
    public void OffsetulMutaIdurileSiCaileIarUnulPreaMicEsteRefuzat()
    {
        var doc = Doc(12, "15", "1", 10);
        doc.CGDxfPath = Path.Combine("desene", "12.dxf");
        // An offset of 100 moves both the ID 12 and the land ID to 112, and renames the DXF file
        // to 112 in the same directory.
        OffsetIdCgxml.DecaleazaDocument(doc, 100);
        Assert.Equal((112, 112, "desene"), (doc.ID, doc.land.landId, Path.GetDirectoryName(doc.CGDxfPath)));
        Assert.Equal("112", Path.GetFileNameWithoutExtension(doc.CGDxfPath));

        var m = Manager(Doc(5, "1", "1", 10), Doc(9, "2", "1", 10));
        // An offset of -5 would bring ID 5 down to 0. The call is expected to throw, and the
        // unchanged keys show that nothing was shifted.
        Assert.Throws<OffsetIdException>(() => OffsetIdCgxml.Executa(m, -5, false, Directory.CreateTempSubdirectory().FullName));
        Assert.Equal(new[] { 5, 9 }, m.xmlDocList.Keys.Order());
    }

    [Fact]
    public void ExportulScrieCateUnFisierCgxmlPeId()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        var a = Doc(120, "15", "1", 40);
        var b = Doc(7, "15", "2", 40);
        // b is built as 7 and realigned to 121. The file name and the reloaded land ID both show
        // 121, so RealignIds moves the land ID too.
        b.RealignIds(121);
        // An empty manager is enough here because the documents to export are passed in directly.
        Manager().ExportDocuments([a, b], dir, cuDataDeAzi: true);
        Assert.Equal(new[] { "120.cgxml", "121.cgxml" }, Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        var reluat = new CGXmlDoc();
        reluat.LoadFromFile(Path.Combine(dir, "121.cgxml"));
        Assert.Equal(121, reluat.land.landId);
    }

    [Fact]
    public void ComparatiaCuIeGasesteProprietarulSchimbatSiInscriereaStearsa()
    {
        Person Pers(string nume, string cnp) => new() { LastName = nume, FirstName = "A", IdCode = cnp };
        Registration Reg(string drept, string act, Person p) => new() { RightType = drept, deed = new Deed { DeedNumber = act }, Persons = [p] };
        // The current side has a PROPRIETATE with deed 155 owned by Pop, plus an IPOTECA. IE has
        // the same deed owned by Ion, so 155 is expected as Modificat with Ion added and Pop
        // removed, and the IPOTECA as Eliminat.
        var acum = new CGXmlDoc(1) { registrations = [Reg("PROPRIETATE", "155", Pers("Pop", "1800101010011")), Reg("IPOTECA", "20", Pers("Banca", "0"))] };
        var ie = new CGXmlDoc(1) { registrations = [Reg("PROPRIETATE", "155", Pers("Ion", "1900101010011"))] };

        var rezultat = new ComparatieImportIE(acum);
        ComparaImobilIE.Compara(acum, ie, rezultat);
        // The test calls StabilesteStare after Compara, and only then reads Stare and the count of
        // removed registrations.
        rezultat.StabilesteStare();
        Assert.Equal(new[] { TipSchimbare.Modificat, TipSchimbare.Eliminat }, rezultat.Inscrieri.Select(i => i.Tip));
        Assert.Equal(new[] { (TipSchimbare.Adaugat, "1900101010011"), (TipSchimbare.Eliminat, "1800101010011") },
            rezultat.Inscrieri[0].Persoane.Select(p => (p.Tip, p.Cod)));
        Assert.Equal((StareComparatieIE.Modificari, 1), (rezultat.Stare, rezultat.InscrieriEliminate));
    }

    [Fact]
    public void GreseliRegulilorDoarInIeDauExplicatia()
    {
        var reguli = System.Xml.Linq.XDocument.Parse($"""
            <reguli><pentruFiecare colectie="parcels"><daca conditie="{RuleEngine.ConstanteCatalog.PrefixElement}.useCat === 'X'">
              <mesaj text="Categorie gresita" severitate="eroare" guid="useCat" />
            </daca></pentruFiecare></reguli>
            """);
        // Ca GreseliReguli.DinReguli(doc, seturi, ...), fara SimulareReguli (care numeste tipuri WPF): regulile pe o copie, mesajele duse pe original.
        GreseliReguli Greseli(CGXmlDoc doc)
        {
            // The rules run on a clone. HartaCopieOriginal maps the clone's objects back to the
            // originals, so each message is attached to the original parcel, which lets Explicatie
            // below take the original parcels.
            var copie = PresetReader.CloneazaDocument(doc);
            var motor = new RuleEngine.RuleEngineCompiled(copie) { TrimiteInBaraDeMesaje = false };
            motor.ExecuteRulesFromXDocument(reguli);
            var g = new GreseliReguli();
            g.AdaugaMesaje(motor.Rezultate.Select(m => new RuleEngine.MesajSimulare(m.Text, m.Severitate, "set", null!, null!, m.Sursa, m.Context)), GreseliReguli.HartaCopieOriginal(copie, doc));
            return g;
        }
        var acum = new CGXmlDoc(1) { parcels = [new DxfClasses.Parcel { useCat = "A" }] };
        var ie = new CGXmlDoc(1) { parcels = [new DxfClasses.Parcel { useCat = "X" }] };

        // The IE side is passed first. Only the IE parcel has category X, so the CGXML side has no
        // errors. The useCat passed to Explicatie is also the message's guid value.
        var greseli = new GreseliComparatie(Greseli(ie), Greseli(acum));

        Assert.True(greseli.InCgxml.EsteGol);
        Assert.Equal("Categorie gresita", greseli.Explicatie(acum.parcels[0], ie.parcels[0], "useCat"));
    }

    [Fact]
    public void GrupulFaraDosarIeAdunaCgxmlurileCuAcelasiIe()
    {
        CGXmlDoc Doc(int id, string ie, string dosar, bool activ) => new(id) { electronicID = ie, NrDosar = dosar, ActiveIeID = activ };
        // Doc 2 has a dosar and doc 4 has another IE, so only 1 and 3 form the group. Doc 1 is the
        // only member with ActiveIeID set and is the reference. A lone document gives no group.
        var grup = GrupFaraDosarIe.Construieste([Doc(3, "IE7", null, false), Doc(1, "IE7", null, true), Doc(2, "IE7", "D1", true), Doc(4, "IE9", null, true)]);
        Assert.Equal(new[] { 1, 3 }, grup!.Membri.Select(m => m.Doc.ID));
        Assert.Equal((1, 1, 1), (grup.Referinta.ID, grup.InMajoritate, grup.Diferite));
        Assert.Null(GrupFaraDosarIe.Construieste([Doc(4, "IE9", null, true)]));
    }
}
