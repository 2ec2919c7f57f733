/*
 * Runs raster vectorization over a set of georeferenced image tiles and shows the resulting
 * contours on the drawing through a preview callback. The constructor stores the tiles, the screen
 * window, the callback and the imobile polygons, then fills the descriptive labels. Slider changes
 * only refresh labels. Ruleaza reads every setting on the UI thread and runs the work on a
 * background thread. That work can drop tiles whose extent misses the imobile polygons, vectorizes
 * each remaining tile, and can keep only contours that touch those polygons. AfiseazaRezultatele
 * then fills Rezultat, calls the preview and writes the report, and Adauga closes the dialog with
 * a positive result.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VelviLin.Core.DxfEditor.Raster;
using VelviLin.Core.Vectorizare;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using Rect = System.Windows.Rect;

namespace VelviLin.Content;

/// <summary>
/// Dialogul pentru vectorizarea automată a imaginilor georeferențiate bitmap:
/// operatorul reglează parametrii și vede imediat, peste planșă, rezultatul.
/// </summary>
public partial class VectorizareRasterDialog : Window
{
    /// <summary>
    /// Each entry pairs a source and tile with the layer name its contours receive. The background
    /// task reads this same list instance.
    /// </summary>
    private readonly List<(RasterSource Sursa, RasterTile Dala, string NumeLayer)> _tileuri;
    /// <summary>
    /// The screen window passed unchanged to every Vectorizeaza call. When it is empty, the
    /// description says the whole image is used.
    /// </summary>
    private readonly Rect _zona;
    /// <summary>
    /// Receives every polygon of the last run in one list. It is called from AfiseazaRezultatele,
    /// on the UI thread.
    /// </summary>
    private readonly Action<List<List<Point>>> _previzualizare;
    /// <summary>
    /// An empty list disables the checkbox, and Ruleaza also treats it as turning off both imobile
    /// filters.
    /// </summary>
    private readonly IReadOnlyList<List<Point>> _imobile;
    private readonly string _numeLayerImobile;

    /// <summary>
    /// Contururile vectorizate, așa cum apar în planșă dacă operatorul apasă «Adaugă».
    /// </summary>
    public List<ConturVectorizat> Rezultat { get; } = new();

    /// <summary>
    /// Set to true only in Adauga, together with DialogResult = true. Inchide leaves it false.
    /// </summary>
    public bool DeAdaugat { get; private set; }

    /// <summary>
    /// True from the start of Ruleaza until AfiseazaRezultatele finishes. A click in between
    /// returns without starting a second run.
    /// </summary>
    private bool _ruleaza;
    /// <summary>
    /// Number of tiles the tile filter dropped in the last run. It is written inside the background
    /// task and read after the await.
    /// </summary>
    private int _sarite;

    /// <summary>
    /// Per-tile extent listing for skipped tiles. It stays empty when no tile was skipped.
    /// </summary>
    private string _explicatieSarite = string.Empty;

    // Sliderele declanșează evenimente încă din InitializeComponent — afișajele se pot
    // actualiza abia după ce toate componentele ferestrei există.
    private bool _construit;

    public VectorizareRasterDialog(
        List<(RasterSource Sursa, RasterTile Dala, string NumeLayer)> tileuri,
        Rect zona,
        Action<List<List<Point>>> previzualizare,
        IReadOnlyList<List<Point>> imobile,
        string numeLayerImobile)
    {
        // Slider events fire inside this call while _construit is still false, so their handlers
        // return early.
        InitializeComponent();
        _tileuri = tileuri;
        _zona = zona;
        _previzualizare = previzualizare;
        _imobile = imobile;
        _numeLayerImobile = numeLayerImobile;

        // The caption shows the polygon count and layer only when polygons exist. With none, the
        // checkbox cannot be ticked.
        chkDoarImobile.Content = imobile.Count > 0
            ? $"Păstrează doar conturile care ating vârfurile inverselor imobile ({imobile.Count}, pe {numeLayerImobile})"
            : "Păstrează doar conturile care ating vârfurile inverselor imobile";
        chkDoarImobile.IsEnabled = imobile.Count > 0;

        // Coordinates use invariant formatting. At most six file names are listed; for example, 9
        // tiles give six names followed by " (+3)".
        txtDomeniu.Text = (!zona.IsEmpty
                              ? FormattableString.Invariant($"Domeniul foto al vectorizării (fereastra ecranului): {zona.Width:0.#} × {zona.Height:0.#} m, ") +
                                FormattableString.Invariant($"X {zona.Left:0.#}..{zona.Right:0.#}, Y {zona.Top:0.#}..{zona.Bottom:0.#}.\r\n") +
                                $"Imagini: {tileuri.Count} — "
                              : $"Imagini: {tileuri.Count} (întreaga imagine, fără fereastră de ecran) — ") +
                          string.Join(", ", tileuri.Select(t => Path.GetFileName(t.Sursa.FilePath)).Take(6)) +
                          (tileuri.Count > 6 ? $" (+{tileuri.Count - 6})" : "");

        // The events raised during InitializeComponent were ignored, so the labels and the enabled
        // state of the tolerance controls are brought in line once here.
        _construit = true;
        ReactualizeazaEtichetele();
        FiltruImobileSchimbat(this, new RoutedEventArgs());
    }

    /// <summary>
    /// A new options object is built from the sliders on every read, so it must be read on the UI
    /// thread. Pixel thresholds are truncated to int; for example, 2.7 becomes 2.
    /// </summary>
    private VectorizareOptiuni Optiuni => new()
    {
        PragComponentaText = (int)sliderText.Value,
        PunteIntreruperi = (int)sliderPunte.Value,
        LungimeMinimaCiot = (int)sliderCiot.Value,
        TolerantaSimplificare = sliderSimplificare.Value,
        AriaMinima = sliderArie.Value,
        InchideLaMargine = chkMargine.IsChecked == true
    };

    /// <summary>
    /// sliderArie feeds both this object and Optiuni. Any scurgeri value above zero turns splitting
    /// on and also sets the neck width.
    /// </summary>
    private OptiuniPostprocesare Curatare => new()
    {
        TolerantaSimplificare = sliderCuratare.Value,
        PragGeneralizare = sliderGeneralizare.Value,
        DesparteScurgerile = sliderScurgeri.Value > 0,
        LatimeGat = sliderScurgeri.Value,
        LatimeMaximaGol = sliderGoluri.Value,
        AriaMinima = sliderArie.Value
    };

    private void OptiuniSchimbate(object sender, RoutedPropertyChangedEventArgs<double> e) => ReactualizeazaEtichetele();

    private void ReactualizeazaEtichetele()
    {
        if (!_construit) return;
        // «0» = dezactivat
        txtPragText.Text = sliderText.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderText.Value:0.#} px");
        txtPunte.Text = sliderPunte.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderPunte.Value:0.#} px");
        txtCiot.Text = sliderCiot.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderCiot.Value:0.#} px");
        // Simplification and the imobile tolerance have no "dezactivat" text and always show a
        // number.
        txtSimplificare.Text = FormattableString.Invariant($"{sliderSimplificare.Value:0.0}");
        txtArie.Text = sliderArie.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderArie.Value:0.#} px");
        txtCuratare.Text = sliderCuratare.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderCuratare.Value:0.0} px");
        txtScurgeri.Text = sliderScurgeri.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderScurgeri.Value:0.0}");
        txtGeneralizare.Text = sliderGeneralizare.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderGeneralizare.Value:0.0}");
        txtGoluri.Text = sliderGoluri.Value <= 0 ? "dezactivat" : FormattableString.Invariant($"{sliderGoluri.Value:0.0}");
        txtTolerantaImobile.Text = FormattableString.Invariant($"{sliderTolerantaImobile.Value:0.0}");
    }

    /// <summary>
    /// Turns the tolerance label, slider and value on only while the checkbox is ticked.
    /// </summary>
    private void FiltruImobileSchimbat(object sender, RoutedEventArgs e)
    {
        if (!_construit) return;
        var activ = chkDoarImobile.IsChecked == true;
        lblTolerantaImobile.IsEnabled = activ;
        sliderTolerantaImobile.IsEnabled = activ;
        txtTolerantaImobile.IsEnabled = activ;
    }

    private async void Ruleaza(object sender, RoutedEventArgs e)
    {
        // Guards against a second run while the first is still awaiting.
        if (_ruleaza) return;

        _ruleaza = true;
        // Both buttons stay off until results arrive, so contours from an earlier run cannot be
        // added mid-run.
        btnRuleaza.IsEnabled = false;
        btnAdauga.IsEnabled = false;
        txtRaport.Text = "Se vectorizează…";

        // Parametrii se citesc pe firul UI; lucrul greu rulează într-un fir de fundal.
        var optiuni = Optiuni;
        var curatare = Curatare;
        var tileuri = _tileuri;
        var zona = _zona;
        // The filter needs both a ticked checkbox and at least one polygon.
        var doarImobile = chkDoarImobile.IsChecked == true && _imobile.Count > 0;
        var tolerantaImobile = sliderTolerantaImobile.Value;
        var imobile = _imobile;

        var rezultate = await Task.Run(() =>
        {
            // Coarse first stage: a tile is kept when some polygon's bounding box meets its
            // georeferenced extent. Without the filter, the original list is used as is.
            var candidate = doarImobile
                ? tileuri.Where(t => DalaAtingeImobile(t.Sursa, t.Dala, imobile)).ToList()
                : tileuri;
            // Counts the dropped tiles; for example, 10 tiles with 7 candidates gives 3. These
            // fields are shared with the UI thread and read only after the task completes.
            _sarite = tileuri.Count - candidate.Count;
            _explicatieSarite = _sarite > 0 ? ExplicatieSarite(tileuri, imobile) : string.Empty;

            var lista = new List<RasterVectorizare.RezultatTile>();
            foreach (var (sursa, dala, numeLayer) in candidate)
            {
                // Tiles are vectorized one after another, each with the same options and zone.
                var rezultat = RasterVectorizare.Vectorizeaza(sursa, dala, zona, optiuni, numeLayer, curatare, null);
                // Fine second stage: the result's polygon list is replaced in place by the ones
                // touching the imobile polygons within the tolerance. For example, 40 found and 12
                // kept records 28 removed.
                if (doarImobile && rezultat.Poligoane.Count > 0)
                {
                    var inainte = rezultat.Poligoane.Count;
                    var pastrate = FiltruGeometric.PastreazaCeleCareAting(rezultat.Poligoane, imobile, tolerantaImobile);
                    rezultat.Poligoane.Clear();
                    rezultat.Poligoane.AddRange(pastrate);
                    rezultat.SterseCaNuAtingImobile = inainte - pastrate.Count;
                }
                lista.Add(rezultat);
            }
            return lista;
        });

        // The continuation of an await in a UI handler normally resumes on the UI thread.
        // Otherwise the results are shown through the Dispatcher.
        if (Dispatcher.CheckAccess())
            AfiseazaRezultatele(rezultate);
        else
            Dispatcher.Invoke(() => AfiseazaRezultatele(rezultate));
    }

    /// <summary>
    /// Dacă extinderea vreunei inverse imobile (cu cel puțin trei vârfuri) cade peste dală.
    /// </summary>
    private static bool DalaAtingeImobile(RasterSource sursa, RasterTile dala, IReadOnlyList<List<Point>> imobile)
    {
        // Only bounding boxes are compared, so a polygon whose box overlaps the tile counts even
        // when its outline does not. The first hit returns true.
        var geo = RasterTileGeometry.For(sursa, dala);
        foreach (var poligon in imobile)
        {
            // Polygons with fewer than three vertices never make a tile count.
            if (poligon.Count < 3)
                continue;
            // The extremes start at opposite limits so the first vertex sets all four.
            var imobX1 = double.MaxValue;
            var imobY1 = double.MaxValue;
            var imobX2 = double.MinValue;
            var imobY2 = double.MinValue;
            foreach (var punct in poligon)
            {
                if (punct.X < imobX1) imobX1 = punct.X;
                if (punct.X > imobX2) imobX2 = punct.X;
                if (punct.Y < imobY1) imobY1 = punct.Y;
                if (punct.Y > imobY2) imobY2 = punct.Y;
            }
            if (geo.IntersectsViewport(imobX1, imobY1, imobX2, imobY2))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Explică de ce au fost sărite dale: extinderea inverselor imobile față de extinderea fiecărei dale.
    /// </summary>
    private static string ExplicatieSarite(List<(RasterSource Sursa, RasterTile Dala, string NumeLayer)> tileuri, IReadOnlyList<List<Point>> imobile)
    {
        // Unlike DalaAtingeImobile, this box covers every vertex of every polygon, including
        // polygons with fewer than three vertices.
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;
        foreach (var poligon in imobile)
        foreach (var p in poligon)
        {
            if (p.X < minX) minX = p.X;
            if (p.X > maxX) maxX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.Y > maxY) maxY = p.Y;
        }

        var sb = new StringBuilder();
        sb.AppendLine(FormattableString.Invariant($"Inversele imobile se întind pe X {minX:0.#}..{maxX:0.#}, Y {minY:0.#}..{maxY:0.#} m; dalele:"));
        // Every tile is listed, not only the skipped ones, so the two extents can be compared side
        // by side.
        foreach (var (sursa, dala, _) in tileuri)
        {
            var geo = RasterTileGeometry.For(sursa, dala);
            var numeTile = Path.GetFileName(sursa.FilePath);
            sb.AppendLine(FormattableString.Invariant($"{numeTile}: X {geo.MinX:0.#}..{geo.MaxX:0.#}, Y {geo.MinY:0.#}..{geo.MaxY:0.#} m") +
                          (geo.IsEmpty ? " (dală fără extindere georeferențiată)" : string.Empty));
        }
        return sb.ToString();
    }

    private void AfiseazaRezultatele(List<RasterVectorizare.RezultatTile> rezultate)
    {
        // Rezultat holds only the latest run. Each polygon goes, as the same list instance, both
        // into Rezultat with its tile's layer and into the preview.
        Rezultat.Clear();
        var previzualizare = new List<List<Point>>();
        foreach (var rezultat in rezultate)
        {
            foreach (var poligon in rezultat.Poligoane)
            {
                Rezultat.Add(new ConturVectorizat(rezultat.NumeLayer, poligon));
                previzualizare.Add(poligon);
            }
        }
        _previzualizare(previzualizare);
        txtRaport.Text = ConstruiesteRaport(rezultate, _sarite, _explicatieSarite);
        // Adauga is available only when at least one contour exists.
        btnAdauga.IsEnabled = Rezultat.Count > 0;
        btnRuleaza.IsEnabled = true;
        // The flag is cleared last, after the buttons are restored.
        _ruleaza = false;
    }

    /// <summary>
    /// Raportul vectorizării, pe fiecare dală: contururile găsite, ce a eliminat fiecare pas,
    /// curățarea, distribuția ariilor (minimă, mediană, maximă) și durata.
    /// </summary>
    private static string ConstruiesteRaport(List<RasterVectorizare.RezultatTile> rezultate, int sarite, string explicatieSarite)
    {
        var sb = new StringBuilder();
        // Skipped tiles are reported before the per-tile sections.
        if (sarite > 0)
        {
            sb.AppendLine($"{sarite} dale sărite: nu ating inversele imobile.");
            if (explicatieSarite.Length > 0)
                sb.Append(explicatieSarite);
            sb.AppendLine();
        }

        var totalContururi = 0;
        long totalMs = 0;
        foreach (var rezultat in rezultate)
        {
            sb.AppendLine(rezultat.NumeFisier);
            // Tiles with an error, or without Detalii, get a one-line note and are left out of the
            // totals.
            if (rezultat.Eroare != null)
            {
                sb.AppendLine($"  Eroare: {rezultat.Eroare}");
                sb.AppendLine();
                continue;
            }

            var detalii = rezultat.Detalii;
            if (detalii == null)
            {
                sb.AppendLine("  Niciun rezultat pentru această dală.");
                sb.AppendLine();
                continue;
            }

            totalContururi += rezultat.Poligoane.Count;
            totalMs += detalii.DurataMs;
            sb.AppendLine($"  Contururi: {rezultat.Poligoane.Count}");
            if (rezultat.PasReducere > 1)
                sb.AppendLine($"  Imagine citită redus, cu pasul {rezultat.PasReducere} (imagine mare)");
            sb.AppendLine($"  Layer: {rezultat.NumeLayer}");
            sb.AppendLine($"  Componente eliminate: {detalii.ComponenteEliminate}");
            sb.AppendLine($"  Cioturi tăiate: {detalii.CioturiTaiate}");
            sb.AppendLine($"  Laturi în rețea: {detalii.LaturiRetea}");
            sb.AppendLine($"  Sub aria minimă: {detalii.PoligoaneSubAriaMinima}");

            var curatare = rezultat.Curatare;
            if (curatare != null)
            {
                // The reduction is 1 − after/before; for example, 1200 → 300 shows "(−75%)" in the
                // current culture's percent format. The guard avoids dividing by zero.
                sb.AppendLine($"  Vârfuri: {curatare.VarfuriInainte} → {curatare.VarfuriDupa}" +
                              (curatare.VarfuriInainte <= 0
                                  ? string.Empty
                                  : $" (−{1d - (double)curatare.VarfuriDupa / curatare.VarfuriInainte:P0})"));
                if (curatare.Reparate > 0)
                    sb.AppendLine($"  Reparate: {curatare.Reparate}");
                if (curatare.VarfuriGeneralizate > 0)
                    sb.AppendLine($"  Vârfuri generalizate: {curatare.VarfuriGeneralizate}");
                if (curatare.TepiTaiati > 0)
                    sb.AppendLine($"  Țepi tăiați: {curatare.TepiTaiati}");
                if (curatare.Desfacute > 0)
                    sb.AppendLine($"  Desfăcute la gâtuiri: {curatare.Desfacute} → {curatare.BucatiNoi} bucăți noi");
                if (curatare.GoluriInchise > 0)
                    sb.AppendLine($"  Goluri închise: {curatare.GoluriInchise} " +
                                  FormattableString.Invariant($"({curatare.AriaGolurilor:0.##})"));
                if (curatare.GoluriLasate > 0)
                    sb.AppendLine($"  Goluri lăsate: {curatare.GoluriLasate} (peste lățimea maximă)");
                if (curatare.Aruncate > 0)
                    sb.AppendLine($"  Aruncate: {curatare.Aruncate}");
            }

            if (rezultat.SterseCaNuAtingImobile > 0)
                sb.AppendLine($"  Șterse (nu ating imobilele): {rezultat.SterseCaNuAtingImobile}");

            if (rezultat.Poligoane.Count > 0)
            {
                // Absolute values are used because the signed area depends on orientation. After
                // sorting, index Count/2 is the median, or the upper middle value when the count
                // is even (index 2 of 4).
                var arii = rezultat.Poligoane
                    .Select(p => Math.Abs(VelviLin.Core.Vectorizare.Vectorizare.AriaSemnata(p)))
                    .OrderBy(a => a)
                    .ToList();
                sb.AppendLine(FormattableString.Invariant($"  Arii: min {arii.First():0.#}") +
                              FormattableString.Invariant($", mediană {arii[arii.Count / 2]:0.#}, max {arii.Last():0.#}"));
                sb.AppendLine(FormattableString.Invariant($"  Vârfuri pe contur, în medie: {rezultat.Poligoane.Average(p => p.Count):0.#}"));
                if (detalii.PoligoaneInchisePeMargine > 0)
                    sb.AppendLine($"  Închise pe margine: {detalii.PoligoaneInchisePeMargine} " +
                                  "(verificați conturile de la marginea imaginii)");
            }

            sb.AppendLine($"  Durată: {detalii.DurataMs} ms");
            sb.AppendLine();
        }

        // The totals cover only tiles that produced Detalii.
        sb.AppendLine($"Total: {totalContururi} contururi în {totalMs} ms.");
        if (totalContururi > 0)
            sb.AppendLine("Apăsați «Adaugă» pentru a le pune în planșă.");
        else
            sb.AppendLine("Niciun contur — ajustați parametrii și rulați din nou.");
        return sb.ToString();
    }

    private void Adauga(object sender, RoutedEventArgs e)
    {
        // The caller reads DeAdaugat and Rezultat after the dialog closes.
        DeAdaugat = true;
        DialogResult = true;
        Close();
    }

    private void Inchide(object sender, RoutedEventArgs e)
    {
        // Closes without adding. DeAdaugat keeps its false value.
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// One contour to add: its point list together with the layer of the tile it came from.
    /// </summary>
    public sealed record ConturVectorizat(string Layer, List<Point> Puncte);
}
