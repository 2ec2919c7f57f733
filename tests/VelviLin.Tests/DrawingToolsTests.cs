/*
 * Tests drawing tools on in-memory netDxf documents built from rectangles and texts. The tools
 * covered are PftpTool, GenereazaGeometriiIeTool reading a .ups CGXML file,
 * NetTopology.SplitPolygonByLines, TarlaBalancerEngine resizing and then restoring parcels, and
 * undo of DeleteLayerCommand. The Dreptunghi and Text helpers put each entity on a new Layer
 * object with the given name.
 */
using FunctionLibrary;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Core.DxfEditor.TarlaBalancer;
using Xunit;

namespace VelviLin.Tests;

public class DrawingToolsTests
{
    /// <summary>
    /// The vertices run (x0,y0), (x1,y0), (x1,y1), (x0,y1). Passing inchis as false leaves the
    /// outline open.
    /// </summary>
    private static Polyline2D Dreptunghi(double x0, double y0, double x1, double y1, string layer, bool inchis = true) =>
        new([new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1)], inchis) { Layer = new Layer(layer) };

    private static Text Text(string valoare, double x, double y, string layer) =>
        new(valoare, new Vector3(x, y, 0), 2) { Layer = new Layer(layer) };

    [Fact]
    public void Pftp_imparte_imobilul_intre_cele_doua_contururi_care_il_acopera()
    {
        var doc = new DxfDocument();
        doc.Entities.Add(Dreptunghi(0, 0, 100, 100, "Imobile"));
        doc.Entities.Add(Text("7", 50, 50, "Id_imobile"));
        doc.Entities.Add(Dreptunghi(0, 0, 60, 100, "Vectorizat"));
        doc.Entities.Add(Text("A", 30, 50, "Texte"));
        doc.Entities.Add(Dreptunghi(60, 0, 100, 100, "Vectorizat"));
        doc.Entities.Add(Text("B", 80, 50, "Texte"));

        // The immobile 7 measures 100 by 100. It is covered by Vectorizat contours A, from x 0 to
        // 60, and B, from x 60 to 100.
        var r = PftpTool.Calculeaza(doc, new OptiuniPftp());

        var rand = Assert.Single(r.Randuri);
        // The expected area is 100 × 100 = 10000. Both contours count as sources, and their shares
        // of 60% and 40% give a coverage of 1.0.
        Assert.Equal(("7", 10000.0, 2), (rand.Imobil, Math.Round(rand.Arie), r.SurseFolosite));
        Assert.Contains("A", rand.Lista);
        Assert.Contains("B", rand.Lista);
        Assert.Equal(1.0, rand.Acoperire, 2);
        Assert.Single(r.TexteNoi);
    }

    [Fact]
    public void GeometriiIe_construieste_terenul_si_textul_din_fisierul_ie()
    {
        string folder = Directory.CreateTempSubdirectory("ie").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "50321.ups"), """
                <CGXML>
                  <Land><LANDID>1</LANDID><E2IDENTIFIER>50321</E2IDENTIFIER><MEASUREDAREA>1000</MEASUREDAREA></Land>
                  <Points><LANDID>1</LANDID><NO>1</NO><X>0</X><Y>0</Y></Points>
                  <Points><LANDID>1</LANDID><NO>2</NO><X>40</X><Y>0</Y></Points>
                  <Points><LANDID>1</LANDID><NO>3</NO><X>40</X><Y>25</Y></Points>
                  <Points><LANDID>1</LANDID><NO>4</NO><X>0</X><Y>25</Y></Points>
                </CGXML>
                """);
            var doc = new DxfDocument();
            // The rectangle on PARCELE, from (-1,-1) to (41,26), encloses the 40 by 25 land of the
            // file named 50321.ups. The land outline with four vertices and a text containing
            // 50321 are expected as new entities.
            doc.Entities.Add(Dreptunghi(-1, -1, 41, 26, "PARCELE"));

            var imobile = GenereazaGeometriiIeTool.CitesteImobile(doc, "PARCELE");
            var rezultat = GenereazaGeometriiIeTool.Calculeaza(folder, imobile);
            var entitati = GenereazaGeometriiIeTool.PregatesteEntitati(doc, rezultat);

            Assert.Single(rezultat.Terenuri);
            var teren = Assert.Single(entitati.Noi.OfType<Polyline2D>(), p => p.Layer.Name == GenereazaGeometriiIeTool.LayerTeren);
            Assert.Equal(4, teren.Vertexes.Count);
            Assert.Contains(entitati.Noi.OfType<Text>(), t => t.Layer.Name == GenereazaGeometriiIeTool.LayerTexte && t.Value.Contains("50321"));
        }
        finally
        {
            // The temporary folder is removed even when an assertion fails.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void SplitPolygonByLines_taie_parcela_in_doua_dupa_linia_care_o_traverseaza()
    {
        var parcela = Dreptunghi(0, 0, 100, 50, "P");
        var linie = new Polyline2D([new(30, -10), new(30, 60)], false);
        var departe = new Polyline2D([new(200, 0), new(200, 50)], false);

        // The line at x 30 crosses the 100 by 50 rectangle, giving 30 × 50 = 1500 and 70 × 50 =
        // 3500. The line at x 200 lies outside and adds no piece.
        var bucati = NetTopology.SplitPolygonByLines(parcela, [linie, departe]);

        Assert.Equal([1500.0, 3500.0], bucati.Select(b => Math.Round(b.Area)).Order());
    }

    [Fact]
    public void Tarla_retaie_trei_parcele_la_suprafetele_tinta()
    {
        var doc = new DxfDocument();
        // The strips are 30, 30 and 40 wide and 100 high, so their current areas are 3000, 3000
        // and 4000. The targets 2500, 3500 and 4000 also total 10000. The road rectangle runs
        // along the top edge.
        var contururi = new[] { Dreptunghi(0, 0, 30, 100, "PARCELE"), Dreptunghi(30, 0, 60, 100, "PARCELE"), Dreptunghi(60, 0, 100, 100, "PARCELE") };
        var drum = Dreptunghi(0, 100, 100, 105, "DRUM");
        foreach (var c in contururi) doc.Entities.Add(c);
        doc.Entities.Add(drum);
        double[] tinte = [2500, 3500, 4000];
        var parcele = contururi.Select((c, i) => new TarlaParcel
        {
            Poly = c, Label = "P" + (i + 1), Type = ParcelType.Primary, TargetArea = tinte[i],
            CurrentArea = ParcelClassifier.ComputeArea(c), OriginalArea = ParcelClassifier.ComputeArea(c),
        }).ToList();

        // DetectBoundaryDirection returns a nullable value; for these vertical shared edges the
        // test expects one to be found.
        var directie = TarlaBalancerEngine.DetectBoundaryDirection(contururi)!.Value;
        var r = TarlaBalancerEngine.RunSplit(parcele, [drum], directie, doc, new TarlaBalancerOptions());

        Assert.True(r.Success, r.Report);
        Assert.All(r.CorrectedParcels, p => Assert.InRange(p.CurrentArea - p.TargetArea, -0.5, 0.5));
        // The drawing must end with four polylines: three parcels and the road. After
        // RestoreOriginalState the original contour objects must be back in the document.
        Assert.Equal(4, doc.Entities.Polylines2D.Count());
        TarlaBalancerEngine.RestoreOriginalState(r, doc);
        Assert.All(contururi, c => Assert.Contains(c, doc.Entities.Polylines2D));
    }

    [Fact]
    public void StergereaLayerului_muta_entitatile_pe_0_iar_undo_le_intoarce()
    {
        var doc = new DxfDocument();
        var text = Text("1", 1, 1, "VECHI");
        doc.Entities.Add(text);
        // LoadDocument receives a null path because the drawing never came from a file.
        var vm = new DxfEditorViewModel();
        vm.LoadDocument(doc, null);

        // MutaPeLayer0 moves the text to layer "0" and removes the layer; undo must restore both.
        vm.CommandManager.Execute(new DeleteLayerCommand(vm, "VECHI", ModStergereLayer.MutaPeLayer0));
        Assert.Equal(("0", false), (text.Layer.Name, doc.Layers.Contains("VECHI")));

        vm.CommandManager.Undo();
        Assert.Equal(("VECHI", true), (text.Layer.Name, doc.Layers.Contains("VECHI")));
    }
}
