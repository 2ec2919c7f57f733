/*
 * Tests DxfEditorViewModel and the sector helpers. They cover linking parcels to CGXML documents
 * by the number text inside each parcel, running several commands and undoing them all, and saving
 * through DxfFisier with detection of later changes on disk. They also cover rejecting a drawing
 * with no EOF marker, hiding entities outside immobile outlines, translating layer names by role,
 * and loading related sectors as references that keep their stored state and get unique prefixes.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Core.DxfEditor.TarlaBalancer;
using VelviLin.Core.Sectoare;
using Xunit;

namespace VelviLin.Tests;

public class DxfEditorTests
{
    /// <summary>
    /// Builds a closed square with side l whose corner is at (x, y).
    /// </summary>
    private static Polyline2D Patrat(double x, double y, double l, string layer) =>
        new([new(x, y), new(x + l, y), new(x + l, y + l), new(x, y + l)], true) { Layer = new Layer(layer) };

    [Fact]
    public void ParceleleSeLeagaDeDocumenteleCuNumarulDinEle()
    {
        var doc = new DxfDocument();
        Polyline2D a = Patrat(0, 0, 10, "PARCELE"), b = Patrat(20, 0, 10, "PARCELE"), faraText = Patrat(40, 0, 10, "PARCELE");
        foreach (var p in new[] { a, b, faraText }) doc.Entities.Add(p);
        doc.Entities.Add(new Text("101", new Vector3(5, 5, 0), 2) { Layer = new Layer("NR_CADASTRAL") });
        doc.Entities.Add(new Text("102", new Vector3(25, 5, 0), 2) { Layer = new Layer("NR_CADASTRAL") });
        var vm = new DxfEditorViewModel();
        vm.LoadDocument(doc, null);
        var d101 = new DocumentManager.CGXmlDoc(101) { IEArea = "120" };
        var d102 = new DocumentManager.CGXmlDoc(102) { IEArea = "95" };

        // Text 101 at (5,5) lies inside a and text 102 at (25,5) lies inside b; faraText contains
        // no number. Classify takes TargetArea from the linked document's IEArea, giving 120 and
        // 95, and 0 for the unlinked parcel.
        vm.LeagaParcelele([d101, d102], "PARCELE", "NR_CADASTRAL");

        Assert.Equal(2, vm.ParcelDocLinks.Count);
        Assert.Same(d101, vm.FindLinkedDoc(a));
        Assert.Same(d102, vm.FindLinkedDoc(b));
        Assert.Equal([120.0, 95.0, 0.0], ParcelClassifier.Classify([a, b, faraText], vm).Select(p => p.TargetArea));
    }

    [Fact]
    public void ComenzileSchimbaDesenulIarUndoIlReface()
    {
        var doc = new DxfDocument();
        var text = new Text("12", new Vector3(5, 5, 0), 2.5) { Layer = new Layer("PARCELE") };
        var parcela = Patrat(0, 0, 10, "PARCELE");
        doc.Entities.Add(text);
        doc.Entities.Add(parcela);
        var vm = new DxfEditorViewModel();
        vm.LoadDocument(doc, null);
        var linie = new Line(new Vector2(0, 0), new Vector2(3, 4));

        // The commands run in this order: paste the line, delete the parcel, move the text from
        // (5,5) to (7,8), then move the text and the line to layer NOU. That last step must create
        // the NOU layer.
        vm.CommandManager.Execute(new PasteEntitiesCommand(vm, [linie], null));
        vm.CommandManager.Execute(new DeleteEntitiesCommand(vm, [parcela]));
        vm.CommandManager.Execute(new MoveTextCommand(vm, text, 5, 5, 7, 8));
        vm.CommandManager.Execute(new ChangeMultipleEntitiesLayerCommand(vm, [text, linie], "NOU"));

        Assert.True(vm.IsModified);
        Assert.Single(doc.Entities.Lines);
        Assert.Empty(doc.Entities.Polylines2D);
        Assert.Equal((7.0, 8.0), (text.Position.X, text.Position.Y));
        Assert.Equal("NOU", text.Layer.Name);
        Assert.True(doc.Layers.Contains("NOU"));

        while (vm.CommandManager.CanUndo) vm.CommandManager.Undo();

        Assert.Empty(doc.Entities.Lines);
        Assert.Same(parcela, Assert.Single(doc.Entities.Polylines2D));
        Assert.Equal((5.0, 5.0), (text.Position.X, text.Position.Y));
        Assert.Equal("PARCELE", text.Layer.Name);
    }

    [Fact]
    public void SalvareaScriePlansaSiObservaSchimbareaDePeDisc()
    {
        // A random name keeps parallel runs from writing to the same file.
        var cale = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
        var doc = new DxfDocument();
        doc.Entities.Add(new Text("7", new Vector3(1, 1, 0), 2));
        Assert.True(doc.Save(cale));
        try
        {
            var vm = new DxfEditorViewModel();
            vm.LoadDocument(DxfFisier.Incarca(cale), cale);
            var text = Assert.Single(vm.Document!.Entities.Texts);
            vm.CommandManager.Execute(new EditTextValueCommand(vm, text, "8"));

            // SaveDxf returns a non-null result on success. Afterwards neither IsModified nor
            // PlansaSchimbataPeDisc may be set.
            Assert.NotNull(vm.SaveDxf());

            Assert.False(vm.IsModified || vm.PlansaSchimbataPeDisc);
            Assert.Equal("8", Assert.Single(DxfFisier.Incarca(cale).Entities.Texts).Value);
            // Moving the last-write time five minutes ahead makes the file look changed by
            // something else, which must raise PlansaSchimbataPeDisc.
            File.SetLastWriteTimeUtc(cale, DateTime.UtcNow.AddMinutes(5));
            Assert.True(vm.PlansaSchimbataPeDisc);
        }
        finally
        {
            File.Delete(cale);
            // The backup copy made when saving is deleted too, using the path from
            // CaleCopieSiguranta.
            File.Delete(DxfFisier.CaleCopieSiguranta(cale));
        }
    }

    [Fact]
    public void DesenulFaraEofNuSeDeschide()
    {
        var cale = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
        // The file contains a section but no EOF marker. Incarca must reject it with a
        // DxfFisierException whose message contains "trunchiat".
        File.WriteAllText(cale, "0\nSECTION\n2\nENTITIES\n0\nENDSEC\n");
        try
        {
            var ex = Assert.Throws<DxfFisierException>(() => DxfFisier.Incarca(cale));
            Assert.Contains("trunchiat", ex.Message);
        }
        finally { File.Delete(cale); }
    }

    [Fact]
    public void FiltrulAscundeCeEInAfaraImobilelorSiLayereleFaraRol()
    {
        var doc = new DxfDocument();
        doc.Entities.Add(Patrat(0, 0, 10, "IMOBILE"));
        var inauntru = new Text("1", new Vector3(5, 5, 0), 1) { Layer = new Layer("NR") };
        // This text sits 0.005 beyond the right edge of the square, yet it is expected to stay
        // visible, so points on or just outside the edge count as inside.
        var pePerete = new Text("2", new Vector3(10.005, 3, 0), 1) { Layer = new Layer("NR") };
        var afara = new Text("3", new Vector3(20, 5, 0), 1) { Layer = new Layer("NR") };
        var faraRol = new Text("4", new Vector3(5, 5, 0), 1) { Layer = new Layer("ALTCEVA") };
        foreach (var t in new[] { inauntru, pePerete, afara, faraRol }) doc.Entities.Add(t);
        // The role values are lower-case while the drawing's layers are upper-case, so role
        // matching must ignore case. Text "4" lies inside the square but on a layer with no role,
        // so it is hidden.
        var roluri = new Dictionary<string, string> { [FiltruSectorInrudit.RolImobile] = "imobile", ["Numere"] = "nr" };

        var ascunse = FiltruSectorInrudit.Ascunse(doc, roluri);

        Assert.Equal(new EntityObject[] { afara, faraRol }.ToHashSet(), ascunse);
    }

    [Fact]
    public void TraducereaDuceLayerulPeRolulLui()
    {
        // The first dictionary maps roles to plan layers and the second maps roles to reference
        // layers.
        var t = new TraducereLayere(
            new Dictionary<string, string> { ["Parcele"] = "PARCELE", ["Cladiri"] = "" },
            new Dictionary<string, string> { ["Parcele"] = "parc_s2", ["Cladiri"] = "CLAD_S2" });

        // PARC_S2 matches "parc_s2" regardless of case and resolves to the role Parcele and the
        // plan layer PARCELE. Cladiri has an empty plan layer, so no role is returned and the name
        // passes through unchanged.
        Assert.Equal(("Parcele", "PARCELE"), t.InPlansa("PARC_S2"));
        Assert.Equal((null, "CLAD_S2"), t.InPlansa("CLAD_S2"));
        Assert.Equal("parc_s2", t.InReferinta("parcele"));
        Assert.Null(t.LayerulRolului("Drumuri"));
    }

    [Fact]
    public void SectorulAdusPastreazaStareaSiPrefixulNuSeCiocneste()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var folder = Directory.CreateDirectory(Path.Combine(dir, "s2")).FullName;
            // The minimal sector config gives sector id 2, the commune name Vad and an IMOBILE
            // role layer.
            File.WriteAllText(Path.Combine(folder, "config.xml"),
                "<config><sector><sectorId>2</sectorId><numeComuna>Vad</numeComuna></sector>" +
                "<roluri><MainParcelPolylineLayerName>IMOBILE</MainParcelPolylineLayerName></roluri></config>");
            var info = InfoSector.Citeste(folder)!;
            // CaleInlocuita redirects the stored sector state into the temporary directory; the
            // finally block resets it so other tests use the normal location.
            StareSectoareInrudite.CaleInlocuita = Path.Combine(dir, "sectoare.json");
            var primul = new SectorReferit(info, new DxfDocument(), info.CalePlansa, default) { Vizibil = false, Blocat = false };
            primul.LayereAscunse.Add("NR");
            // Retine stores the hidden and locked state and the hidden layer "NR". Both references
            // opened later for the same folder must inherit that state, with the layer name stored
            // as "nr".
            StareSectoareInrudite.Retine(primul);

            var vm = new DxfEditorViewModel();
            vm.AdaugaReferinta(new SectorReferit(info, new DxfDocument(), info.CalePlansa, default));
            vm.AdaugaReferinta(new SectorReferit(info, new DxfDocument(), info.CalePlansa, default));

            // A second reference to the same sector gets the prefix sec2_2, so entity prefixes
            // never clash. Looking up the folder with a trailing separator still finds the first
            // reference.
            Assert.Equal(["sec2", "sec2_2"], vm.Referinte.Select(r => r.Prefix));
            Assert.Equal("sec2_2/sec2 — Vad", vm.Referinte[1].Titlu);
            Assert.All(vm.Referinte, r => Assert.False(r.Vizibil || r.Blocat));
            Assert.All(vm.Referinte, r => Assert.Contains("nr", r.LayereAscunse));
            Assert.Same(vm.Referinte[0], vm.Referinta(folder + Path.DirectorySeparatorChar));

            var linie = new Line(new Vector2(0, 0), new Vector2(1, 1));
            vm.Referinte[1].Document.Entities.Add(linie);
            // A command that deletes an entity from a reference document marks only that reference
            // as modified. Undo goes through the same CommandManager.
            vm.CommandManager.Execute(new DeleteEntitiesCommand(vm, [linie]));
            Assert.True(vm.Referinte[1].IsModified);
            Assert.False(vm.IsModified || vm.Referinte[0].IsModified);
            vm.CommandManager.Undo();
            Assert.Same(linie, Assert.Single(vm.Referinte[1].Document.Entities.Lines));
        }
        finally
        {
            StareSectoareInrudite.CaleInlocuita = null;
            Directory.Delete(dir, true);
        }
    }
}
