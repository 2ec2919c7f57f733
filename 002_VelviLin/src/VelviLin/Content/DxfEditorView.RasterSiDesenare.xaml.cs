using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using netDxf;
using netDxf.Entities;
using netDxfLocal = netDxf;
using Point = System.Windows.Point;
using VelviLin.Helpers;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Raster;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Core.Sectoare;

namespace VelviLin.Content;

public partial class DxfEditorView
{
    // ==================== RASTER ====================
    private void RasterMenu_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new RasterManagerDialog(_rasterService) { Owner = Window.GetWindow(this) };
        if (dialog.ShowDialog() != true) return;

        // Prefetch starts before the redraw so visible tiles are already loading when the frame is
        // built.
        _rasterService.PrefetchVisible(OnRasterDaDate);   // precarcă tile-urile vizibile la scara curentă
        ReimprospateazaLabelRaster();
        DesenCVM();

        var grupsVisible = _rasterService.Groups.Where(_rasterService.EffectiveVisible).ToList();
        int tilesVisible = grupsVisible.Sum(g => g.Tiles.Count);
        MessageManager.SendStatus(grupsVisible.Count == 0
            ? DxfRo.RasterInactiv
            : DxfRo.RasterStart(grupsVisible.Count, tilesVisible),
            grupsVisible.Count == 0 ? Brushes.Yellow : Brushes.Green);
    }

    // ==================== RASTER → VECTORI ============================
    private void RasterVectorize_Click(object sender, RoutedEventArgs e)
    {
        if (_vm.Mode != EditorMode.Editor || _vm.Document == null)
        {
            MessageManager.SendStatus(DxfRo.VecInDesen, Brushes.Orange);
            return;
        }
        var surse = new List<(RasterSource, RasterTile, string)>();
        var indisponibile = new List<string>();
        foreach (var g in _rasterService.Groups)
        {
            if (!_rasterService.EffectiveVisible(g)) continue;
            foreach (var t in g.Tiles)
            {
                if (!t.Visible) continue;
                // A tile that cannot be opened is listed with its reason instead of stopping the
                // whole vectorization.
                var src = _rasterService.DeschideSursa(t, out string motiv);
                if (src == null)
                    indisponibile.Add(Path.GetFileName(t.Path) + DxfRo.MotivFara + motiv + DxfRo.CalParantezaInchisa);
                else
                    surse.Add((src, t, RasterVectorizare.NumeLayer(g.Name)));
            }
        }
        if (indisponibile.Count > 0)
            MessageManager.SendMessage(DxfRo.VecIndisponibile(indisponibile.Count) + string.Join(DxfRo.Virgula, indisponibile.Take(5)), Brushes.Orange);
        if (surse.Count == 0) { MessageManager.SendStatus(DxfRo.VecFaraTeren, Brushes.Orange); return; }

        // An empty frame is passed, so the dialog gets no prior bounding area.
        System.Windows.Rect frameGlobal = System.Windows.Rect.Empty;
        string transType = NumeLayerTip(DxfRo.TipTransfer);
        var transParcels = GetParcelPolylinesForType(transType);
        var dlg = new VectorizareRasterDialog(surse, frameGlobal, AdaugRasterPreview, transParcels, transType)
        { Owner = Window.GetWindow(this) };
        bool adauga = dlg.ShowDialog() == true && dlg.DeAdaugat;
        // The preview is cleared even on cancel, so contours shown during the dialog never remain
        // on the canvas.
        AdaugRasterPreview(new List<List<Point>>());     // curăță oricum preview-ul de pe canvas
        // Nothing is written if the dialog was cancelled, not confirmed for adding, or produced no
        // contours.
        if (!adauga || dlg.Rezultat.Count == 0) return;
        AdaugRasterVector(dlg.Rezultat);
    }

    /// <summary>Poliliniile 2D de pe layerul dat, ca liste de puncte (doar cele cu cel puțin 2 vârfuri).
    /// Gol dacă nu există document sau tipul e gol.</summary>
    private List<List<Point>> GetParcelPolylinesForType(string tip)
    {
        var rezultat = new List<List<Point>>();
        if (_vm.Document == null || string.IsNullOrWhiteSpace(tip)) return rezultat;
        foreach (var p in _vm.Document.Entities.Polylines2D)
        {
            // Layer names are matched case-insensitively; a polyline with no layer never matches.
            if (!string.Equals(p.Layer?.Name, tip, StringComparison.OrdinalIgnoreCase)) continue;
            var pts = p.Vertexes.Select(v => new Point(v.Position.X, v.Position.Y)).ToList();
            // Single-vertex polylines are left out because they describe no edge.
            if (pts.Count >= 2) rezultat.Add(pts);
        }
        return rezultat;
    }

    /// <summary>Actualizează suprapunerea preview cu contururile vectorizate (fără scris în desen).</summary>
    private void AdaugRasterPreview(List<List<Point>> contururi)
    {
        _renderer.VectorizarePreview = contururi;
        DesenCVM();
    }

    /// <summary>Scrie contururile în desen ca polilinii închise, fiecare pe layerul ei (creat dacă lipsește),
    /// printr-o singură comandă anulabilă.</summary>
    private void AdaugRasterVector(List<VectorizareRasterDialog.ConturVectorizat> contururi)
    {
        if (_vm.Document == null) return;
        var entitati = new List<EntityObject>();
        foreach (var c in contururi)
        {
            var verts = c.Puncte.Select(p => new Polyline2DVertex(p.X, p.Y)).ToList();
            // A closed polyline needs at least 3 vertices to enclose an area; shorter contours are
            // dropped silently.
            if (verts.Count < 3) continue;
            var pl = new Polyline2D(verts, true);
            pl.Layer = AsiguraLayerDxf(_vm.Document, c.Layer);
            entitati.Add(pl);
        }
        if (entitati.Count == 0) return;
        // All polylines go in one paste command, so a single undo removes the whole vectorized
        // batch.
        _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, entitati, null));
        UpdateUndoRedo();
        DesenCVM();
        // The layer count is taken from all contours given, including any skipped for having fewer
        // than 3 points.
        int nLayere = contururi.Select(c => c.Layer).Distinct().Count();
        MessageManager.SendStatus(DxfRo.VecAdaugate(entitati.Count, nLayere), Brushes.Green);
    }

    private static netDxfLocal.Tables.Layer AsiguraLayerDxf(DxfDocument doc, string denumire)
    {
        // An existing layer is reused with its own color; only a newly created layer gets the
        // fixed ACI color.
        if (doc.Layers.Contains(denumire)) return doc.Layers[denumire];
        var la = new netDxfLocal.Tables.Layer(denumire) { Color = new netDxfLocal.AciColor(0, 230, 170) };
        doc.Layers.Add(la);
        return la;
    }

    /// <summary>Recalculează lista de tile-uri raster de desenat pentru zona vizibilă a canvas-ului;
    /// golește lista când nu există conținut raster vizibil.</summary>
    private void LanseazaRaster(double canvasW, double canvasH)
    {
        if (!_rasterService.HasVisibleContent)
        {
            // Clears the raster list only if it was set, so repeated redraws without raster
            // content do no extra work.
            if (_renderer.HasRaster) { _renderer.HasRaster = false; _renderer.RasterItems = new List<RasterDrawItem>(); }
            return;
        }
        // Corners are mapped from screen to DXF and then min/max-normalized, because the screen Y
        // axis may run opposite to DXF Y.
        var sStart = _vm.ScreenToDxf(0, 0);
        var sEnd = _vm.ScreenToDxf(canvasW, canvasH);
        double xMin = Math.Min(sStart.X, sEnd.X), yMin = Math.Min(sStart.Y, sEnd.Y);
        double xMax = Math.Max(sStart.X, sEnd.X), yMax = Math.Max(sStart.Y, sEnd.Y);

        // Tiles not yet loaded are requested with OnRasterDaDate as callback; when one arrives a
        // redraw is queued again.
        _renderer.RasterItems = _rasterService.BuildFrame(xMin, yMin, xMax, yMax, _vm.ZoomLevel, OnRasterDaDate);
        _renderer.HasRaster = _renderer.RasterItems.Count > 0;
    }

    /// <summary>Callback la încărcarea unui tile → redesenare pe thread-ul UI.</summary>
    private void OnRasterDaDate() => Dispatcher.BeginInvoke(DesenCVM);

    /// <summary>Eticheta raster: câte grupuri sunt vizibile efectiv.</summary>
    private void ReimprospateazaLabelRaster()
    {
        if (txtRasterLabel == null) return;
        int active = _rasterService.Groups.Count(_rasterService.EffectiveVisible);
        txtRasterLabel.Text = active <= 0 ? DxfRo.RasterFaraGrupuri : DxfRo.RasterGrupuriActive(active);
    }

    // ==================== SELECT RECTANGULAR ====================
    /// <summary>Primul colț al dreptunghiului de selectare (screen coords), recalculat din punctul DXF,
    /// deci urmează pan-ul și zoom-ul.</summary>
    private Point SelRectStartScreen => _vm.DxfToScreen(_selRectStartDxf.X, _selRectStartDxf.Y);

    /// <summary>Lasso-ul în screen coords (suprapunerea de selecție).</summary>
    private List<Point> LassoScreen()
    {
        var puncte = new List<Point>(_lassoPointsDxf.Count);
        foreach (var p in _lassoPointsDxf) puncte.Add(_vm.DxfToScreen(p.X, p.Y));
        return puncte;
    }

    /// <summary>Colțurile dreptunghiului de selecție (4 puncte), normalizate.</summary>
    private static List<Point> SelWindowQuad(Point a, Point b)
    {
        double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X);
        double y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
        return new List<Point> { new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1) };
    }

    /// <summary>Highlight-ul selecției de previzualizare: lasso (mereu crossing) ori
    /// dreptunghiul (crossing când se trage spre stânga).</summary>
    private void ActualizeazaPreviewHighlight()
    {
        if (_isLassoSelect && _lassoPointsDxf.Count >= 2)
            _vm.UpdatePreviewHighlights(LassoScreen(), true);
        else if (_isRectSelectWaitingSecondClick)
        {
            var s = SelRectStartScreen;
            _vm.UpdatePreviewHighlights(SelWindowQuad(s, _cursorScreen), _cursorScreen.X < s.X);
        }
    }

    // ==================== DISPATCHER DE REDARE ====================
    private void DesenCVM()
    {
        // Coalesces redraw requests: while one render is queued, further calls return at once, so
        // many tile loads or mouse moves produce a single redraw at Render priority.
        if (_renderPending) return;
        _renderPending = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Render, () =>
        {
            // The flag is cleared before drawing, so a DesenCVM call made during this render
            // queues a fresh pass instead of being dropped.
            _renderPending = false;
            var w = canvasBorder.ActualWidth;
            var h = canvasBorder.ActualHeight;
            // A hidden canvas has zero size; drawing would target a 0-size buffer, so the pending
            // frame is skipped.
            if (w < 1 || h < 1) return;  // canvas e ascuns → nu desena pe buffer 0-size

            bool isNegDy = false;
            if (_isSelectionRect || _isRectSelectWaitingSecondClick)
            {
                var currentScreen = _cursorScreen;
                var startScreen = SelRectStartScreen;
                // Dragging the rectangle leftwards of its start selects by crossing rather than
                // window.
                isNegDy = currentScreen.X < startScreen.X;
            }
            // Lasso selection always works as crossing, whatever the drag direction.
            if (_isLassoSelect) isNegDy = true;

            LanseazaRaster(w, h);
            _renderer.ArataManereRotire = _isRotatingText || ManereRotireDisponibile;

            using (var dc = _canvasHost.RenderOpen())
            {
                _renderer.Render(dc, w, h,
                    _cursorScreen,
                    _currentSnap,
                    (_vm.CurrentTool == EditorToolType.DrawLine || _vm.CurrentTool == EditorToolType.DrawPolyline) && _drawingPoints.Count > 0 ? _drawingPoints : null,
                    _currentSnap?.Point,
                    _measurePoints.Count > 0 ? _measurePoints : null,
                    _measurePreview,
                    (_isSelectionRect || _isRectSelectWaitingSecondClick)
                        ? SelRect()
                        : null,
                    true,
                    _isStickyVertex,
                    _stickyVertexPoly,
                    _hoveredSegmentIndex,
                    _hoveredSegmentPoly,
                    _hoveredSegmentProjection,
                    _isStickyPaste ? _stickyPasteEntities : null,
                    _isStickyPaste ? _stickyPasteCentroid : null,
                    _vm.CurrentTool == EditorToolType.TarlaBalancer && _tarlaSelectedParcels.Count > 0
                        ? _tarlaSelectedParcels
                        : null,
                    _vm.CurrentTool == EditorToolType.TarlaBalancer
                        ? _tarlaClassified
                        : null,
                    _tarlaPhase,
                    _tarlaDirPoint1,
                    (_isLassoSelect && _lassoPointsDxf.Count > 1) ? LassoScreen() : null,
                    isNegDy,
                    _vm.CurrentTool == EditorToolType.TarlaBalancer && _tarlaDividers.Count > 0
                        ? _tarlaDividers : null);
            }

            // Guards the division in the zoom percentage; the reference stays 0 until the view has
            // been initialized.
            if (_initialZoom > 0.0001)
            {
                txtZoom.Text = $"×{_vm.ZoomLevel / _initialZoom * 100:0.#}%";
            }
        });
    }

    /// <summary>Dreptunghiul fereastră/crossing de selecție în coordonate ecran, sau null dacă nu e selecție activă.</summary>
    private Rect? SelRect()
    {
        if (!_isSelectionRect && !_isRectSelectWaitingSecondClick) return null;
        Point a = SelRectStartScreen;
        return new Rect(
            Math.Min(a.X, _cursorScreen.X), Math.Min(a.Y, _cursorScreen.Y),
            Math.Abs(_cursorScreen.X - a.X), Math.Abs(_cursorScreen.Y - a.Y));
    }

    // ==================== ÎNCĂRCARE / DIMENSIUNE ====================
    private void DxfEditorView_Loaded(object sender, RoutedEventArgs e)
    {
        // Focus is taken only when FocusPastrat.EsteInZona() returns false.
        if (!FocusPastrat.EsteInZona()) Focus();
        // Loaded can fire more than once for the same view; the flag keeps SizeChanged subscribed
        // only once.
        if (!_ascultaDimensiunea)
        {
            canvasBorder.SizeChanged += CanvasBorder_SizeChanged;
            _ascultaDimensiunea = true;
        }
        if (_vm.Document != null)
        {
            if (!_vedereInitializata) InitializeazaVedere();
            DesenCVM();
        }
        ActualizeazaBaraStare();
    }

    /// <summary>La redimensionare păstrează centrul vederii; prima dimensiune validă inițializează vederea.</summary>
    private void CanvasBorder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_vm.Document == null) return;
        double wVechi = e.PreviousSize.Width;
        double hVechi = e.PreviousSize.Height;
        // A previous size under 1 pixel means the canvas was hidden or never laid out, so there is
        // no centre to keep and the view is fitted from scratch instead.
        if (wVechi < 1 || hVechi < 1 || !_vedereInitializata)
        {
            InitializeazaVedere();
            DesenCVM();
            return;
        }
        // Shifting the pan by half the size change keeps the DXF point at the view centre fixed;
        // growing the width from 800 to 1000 moves PanX by 100.
        _vm.PanX += (e.NewSize.Width - wVechi) / 2;
        _vm.PanY += (e.NewSize.Height - hVechi) / 2;
        DesenCVM();
    }

    private void InitializeazaVedere()
    {
        double w = canvasBorder.ActualWidth;
        double h = canvasBorder.ActualHeight;
        // A zero-size canvas would give a meaningless zoom; _vedereInitializata stays false so the
        // next valid SizeChanged initializes the view.
        if (w < 1 || h < 1) return;
        _vm.ZoomExtents(w, h);
        // The zoom after ZoomExtents is the 100% reference for the zoom label shown in the status
        // bar.
        _initialZoom = _vm.ZoomLevel;
        _vedereInitializata = true;
    }

    private void DupaIncarcareDocument()
    {
        UpdateUndoRedo();
        ActualizeazaPanouri();
        // The flag is reset here for the next load, while finishing the load is deferred until
        // layout at Loaded priority.
        _suppressZoomOnReload = false;
        Dispatcher.BeginInvoke(FinalizeazaIncarcarea, DispatcherPriority.Loaded);
    }

    // ==================== ROTIRE TEXT — maner vizual ====================

    /// <summary>Manerele de rotire sunt disponibile doar în modul Editor, fără tool activ
    /// și fără altă operație (lipire, drag confirmat, selecție) în curs.</summary>
    private bool ManereRotireDisponibile =>
        _vm.Mode == EditorMode.Editor && _vm.CurrentTool is EditorToolType.None or EditorToolType.Select
        && !_isStickyText && !_isStickyVertex && !_isStickyPaste
        && !(_isDraggingEntity && _dragConfirmed)
        && !_isLassoSelect && !_isRectSelectWaitingSecondClick && !_isSelectionRect;

    /// <summary>Textul selectat și vizibil al cărui maner de rotire se află sub punctul dat, sau null.</summary>
    private EntityObject? GasesteManerRotire(Point p)
    {
        // Handles are hit-tested only while no tool, paste, confirmed drag or selection is active,
        // so a click there cannot start a rotation.
        if (!ManereRotireDisponibile) return null;
        foreach (var e in _vm.Entities)
        {
            // Only texts that are selected, that have a handle, and that are visible can be
            // grabbed.
            if (!e.IsSelected || !ManerRotireText.AreManer(e.DxfEntity) || !_vm.EsteVizibila(e)) continue;
            var geom = ManerRotireText.Calculeaza(e.DxfEntity, _vm);
            if (geom.HasValue && ManerRotireText.Atinge(geom.Value, p)) return e.DxfEntity;
        }
        return null;
    }

    /// <summary>Marchează manerul de sub cursor și schimbă cursorul în mână deasupra lui.</summary>
    private void ActualizeazaHoverManer()
    {
        var x = GasesteManerRotire(_cursorScreen);
        _renderer.ManerRotireActiv = x;
        canvasBorder.Cursor = x != null ? Cursors.Hand : null;
    }

    /// <summary>Apăsare pe un maner: pornește rotirea tuturor textelor selectate, cu textul apăsat ca ancoră.</summary>
    private bool IncepeRotireText(Point p)
    {
        var a = GasesteManerRotire(p);
        var cand = a == null ? null : ManerRotireText.Calculeaza(a, _vm);
        if (cand == null) return false;
        var pivot = cand.Value.Pivot;

        _rotireTexte.Clear();
        // Every selected text with a handle rotates together and keeps its own starting rotation
        // for restore and undo.
        foreach (var e in _vm.Entities.Where(e => e.IsSelected && ManerRotireText.AreManer(e.DxfEntity)))
            _rotireTexte.Add((e.DxfEntity, ManerRotireText.Rotatie(e.DxfEntity)));
        _rotireAncora = a;
        _rotireStart = ManerRotireText.Rotatie(a);
        // The starting cursor angle around the pivot is the reference; later angles are applied
        // relative to it, so grabbing the handle makes no jump.
        _rotireUnghiStart = ManerRotireText.UnghiCursor(pivot, p);
        _rotireCurenta = _rotireStart;
        _isRotatingText = true;
        // Subscribing only once keeps repeated rotations from stacking LostMouseCapture handlers.
        if (!_rotireCaptureLegat)     // legat o singură dată
        {
            canvasBorder.LostMouseCapture += CanvasBorder_LostMouseCapture;
            _rotireCaptureLegat = true;
        }
        _renderer.ManerRotireActiv = a;
        _renderer.RotireInCurs = (NumarDxf.NormalizeazaUnghi(_rotireStart), pivot);
        txtHint.Text = _rotireTexte.Count <= 1 ? DxfRo.RotireActiva
            : DxfRo.RotireActivaMultipla(_rotireTexte.Count);
        DesenCVM();
        return true;
    }

    /// <summary>În timpul rotirii, unghiul se calculează față de poziția textului ancoră;
    /// cu Shift apăsat unghiul se aliniază.</summary>
    private void ContinuaRotireText(Point p)
    {
        if (_rotireAncora == null) return;   // nicio rotire în curs

        // The pivot is recomputed from the anchor's current DXF position on every move, so it
        // stays correct if the view pans or zooms mid-rotation; any other entity type pivots at
        // the DXF origin.
        var a = _rotireAncora switch
        {
            netDxf.Entities.Text t => (t.Position.X, t.Position.Y),
            netDxf.Entities.MText t => (t.Position.X, t.Position.Y),
            _ => (0d, 0d)
        };
        var pivot = _vm.DxfToScreen(a.Item1, a.Item2);

        // Holding Shift while moving aligns the angle; the choice is read fresh on each move, so
        // it can be toggled during a drag.
        bool snap = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        _rotireCurenta = ManerRotireText.RotatieNoua(_rotireStart, _rotireUnghiStart,
                                              ManerRotireText.UnghiCursor(pivot, p), snap);
        foreach (var (ent, _) in _rotireTexte)
            ManerRotireText.SeteazaRotatie(ent, _rotireCurenta);
        _renderer.RotireInCurs = (_rotireCurenta, pivot);
        DesenCVM();
    }

    /// <summary>
    /// Finalizează rotirea: textele revin la rotația inițială, iar rotația finală
    /// se aplică printr-o comandă anulabilă, doar dacă s-a schimbat ceva.
    /// </summary>
    private void FinalizeazaRotireText()
    {
        if (!_isRotatingText) return;
        var ent = _rotireTexte.Select(t => t.Ent).ToList();
        // Compares each text's own starting rotation with the final one, so a group rotated back
        // to where it began produces no command and no modification notice.
        var schimbat = _rotireTexte.Any(t => t.Start != _rotireCurenta);
        // Texts were rotated live while dragging; they are put back first so the command below
        // sees the original rotations and can restore them on undo.
        RestaureazaRotatiiInitiale();
        ElibereazaRotire();
        if (schimbat)
        {
            // Runs only after the live rotation is undone, so the command applies the single final
            // angle to every selected text at once.
            _vm.CommandManager.Execute(new RotateTextsCommand(_vm, ent, _rotireCurenta));
            ActualizeazaDupaModificare();
        }
        DesenCVM();
    }

    /// <summary>Anulează o rotire în curs: textele revin la rotația inițială și se eliberează mouse-ul.</summary>
    private void AnuleazaRotireText()
    {
        if (!_isRotatingText) return;
        RestaureazaRotatiiInitiale();
        ElibereazaRotire();
        // Capture is released explicitly on cancel; releasing on finish is left to the caller.
        canvasBorder.ReleaseMouseCapture();
        DesenCVM();
    }

    private void RestaureazaRotatiiInitiale()
    {
        foreach (var (ent, start) in _rotireTexte)
            ManerRotireText.SeteazaRotatie(ent, start);
    }

    private void ElibereazaRotire()
    {
        _isRotatingText = false;
        _rotireTexte.Clear();
        _rotireAncora = null;
        _renderer.RotireInCurs = null;
        _renderer.ManerRotireActiv = null;
        canvasBorder.Cursor = null;
        ActualizeazaHint();
    }

    // ==================== SECTOARE ====================

    public string? MotivCitire { get; private set; }

    public Func<string, DxfEditorView?>? FilaDeschisa { get; set; }

    public event Action<string>? DesenInruditSalvat;

    /// <summary>Plansa e deschisă în editor pentru un director de sector (nu independent).</summary>
    public bool EstePlansaSectorului => !_standalone
        && _vm.Mode == EditorMode.Editor && _folderSector != null;

    /// <summary>Eticheta scurtă a sectorului plansei, dacă există sectoare referite.</summary>
    public string? SectorScurt
    {
        get
        {
            // A standalone plan, or one with no referenced sectors, has no short label, so none is
            // returned and the district file is not read.
            if (!EstePlansaSectorului || _vm.Referinte.Count == 0) return null;
            return InfoSector.Citeste(_folderSector!)?.Scurt;
        }
    }

    /// <summary>Numărul de sectoare referite.</summary>
    public int SectoareAduse => _vm.Referinte.Count;

    /// <summary>Dacă plansa referă sectorul din directorul dat (căi comparate absolut,
    /// fără diferență de majuscule).</summary>
    public bool AduceDesenul(string cale)
    {
        return _vm.Referinte.Any(r => CaleEgala(r.Folder, cale));
    }

    /// <summary>
    /// Both paths are made absolute before comparing, so relative and absolute forms of the same
    /// folder match; GetFullPath throws on malformed paths.
    /// </summary>
    private static bool CaleEgala(string a, string b)
        => string.Equals(System.IO.Path.GetFullPath(a),
                         System.IO.Path.GetFullPath(b),
                         System.StringComparison.OrdinalIgnoreCase);

    /// <summary>Calea de district din configurare, normalizată; null dacă lipsește sau nu se poate citi.</summary>
    private static string? CaleDistrictConfigurata()
    {
        // Any failure reading or normalizing the configured district path is treated the same as a
        // missing path and gives null.
        try
        {
            return string.IsNullOrWhiteSpace(ConfigLoader.Config.districtPath) ? null
                : InfoSector.Normalizeaza(ConfigLoader.Config.districtPath);
        }
        catch (Exception) { return null; }
    }
}
