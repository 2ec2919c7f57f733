/*
 * Handles pointer movement, snap cycling and the areas panel of the DXF editor canvas.
 * HandleMouseMove stores the cursor, converts it to drawing coordinates, resolves a snap and then
 * hands off to the first active interaction in a fixed priority order (pan, text rotation, sticky
 * text, entity drag, sticky vertex, lasso, rectangle, measure, paste), each redrawing and
 * returning. It also clears the snap-cycle state, so CycleSnap restarts from the first candidate
 * after any movement. The areas panel is rebuilt through ScheduleAreasList, which coalesces
 * requests. RebuildAreasList filters and sorts the differences from BuildAreaInfos,
 * AdaugaSectiuneArii turns them into buttons, and SelecteazaSuprafata selects and zooms on a
 * clicked group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core.DxfEditor;
using VelviLin.Helpers;
using netDxf.Entities;
using Point = System.Windows.Point;
using TextAlignment = System.Windows.TextAlignment;

namespace VelviLin.Content;

public partial class DxfEditorView
{
    /// <summary>Diferența dintre aria desenată și aria înregistrată pentru un grup de ID-uri.</summary>
    private sealed record DiferentaArie(List<int> Ids, int Diferenta);

    /// <summary>
    /// Steps through all snap candidates under the stationary cursor, one per call, showing the
    /// chosen candidate's position in the hint bar.
    /// </summary>
    private void CycleSnap()
    {
        if (!_vm.SnapEnabled) return;

        // An empty result drops the cycle state and the current snap, so the redraw shows no snap
        // marker.
        var candidates = _vm.FindAllSnaps(_cursorScreen);
        if (candidates.Count == 0)
        {
            _snapCycleIndex = -1;
            _snapCycleCandidates.Clear();
            _currentSnap = null;
            DesenCVM();
            return;
        }

        // Candidates count as the same set when counts match and the types match position by
        // position; points are not compared.
        bool sameTargets = candidates.Count == _snapCycleCandidates.Count;
        if (sameTargets)
        {
            for (int k = 0; k < candidates.Count; k++)
            {
                if (candidates[k].Type != _snapCycleCandidates[k].Type)
                {
                    sameTargets = false;
                    break;
                }
            }
        }

        // A different set restarts the cycle at its first candidate rather than continuing a stale
        // index.
        if (!sameTargets)
        {
            _snapCycleCandidates = candidates;
            _snapCycleIndex = 0;
        }
        else
        {
            // The index wraps around: with 3 candidates and index 2, (2 + 1) % 3 = 0 returns to
            // the first.
            _snapCycleIndex = (_snapCycleIndex + 1) % _snapCycleCandidates.Count;
        }

        _currentSnap = _snapCycleCandidates[_snapCycleIndex];
        string snapName = _currentSnap.Type switch
        {
            SnapType.Endpoint => "Capăt",
            SnapType.Midpoint => "Mijloc",
            SnapType.Intersection => "Intersecție",
            SnapType.Extended => "Extindere",
            SnapType.Nearest => "Nearest",
            _ => _currentSnap.Type.ToString()
        };
        // The index is shown 1-based, so the second of three candidates reads "[2/3]".
        txtHint.Text = $"CYCLE [{_snapCycleIndex + 1}/{_snapCycleCandidates.Count}] SNAP: {snapName}  |  Q = trecere stânga-dreapta";

        DesenCVM();
    }

    /// <summary>
    /// Freezing makes the brush immutable, which lets WPF skip change tracking and allows use
    /// across threads.
    /// </summary>
    private static Brush FrozenBrush(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    /// <summary>Programează (o singură dată) o reconstruire a listei de suprafețe,
    /// cu prioritatea Background a dispatcher-ului.</summary>
    private void ScheduleAreasList()
    {
        // The flag makes repeated calls before the dispatcher runs collapse into one rebuild.
        if (_listaAriiProgramata) return;
        _listaAriiProgramata = true;
        // The flag is cleared before the rebuild runs, so a rebuild triggered from inside it can
        // schedule again.
        Dispatcher.BeginInvoke(new Action(() => { _listaAriiProgramata = false; RebuildAreasList(); }), System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>Panoul „Suprafețe": secțiunea „Mai mari" și secțiunea „Mai mici" cu diferențele
    /// dintre aria desenată și aria înregistrată a parcelelor legate de documente.</summary>
    private void RebuildAreasList()
    {
        // The panel appears only in Editor mode, with a document loaded, outside standalone mode,
        // with area colouring on and at least one parcel linked to a document; otherwise it is
        // hidden and emptied.
        if (!(_vm.Mode == VelviLin.Core.DxfEditor.EditorMode.Editor && _vm.Document != null
            && !_standalone && _vm.AreaColoringEnabled && _vm.ParcelDocLinks.Count > 0))
        {
            panouArii.Visibility = Visibility.Collapsed;
            stackArii.Children.Clear();
            return;
        }

        var (diferente, comparate) = BuildAreaInfos();
        // Larger areas are sorted by largest excess first and smaller ones by largest deficit
        // first, ties broken by the lowest ID: differences +5, +12, −3 give "Mai mari" [+12, +5]
        // and "Mai mici" [−3].
        var large = diferente.Where(i => i.Diferenta > 0).OrderByDescending(i => i.Diferenta)
            .ThenBy(i => i.Ids[0]).ToList();
        var small = diferente.Where(i => i.Diferenta < 0).OrderBy(i => i.Diferenta)
            .ThenBy(i => i.Ids[0]).ToList();
        stackArii.Children.Clear();

        if (large.Count == 0 && small.Count == 0)
        {
            // No compared group means no linked document had a target area, so the panel is hidden
            // instead of claiming that everything matches.
            if (comparate == 0)
            {
                panouArii.Visibility = Visibility.Collapsed;
                return;
            }
            stackArii.Children.Add(new TextBlock
            {
                Text = "Toate suprafețele corespund", Foreground = CuloareToateBune,
                FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(4, 1, 6, 1),
                IsHitTestVisible = false,
            });
            panouArii.Visibility = Visibility.Visible;
            return;
        }
        if (large.Count > 0)
            AdaugaSectiuneArii("Mai mari", large, CuloareMaiMare, _ariiMaiMariDeschise, () => { _ariiMaiMariDeschise = !_ariiMaiMariDeschise; RebuildAreasList(); });
        if (small.Count > 0)
            AdaugaSectiuneArii("Mai mici", small, CuloareMaiMica, _ariiMaiMiciDeschise, () => { _ariiMaiMiciDeschise = !_ariiMaiMiciDeschise; RebuildAreasList(); });

        panouArii.Visibility = Visibility.Visible;
    }

    /// <summary>Compară aria desenată a fiecărei parcele legate cu aria țintă din document.
    /// Grupurile de ID-uri identice se compară o singură dată. Întoarce diferențele și numărul de grupuri comparate.</summary>
    private (List<DiferentaArie>, int) BuildAreaInfos()
    {
        var diferente = new List<DiferentaArie>();
        var vazute = new HashSet<string>();
        int comparate = 0;
        // Iterating by document ID makes the output deterministic and means the lowest-ID document
        // of a shared group is the one compared.
        foreach (var (poly, doc) in _vm.ParcelDocLinks.OrderBy(p => p.Value.ID))
        {
            var (sursa, arieTinta) = DxfEditorViewModel.ArieTinta(doc);
            // Documents with no source for a target area are neither compared nor counted.
            if (sursa == DxfEditorViewModel.SursaArieTinta.Niciuna) continue;

            var (arie, idsLegate) = _vm.AriaDeComparat(poly, doc, null);
            // The group key joins the linked IDs and the document's own ID, deduplicated and
            // sorted: linked {7, 3} with document 3 gives [3, 7] and key "3,7".
            var ids = idsLegate.Append(doc.ID).Distinct().OrderBy(x => x).ToList();
            // HashSet.Add returns false for a key already seen, so a group reached from several of
            // its documents is compared once.
            if (!vazute.Add(string.Join(",", ids))) continue;

            comparate++;
            // Only nonzero differences are kept, so every row later shown has a sign.
            if (arie != arieTinta)
                diferente.Add(new DiferentaArie(ids, arie - arieTinta));
        }
        return (diferente, comparate);
    }

    /// <summary>Buton-antet + lista de rânduri a unei secțiuni a panoului. Coloanele din stânga și din dreapta
    /// folosesc un SharedSizeGroup, astfel încât toate rândurile se aliniază.</summary>
    private void AdaugaSectiuneArii(string titlu, List<DiferentaArie> suprafete, Brush culoareItem, bool deschis, Action comuta)
    {
        // Only a section header that is not the first child gets a 4-unit top margin, separating
        // the two sections.
        var header = new Button { Style = (Style)panouArii.FindResource("SuraTitleBar"), Content = new TextBlock { Text = (deschis ? "▾ " : "▸ ") + titlu + "  (" + suprafete.Count + ")", Foreground = CuloareTitlu, FontSize = 12, FontWeight = FontWeights.SemiBold }, ToolTip = deschis ? "Restrânge lista" : "Arată lista", Margin = new Thickness(0, stackArii.Children.Count == 0 ? 0 : 4, 0, 0) };
        header.Click += (_, _) => comuta();
        stackArii.Children.Add(header);
        if (!deschis) return;

        foreach (var info in suprafete)
        {
            var cell = new Grid();
            // The first and third columns size to their content inside SharedSizeGroup groups,
            // while the middle star column absorbs the remaining width.
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TabMotiv" });
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 12 });
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TabArie" });

            var idText = new TextBlock
            {
                Text = "ID " + string.Join("–", info.Ids), Foreground = culoareItem,
                FontSize = 12,
            };
            var arieText = new TextBlock
            {
                Text = (info.Diferenta > 0 ? "+" : "-") + Math.Abs(info.Diferenta).ToString() + " mp", Foreground = culoareItem,
                FontSize = 12, FontWeight = FontWeights.SemiBold, TextAlignment = TextAlignment.Right,
            };
            Grid.SetColumn(idText, 0);
            Grid.SetColumn(arieText, 2);

            cell.Children.Add(idText);
            cell.Children.Add(arieText);

            var btn = new Button
            {
                Style = (Style)panouArii.FindResource("SuraTitleBar"), Content = cell,
                Padding = new Thickness(VitezaAutoPan, 0, 6, 0), ToolTip = info.Ids.Count > 1 ? "Selectează suprafețele" : "Selectează suprafața",
            };
            // The ID list is captured in a per-iteration local so each button's handler selects
            // its own group.
            var ids = info.Ids;
            btn.Click += (_, _) => { SelecteazaSuprafata(ids); };
            stackArii.Children.Add(btn);
        }
    }

    /// <summary>Click pe ID: selectează suprafața și face zoom pe ea;
    /// nimic de afișat → status „nu mai există".</summary>
    private void SelecteazaSuprafata(List<int> ids)
    {
        // Each linked polyline is mapped to its editor entity; OfType drops the nulls that
        // FirstOrDefault returns for polylines no longer present among the entities.
        var targets = _vm.ParcelDocLinks
            .Where(p => ids.Contains(p.Value.ID))
            .OrderBy(p => p.Value.ID)
            .Select(p => p.Key)
            .ToList()
            .Select(poly => _vm.Entities.FirstOrDefault(en => en.DxfEntity == poly))
            .OfType<VelviLin.Core.DxfEditor.EditorEntity>()
            .ToList();
        // When no entity remains, the user gets an orange status message and the panel is
        // rescheduled so stale rows can be refreshed.
        if (targets.Count == 0)
        {
            VelviLin.Helpers.MessageManager.SendStatus("Suprafața " + string.Join("–", ids) + " nu mai există pe tarlaua curentă.", Brushes.Orange);
            ScheduleAreasList();
            return;
        }
        _vm.ClearSelection();
        // Only entities accepted by EsteSelectabila are selected, but the zoom always targets the
        // lowest-ID entity found.
        foreach (var t in targets.Where(_vm.EsteSelectabila))
            _vm.SelectEntity(t);
        ZoomPeEntitate(targets[0]);
    }

    private void CanvasBorder_MouseMove(object sender, MouseEventArgs e)
    {
        var pos = e.GetPosition(canvasBorder);
        HandleMouseMove(pos);
    }

    /// <summary>
    /// Entry point for every cursor movement; each active interaction mode returns early, so a
    /// later mode never runs on the same move.
    /// </summary>
    private void HandleMouseMove(Point pos)
    {
        _cursorScreen = pos;
        var dxfPoint = _vm.ScreenToDxf(_cursorScreen.X, _cursorScreen.Y);
        OnCursorMoved();
        // Any movement cancels snap cycling, so the next CycleSnap call starts again from the
        // first candidate.
        _snapCycleIndex = -1;
        _snapCycleCandidates.Clear();

        // Invariant formatting keeps a dot as the decimal separator regardless of the UI culture.
        txtCoords.Text = FormattableString.Invariant($"PixelXY: {dxfPoint.X:F2}, {dxfPoint.Y:F2}");

        // Snapping is computed only for the drawing and measuring tools, the balancer after its
        // first phase, and the sticky modes; otherwise any earlier snap is cleared.
        if (_vm.SnapEnabled &&
            (_vm.CurrentTool == EditorToolType.DrawPolyline ||
             _vm.CurrentTool == EditorToolType.DrawLine ||
             _vm.CurrentTool == EditorToolType.DrawText ||
             _vm.CurrentTool == EditorToolType.Measure ||
             (_vm.CurrentTool == EditorToolType.TarlaBalancer && _tarlaPhase >= 1) ||
             _isStickyVertex || _isStickyText || _isStickyPaste))
        {
            // For sticky edits, the polyline or text being moved is collected and passed to
            // FindSnap with the cursor.
            System.Collections.Generic.HashSet<netDxf.Entities.EntityObject>? extra = null;
            if (_isStickyVertex && _stickyVertexPoly != null)
                extra = new System.Collections.Generic.HashSet<netDxf.Entities.EntityObject> { _stickyVertexPoly };
            else if (_isStickyText)
            {
                extra = new System.Collections.Generic.HashSet<netDxf.Entities.EntityObject>();
                if (_stickyText != null) extra.Add(_stickyText);
                if (_stickyMText != null) extra.Add(_stickyMText);
            }

            _currentSnap = _vm.FindSnap(_cursorScreen, extra);
        }
        else
        {
            _currentSnap = null;
        }

        if (_isPanning)
        {
            // The pan is the start pan plus the cursor's travel since the press: start PanX 100
            // and a cursor moving from 50 to 80 give PanX 130.
            _vm.PanX = _panStartX + (_cursorScreen.X - _panStart.X);
            _vm.PanY = _panStartY + (_cursorScreen.Y - _panStart.Y);
            // Auto-pan la marginea canvas-ului: ancora pan-ului și cursorul se deplasează cu aceeași valoare.
            var pam = AutoPanAmount(_cursorScreen);
            if (pam.X != 0 || pam.Y != 0)
            {
                // The anchor and the stored cursor are shifted by the same auto-pan amount, so the
                // offset computed on the next move includes that extra amount.
                _panStart = new Point(_panStart.X + pam.X, _panStart.Y + pam.Y);
                _cursorScreen = new Point(_cursorScreen.X + pam.X, _cursorScreen.Y + pam.Y);
            }
            DesenCVM();
            DesenCVM();
            return;
        }

        if (_isRotatingText)
        {
            ContinuaRotireText(_cursorScreen);
            return;
        }

        ActualizeazaHoverManer();

        // sticky text
        if (_isStickyText && _vm.Mode == EditorMode.Editor)
        {
            // A snap point takes precedence over the raw cursor position.
            var snapPoint = _currentSnap?.Point ?? dxfPoint;
            if (_stickyText != null)
            {
                // Only X and Y follow the cursor; the text keeps its original Z.
                _stickyText.Position = new netDxf.Vector3(snapPoint.X, snapPoint.Y, _stickyText.Position.Z);
                var editorEntity = _vm.Entities.FirstOrDefault(en => en.DxfEntity == _stickyText);
                if (editorEntity != null)
                {
                    // Bounds are recomputed after each move so the stored extents follow the
                    // text's new position.
                    editorEntity.Bounds = DxfEditorViewModel.ComputeTextBounds(_stickyText);
                }
            }
            else if (_stickyMText != null)
            {
                _stickyMText.Position = new netDxf.Vector3(snapPoint.X, snapPoint.Y, _stickyMText.Position.Z);
                var editorEntity = _vm.Entities.FirstOrDefault(en => en.DxfEntity == _stickyMText);
                if (editorEntity != null)
                {
                    editorEntity.Bounds = DxfEditorViewModel.ComputeMTextBounds(_stickyMText);
                }
            }
            DesenCVM();
            return;
        }

        // drag-to-move: dragul pornește doar după ce cursorul a depășit pragul de la punctul de start
        if (_isDraggingEntity && _vm.Mode == EditorMode.Editor)
        {
            // Until confirmed, a press that moves less than the threshold from its start only
            // redraws, so an ordinary click does not move entities.
            if (!_dragConfirmed)
            {
                var pixelDx = _cursorScreen.X - _dragStartScreen.X;
                var pixelDy = _cursorScreen.Y - _dragStartScreen.Y;
                if (pixelDx * pixelDx + pixelDy * pixelDy < VitezaAutoPan)
                {
                    DesenCVM();
                    return;
                }
                _dragConfirmed = true;
            }

            var dx = dxfPoint.X - _dragStartDxf.X;
            var dy = dxfPoint.Y - _dragStartDxf.Y;
            // Entities are already offset by the last applied delta (_liveDragDx/_liveDragDy), so
            // only the change is applied: a total dx of 5 after 3 applied offsets by 2; changes
            // under 1e-9 are skipped.
            if (Math.Abs(dx - _liveDragDx) > 1e-9 || Math.Abs(dy - _liveDragDy) > 1e-9)
            {
                var sdx = dx - _liveDragDx;
                var sdy = dy - _liveDragDy;
                foreach (var e in _vm.Entities.Where(en => en.IsSelected))
                {
                    DxfEditorViewModel.OffsetEntity(e.DxfEntity, sdx, sdy);
                    // Bounds are recomputed only for polylines, texts and multiline texts; other
                    // entity kinds keep their previous bounds.
                    e.Bounds = e.DxfEntity switch
                    {
                        netDxf.Entities.Polyline2D p => DxfEditorViewModel.ComputePolylineBounds(p),
                        netDxf.Entities.Text t => DxfEditorViewModel.ComputeTextBounds(t),
                        netDxf.Entities.MText mt => DxfEditorViewModel.ComputeMTextBounds(mt),
                        _ => e.Bounds
                    };
                }
                _liveDragDx = dx;
                _liveDragDy = dy;
            }
            DesenCVM();
            return;
        }

        // sticky vertex drag (continuous editing)
        if (_isStickyVertex && _vm.Mode == EditorMode.Editor && _stickyVertexPoly != null)
        {
            var snapPoint = _currentSnap?.Point ?? dxfPoint;
            // The grabbed vertex is moved in place to the snap point or the cursor, changing the
            // polyline immediately.
            _stickyVertexPoly.Vertexes[_stickyVertexIndex].Position = new netDxf.Vector2(snapPoint.X, snapPoint.Y);
            var editorEntity = _vm.Entities.FirstOrDefault(en => en.DxfEntity == _stickyVertexPoly);
            if (editorEntity != null)
            {
                editorEntity.Bounds = DxfEditorViewModel.ComputePolylineBounds(_stickyVertexPoly);
            }
            UpdateLiveVertexInfo();
            DesenCVM();
            return;
        }

        if (_isAwaitingSelectionMode)
        {
            // The press point is kept in drawing units and converted to screen space on each move,
            // since pan or zoom may have changed.
            var cur = _vm.DxfToScreen(_selectionModeStartDxf.X, _selectionModeStartDxf.Y);
            var dx = _cursorScreen.X - cur.X;
            var dy = _cursorScreen.Y - cur.Y;
            // 25 is the square of 5, so comparing squared distances avoids a square root.
            if (dx * dx + dy * dy > 25) // > 5 px de ecran
            {
                // Moving past the threshold turns the pending press into a lasso seeded with the
                // press point and the current point.
                _isAwaitingSelectionMode = false;
                _isLassoSelect = true;
                _lassoPointsDxf.Clear();
                _lassoPointsDxf.Add(_selectionModeStartDxf);
                _lassoPointsDxf.Add(dxfPoint);
                _vm.UpdatePreviewHighlights(GetVisiblePickedEntities(), true);
                DesenCVM();
                return;
            }
        }

        if (_isLassoSelect)
        {
            // ^1 is the last lasso point; a new point is added only when the cursor is more than 2
            // screen pixels from it, which limits the point count.
            var last = _lassoPointsDxf.Count > 0 ? _vm.DxfToScreen(_lassoPointsDxf[^1].X, _lassoPointsDxf[^1].Y) : _cursorScreen;
            if (_lassoPointsDxf.Count == 0 || DxfEditorViewModel.Distance(last, _cursorScreen) > 2)
            {
                _lassoPointsDxf.Add(dxfPoint);
                _vm.UpdatePreviewHighlights(GetVisiblePickedEntities(), true);
            }
            DesenCVM();
            return;
        }

        if (_isRectSelectWaitingSecondClick)
        {
            var start = SelRectStartScreen;
            // Dragging left of the start point passes true to the highlight preview, and dragging
            // right passes false.
            bool cr = _cursorScreen.X < start.X;
            _vm.UpdatePreviewHighlights(GetEntitiesInRect(start, _cursorScreen), cr);
            DesenCVM();
            return;
        }

        if (_isSelectionRect)
        {
            DesenCVM();
            return;
        }

        // Measure tool: display live preview segment
        if (_vm.CurrentTool == EditorToolType.Measure && _measurePoints.Count > 0)
        {
            // The preview endpoint follows the snap, or the cursor, only after the first measure
            // point is placed.
            _measurePreview = _currentSnap?.Point ?? dxfPoint;
            DesenCVM();
            return;
        }

        // sticky paste ghost preview
        if (_isStickyPaste && _stickyPasteEntities != null)
        {
            // The hint names the current snap type or says the paste will drop freely.
            if (_currentSnap != null)
            {
                txtHint.Text = $"SNAP [{_currentSnap.Type}]  |  Click = drop paste";
            }
            else
            {
                txtHint.Text = "LIBERO  |  Click = drop paste  |  ESC = cancel";
            }
            DesenCVM();
            return;
        }

        // With no special interaction active, the hovered segment and the vertex hint are
        // refreshed before the normal redraw.
        UpdateHoveredSegment();
        UpdateVertexEditingHint();
        if (_renderer.ManerRotireActiv != null)
        {
            txtHint.Text = "Alege toto din capăt (a) / mjloc (m) / înda (l) ... al elementului tau";
        }
        DesenCVM();
    }

    // Segmentul de polilinie selectată aflat sub cursor (doar în modul Edit, când nu e un vertex sub cursor).
    private void UpdateHoveredSegment()
    {
        // Hover state is reset first, so each early return leaves no stale segment highlighted.
        _hoveredSegmentIndex = -1;
        _hoveredSegmentPoly = null;
        _hoveredSegmentProjection = null;
        // Segment hover applies only in Editor mode with the Edit or Select tool, and not during
        // sticky vertex or text moves.
        if (_vm.Mode != EditorMode.Editor || _vm.CurrentTool is not (EditorToolType.Edit or EditorToolType.Select)) return;
        if (_isStickyVertex || _isStickyText) return;

        foreach (var e in _vm.Entities.Where(en => en.IsSelected))
        {
            if (e.DxfEntity is not Polyline2D poly) continue;
            // A vertex within 12 px takes precedence, so that polyline is skipped; a segment must
            // be within 10 px.
            var (vertexIndex, _) = _vm.FindClosestVertex(poly, _cursorScreen, 12d);
            if (vertexIndex >= 0) continue; // vertex sub cursor
            var (segIndex, projected, _) = _vm.FindClosestSegment(poly, _cursorScreen, 10d);
            // The first selected polyline with a segment in range wins, and its projected point is
            // kept.
            if (segIndex >= 0)
            {
                _hoveredSegmentIndex = segIndex;
                _hoveredSegmentPoly = poly;
                _hoveredSegmentProjection = projected;
                return;
            }
        }
    }
}
