/*
 * Handles the editor view's command buttons and its text search: save-as DXF, reload, undo/redo,
 * zoom, snap and layer toggles, area coloring, copy/paste, delete, and import from other open
 * drawings or from a file. Most handlers change state on _vm and then call DesenCVM so the canvas
 * shows the new model. Search scans visible Text and MText entities and fills lstSearchResults
 * with items tagged by entity. Picking a result selects the entity and recenters the view through
 * QueryParcela, which sets ZoomLevel before computing PanX/PanY. Paste first tries to take CAD
 * data from the system clipboard, then falls back to the in-app clipboard.
 */
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Helpers;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using File = System.IO.File;

namespace VelviLin.Content
{
    public partial class DxfEditorView : UserControl, IDocumentInFila
    {
        /// <summary>
        /// SaveAs DXF, disponibil doar în modul Editor. Dacă desenul provenea
        /// dintr-un DWG, de aici încolo devine copie standalone.
        /// Returnează <see langword="true"/> dacă s-a salvat cu succes.
        /// </summary>
        private bool SalveazaDxfCa()
        {
            // Saving is refused when no document is loaded or outside Editor mode, and the result
            // is the same false that a cancelled dialog gives.
            if (_vm.Document == null || _vm.Mode != EditorMode.Editor)
                return false;

            // CaleDocument seeds the suggested name and folder; when it is null the dialog offers
            // "Desen_CAD.dxf" with no initial directory.
            string? caleCurenta = CaleDocument;
            // Title and suggested name depend on three states: still tied to a DWG (_caleDwg set),
            // standalone, or neither. Only a standalone drawing with no DWG gets "_CAD_3"
            // appended, e.g. a current path ending in lot.dxf suggests lot_CAD_3.dxf, while the
            // other two states suggest lot.dxf.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = _caleDwg != null
                    ? "Salvează ca Net cad cand editam — " + NumeDocument + " (DXF)"
                    : _standalone
                        ? "Salvează ca Net cad cand editam 3"
                        : "Salvează ca Net cad cand editam",
                Filter = "Desen Net cad cand editam (*.dxf)|*.dxf",
                DefaultExt = ".dxf",
                AddExtension = true,
                OverwritePrompt = true,
                FileName = caleCurenta != null
                    ? Path.GetFileNameWithoutExtension(caleCurenta) + (_caleDwg != null || !_standalone ? "" : "_CAD_3") + ".dxf"
                    : "Desen_CAD.dxf",
                InitialDirectory = caleCurenta != null ? Path.GetDirectoryName(caleCurenta) : null
            };
            // The owner window makes the dialog modal to the host; closing or cancelling it
            // returns false without touching the document.
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return false;

            // Normalizing to a full path lets the comparison with other tabs match the same file
            // written in different forms.
            var destinatie = Path.GetFullPath(dialog.FileName);
            // A file already open in another tab must not be overwritten from here. If AlteDesene
            // is null the expression is null, not true, so the check is skipped.
            if (AlteDesene?.Invoke().Any(v => EaAceeasiCale(v.CaleDocument, destinatie)) == true)
            {
                StwMessageBox(Path.GetFileName(destinatie) + " e încărcat deja ca tab separat. Închide-l mai întâi sau alege alt nume.",
                    "Salvare DXF", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            // The standalone flag and the DWG source path are captured before saving, because the
            // block below clears _caleDwg and updates the standalone state, while the status
            // message must describe the state the save started from.
            bool standalone = _standalone;
            // The source DWG path comes from _vm.FilePath, and only while the drawing is still
            // tied to a DWG.
            string? caleSursaDwg = _caleDwg != null ? _vm.FilePath : null;
            try
            {
                // A null result means SaveDxfAs wrote nothing; this is a quiet failure with no
                // message shown.
                var rezultat = _vm.SaveDxfAs(destinatie, standalone);
                if (rezultat is null) return false;
                // After a DWG-backed drawing is written as DXF it is detached: _caleDwg is
                // cleared, and the source is deleted only when EaTemporaraGeneratDeAplicatie
                // recognizes it. IO and access errors on delete are swallowed so a locked file
                // cannot turn a finished save into an error.
                if (caleSursaDwg != null)
                {
                    _caleDwg = null;
                    if (EaTemporaraGeneratDeAplicatie(caleSursaDwg))
                        try { File.Delete(caleSursaDwg); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                    // ActualizeazaCopieStandalone is passed the current mode, after _caleDwg has
                    // already been cleared.
                    ActualizeazaCopieStandalone(_vm.Mode);
                }
                MessageManager.SendStatus(standalone
                    ? "Salvat DXF (net cad cand editam3) cu bunuri_imobile: " + destinatie + "." + AvertizareSnap(rezultat)
                    : "Salvat DXF cu bunuri_imobile: " + destinatie + " (editor)." + AvertizareSnap(rezultat),
                    Brushes.Green);
                // Subscribers are told the document state changed only after the save succeeded.
                StareSchimbata?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from saving or detaching is reported to the user and turned into
                // false; nothing is rethrown.
                AnuntaEroareEditor(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds a note to the save status only when the result reports cleaned layer-state entries.
        /// Zero or less yields an empty string, so the message ends after the path. With
        /// IntrariStariLayerCuratate = 3 the count 3 is written into the note.
        /// </summary>
        private static string AvertizareSnap(VelviLin.Core.DxfEditor.RezultatSalvareDxf r)
        {
            if (r.IntrariStariLayerCuratate <= 0) return string.Empty;
            return $" (am curățat intrările {r.IntrariStariLayerCuratate} varianta/e ⸘-suffix din registrul " +
                   "de stări de layer, altfel AutoCAD le respinge la import — desenul intern-db-ul existent conține entries "+
                   "și pentru layer-uri șterse).";
        }

        /// <summary>
        /// Errors are reported twice: a red status line and a modal box that carries the exception
        /// message.
        /// </summary>
        private void AnuntaEroareEditor(Exception ex)
        {
            MessageManager.SendStatus("Eroare la salvare DXF: " + ex.Message, Brushes.Red);
            StwMessageBox(ex.Message + "\n\nUndo (Ctrl+Z) restaurează starea anterioară dacă merge actualizarea. întreabă administratorul polish dacă mai merge reproducer.", "Eroare la salvare DXF", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Confirmation is asked only when _vm.IsModified; any answer other than Yes leaves the
        /// document as it is. The status line appears only when Reload returns true.
        /// </summary>
        private void Reload_Click(object? sender, RoutedEventArgs? e)
        {
            if (_vm.IsModified)
            {
                var res = StwMessageBox(NumeDocument + " — pierzi modificările nesalvate. Continuăm?",
                    "Reîncarcă", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res != MessageBoxResult.Yes) return;
            }
            if (Reload())
                MessageManager.SendStatus("S-a reîmprospătat viewer-ul DXF din fișierul sursă.", Brushes.Yellow);
        }

        /// <summary>
        /// Undo goes through the command manager; DesenCVM then redraws the restored state.
        /// </summary>
        private void BtnUndo_Click(object? sender, RoutedEventArgs e)
        {
            _vm.CommandManager.Undo();
            DesenCVM();
        }

        /// <summary>
        /// Redo mirrors undo: command manager first, then redraw.
        /// </summary>
        private void BtnRedo_Click(object? sender, RoutedEventArgs e)
        {
            _vm.CommandManager.Redo();
            DesenCVM();
        }

        private void BtnZoomFit_Click(object? sender, RoutedEventArgs e)
        {
            // A zero ActualWidth means the canvas has no layout size yet, so the view is not
            // initialized from an empty area.
            if (canvasBorder.ActualWidth <= 0) return;
            InitializeazaVedere();
            DesenCVM();
            // Satellite text is refreshed only while the satellite layer is active, because the
            // visible area just changed.
            if (_satelliteActive) ActualizeazaTextSatelit();
        }

        private void BtnSnap_Click(object? sender, RoutedEventArgs e)
        {
            snapPopup.IsOpen = !snapPopup.IsOpen;
        }

        /// <summary>
        /// One handler for every snap checkbox. It copies all of them into _vm each time, not just
        /// the sender, so the model always matches the whole panel. A checkbox that is still null
        /// reads as unchecked.
        /// </summary>
        private void ChkSnap_Sync(object? sender, RoutedEventArgs e)
        {
            // The handler may fire before _vm exists; it then does nothing.
            if (_vm == null) return;
            _vm.SnapEnabled = chkSnap?.IsChecked == true;
            _vm.SnapEndpoint = chkSnapEnd?.IsChecked == true;
            _vm.SnapMidpoint = chkSnapMid?.IsChecked == true;
            _vm.SnapNearest = chkSnapNear?.IsChecked == true;
            _vm.SnapIntersection = chkSnapInt?.IsChecked == true;
            _vm.SnapExtended = chkSnapExt?.IsChecked == true;

            if (btnSnapDropdown != null)
            {
                // The button label follows only the master snap switch, not the individual modes.
                btnSnapDropdown.Content = _vm.SnapEnabled ? "Snap (pornit)" : "Snap (oprit)";
            }
        }

        private void CmbActiveLayer_Changed(object? sender, SelectionChangedEventArgs e)
        {
            // Any selection that is not an EditorLayer, such as null, is ignored, so the previous
            // active layer stays.
            if (cmbActiveLayer.SelectedItem is EditorLayer selectedLayer)
            {
                _vm.ActiveLayer = selectedLayer;
            }
        }

        /// <summary>
        /// Turning coloring on calls ColoreazaArieDeLaAnexa and turning it off resets the colors;
        /// SetNetCad and the redraw run in both cases.
        /// </summary>
        private void ChkAreaColoring_Changed(object? sender, RoutedEventArgs e)
        {
            if (_vm == null) return;
            _vm.AreaColoringEnabled = chkAreaColoring?.IsChecked == true;
            if (_vm.AreaColoringEnabled) ColoreazaArieDeLaAnexa();
            else DezColoreazaArieDeLaAnexa();
            SetNetCad();
            DesenCVM();
        }
        /// <summary>
        /// Every key in ParcelDocLinks is set back to ByLayer, so those entities take their layer
        /// color again; nothing happens without a document.
        /// </summary>
        private void DezColoreazaArieDeLaAnexa()
        {
            if (_vm.Document == null) return;
            foreach (var kvp in _vm.ParcelDocLinks)
                kvp.Key.Color = netDxf.AciColor.ByLayer;
        }
        /// <summary>
        /// Button state and tooltips are read from the command manager; when an action is available
        /// the tooltip names the command that undo or redo would apply.
        /// </summary>
        private void UpdateUndoRedo()
        {
            btnUndo.IsEnabled = _vm.CommandManager.CanUndo;
            btnRedo.IsEnabled = _vm.CommandManager.CanRedo;
            btnUndo.ToolTip = _vm.CommandManager.CanUndo
                ? $"Undo: {_vm.CommandManager.UndoDescription} (Ctrl+Z)"
                : "Undo (Ctrl+Z) — nimic de desfăcut";
            btnRedo.ToolTip = _vm.CommandManager.CanRedo
                ? $"Redo: {_vm.CommandManager.RedoDescription} (Ctrl+Y)"
                : "Redo (Ctrl+Y) — nimic de refăcut";
        }

        // --- Search ---

        private void BtnSearch_Click(object? sender, RoutedEventArgs e)
        {
            // Toggles the panel; focus and select-all happen only on opening, so typing replaces
            // the previous query.
            searchPanel.Visibility = searchPanel.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
            if (searchPanel.Visibility == Visibility.Visible)
            {
                txtSearchBox.Focus();
                txtSearchBox.SelectAll();
            }
        }

        private void TxtSearchBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Every text change reruns the full search over all entities.
            PerformSearch();
        }

        private void TxtSearchBox_KeyDown(object? sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape hides the panel and gives keyboard focus back to this view.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                searchPanel.Visibility = Visibility.Collapsed;
                Focus();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Jump to first result
                if (lstSearchResults.Items.Count > 0)
                {
                    // Enter always goes to the first result, whatever is currently selected.
                    lstSearchResults.SelectedIndex = 0;
                    DisplaySelectedEntityInXaml();
                }
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                // Move to next result
                if (lstSearchResults.Items.Count > 0)
                {
                    // Down wraps from the last item to the first. With nothing selected
                    // SelectedIndex is -1, so Down lands on item 0.
                    int nextIdx = lstSearchResults.SelectedIndex + 1;
                    if (nextIdx >= lstSearchResults.Items.Count) nextIdx = 0;
                    lstSearchResults.SelectedIndex = nextIdx;
                    // ScrollIntoView keeps the newly selected result visible in the list.
                    lstSearchResults.ScrollIntoView(lstSearchResults.SelectedItem);
                    DisplaySelectedEntityInXaml();
                }
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                // Move to previous result
                if (lstSearchResults.Items.Count > 0)
                {
                    // Up wraps from the first item to the last. With nothing selected, -1 - 1 = -2
                    // is below 0, so Up lands on the last item.
                    int prevIdx = lstSearchResults.SelectedIndex - 1;
                    if (prevIdx < 0) prevIdx = lstSearchResults.Items.Count - 1;
                    lstSearchResults.SelectedIndex = prevIdx;
                    lstSearchResults.ScrollIntoView(lstSearchResults.SelectedItem);
                    DisplaySelectedEntityInXaml();
                }
                e.Handled = true;
            }
        }

        private void PerformSearch()
        {
            // Results and the recenter target are cleared first, so stale entries never survive a
            // new query, even an empty one.
            lstSearchResults.Items.Clear();
            _currentSearchEntity = null;
            btnSearchRecenter.IsEnabled = false;

            // A query of only spaces counts as empty: the counter is blanked and the list stays
            // empty.
            string query = txtSearchBox?.Text?.Trim() ?? "";
            if (string.IsNullOrEmpty(query))
            {
                txtSearchCount.Text = "";
                return;
            }

            var matches = new List<(EditorEntity, string display)>();

            foreach (var ent in _vm.Entities)
            {
                // Entities for which EsteVizibila is false are skipped, so results match what is
                // drawn.
                if (!_vm.EsteVizibila(ent)) continue;

                string? txtValue = null;

                // Only Text and MText are checked; every other entity type leaves txtValue null
                // and can never match.
                if (ent.DxfEntity is netDxf.Entities.Text dxfText)
                {
                    txtValue = dxfText.Value;
                }
                else if (ent.DxfEntity is netDxf.Entities.MText dxfMText)
                {
                    txtValue = dxfMText.Value;
                }

                // The match is a case-insensitive ordinal substring test, e.g. "lot" matches "LOT
                // 12".
                if (txtValue != null && txtValue.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string displayStr = $"\"{txtValue}\" ({ent.LayerName})";
                    matches.Add((ent, displayStr));
                }
            }

            foreach (var match in matches)
            {
                // The entity is kept in Tag, so a selected item maps straight back to its entity
                // without index bookkeeping.
                var item = new ListBoxItem
                {
                    Content = match.display,
                    Tag = match.Item1,
                    FontSize = 11,
                    Foreground = FindResource("TextPrimary") as Brush,
                    Padding = new Thickness(4, 2, 4, 2),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };

                lstSearchResults.Items.Add(item);
            }

            // The counter is written for every non-empty query, including "0 găsite".
            txtSearchCount.Text = $"{matches.Count} găsite";
        }

        private void LstSearchResults_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            DisplaySelectedEntityInXaml();
        }

        private void BtnSearchRecenter_Click(object? sender, RoutedEventArgs e)
        {
            // Recenter reruns QueryParcela on the last result shown, bringing it back after the
            // user has panned or zoomed away.
            if (_currentSearchEntity != null)
                QueryParcela(_currentSearchEntity);
        }

        private void DisplaySelectedEntityInXaml()
        {
            // Only an item whose Tag holds an EditorEntity has any effect; with no selection
            // nothing changes.
            if (lstSearchResults.SelectedItem is ListBoxItem item &&
                item.Tag is EditorEntity ent)
            {
                // The selection is cleared first and the entity is selected only if
                // EsteSelectabila allows it. The view still centers on it and recenter is enabled,
                // so non-selectable text can still be located.
                _vm.ClearSelection();
                if (_vm.EsteSelectabila(ent))
                    _vm.SelectEntity(ent);

                _currentSearchEntity = ent;
                btnSearchRecenter.IsEnabled = true;
                QueryParcela(ent);
            }
        }

        private void QueryParcela(EditorEntity ent)
        {
            double viewW = canvasBorder.ActualWidth;
            double viewH = canvasBorder.ActualHeight;
            // A canvas under one pixel in either direction would give a meaningless zoom, so
            // nothing changes.
            if (viewW < 1 || viewH < 1) return;

            // The center is taken from Bounds, with Y measured down from Bottom. Example: Left
            // 100, Width 20 gives centX 110.
            double centX = ent.Bounds.Left + ent.Bounds.Width / 2.0;
            double centY = ent.Bounds.Bottom - ent.Bounds.Height / 2.0;
            double eW = ent.Bounds.Width;
            double eH = ent.Bounds.Height;

            double newZoom;
            // If either side is larger than 0.5 units, zoom so the box, each side floored at 0.5
            // and multiplied by 4, fits the view. Example: view 800x600, entity 50x10: qW 200, qH
            // 40, fitX 4, fitY 15, so zoom 4, inside 0.001 to 5.
            if (eW > 0.5 || eH > 0.5)
            {
                // Fit entity so it fills a quarter of the view
                double qW = Math.Max(eW, 0.500) * 4.0;
                double qH = Math.Max(eH, 0.500) * 4.0;
                double fitX = viewW / qW;
                double fitY = viewH / qH;
                newZoom = Math.Min(fitX, fitY);
                // The computed zoom is then clamped to 0.001..5.0, so a huge entity cannot zoom to
                // nothing and a tiny one cannot zoom without bound.
                newZoom = Math.Max(newZoom, 0.001);
                newZoom = Math.Min(newZoom, 5.0);
            }
            else
            {
                // Point entity or very small: keep current zoom within limits
                newZoom = Math.Clamp(_vm.ZoomLevel, 0.05, 2.0);
            }

            // Zoom is stored before the pan is computed, and the pan formulas read _vm.ZoomLevel
            // back rather than newZoom, so they use whatever value the property holds.
            _vm.ZoomLevel = newZoom;

            // Center on entity and flip the Y centered coordinate to the pan layout
            _vm.PanX = viewW / 2.0 - centX * _vm.ZoomLevel;
            // Y takes the opposite sign from X because the pan places drawing Y upward on a screen
            // whose Y grows downward. Continuing the example: PanX = 400 - 110 × 4 = -40.
            _vm.PanY = viewH / 2.0 + centY * _vm.ZoomLevel;

            DesenCVM();
            if (_satelliteActive) ActualizeazaTextSatelit();
        }

        private void SearchPanel_Close_Click(object? sender, RoutedEventArgs e)
        {
            searchPanel.Visibility = Visibility.Collapsed;
            // Closing forgets the recenter target and returns focus to the view; the result list
            // itself is left as it was.
            _currentSearchEntity = null;
            Focus();
        }

        private void BtnSelectAll_Click(object? sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        private void SelectAll()
        {
            // Select all edit-able entities
            foreach (var ent in _vm.Entities)
            {
                // Entities with a Referinta and non-selectable ones are skipped. Matches are added
                // to the current selection, which is not cleared first.
                if (ent.Referinta == null && _vm.EsteSelectabila(ent))
                {
                    ent.IsSelected = true;
                }
            }
            // IsSelected is set directly on each entity, so a single change notification is sent
            // after the loop.
            _vm.NotifySelectionChanged();
            DesenCVM();
        }

        private void BtnCopy_Click(object? sender, RoutedEventArgs e)
        {
            CopySelection();
        }

        private void BtnPasteMenu_Click(object? sender, RoutedEventArgs e)
        {
            ShowPasteMenu();
        }

        private void BtnPaste_Click(object? sender, RoutedEventArgs e)
        {
            PasteClipboard();
        }

        private void BtnDelete_Click(object? sender, RoutedEventArgs e)
        {
            DeleteSelection();
        }

        private void CopySelection()
        {
            // NumeDocument is recorded as the clipboard source; a count of zero produces no status
            // message.
            int count = _vm.CopySelectedToClipboard(NumeDocument);
            if (count > 0)
            {
                MessageManager.SendStatus(
                    $"Clipboard: {count} entități copiate din {NumeDocument}." + " Ctrl+V le lipește în orice desen deschis.",
                    Brushes.Yellow);
            }
        }

        /// <summary>
        /// Builds the clipboard description: the count, with a singular form for exactly 1 and
        /// plural for others, including 0. A source equal to NumeDocument, ignoring case, reads
        /// "din același desen"; an empty source gives only the count.
        /// </summary>
        private string DescriereClipboard()
        {
            string sursa = DxfEditorViewModel.SursaClipboard;
            string descriere = _vm.Clipboard.Count != 1
                ? $"{_vm.Clipboard.Count} entități"
                : "1 entitate";
            if (!string.IsNullOrEmpty(sursa))
            {
                if (!string.Equals(sursa, NumeDocument, StringComparison.OrdinalIgnoreCase))
                    return descriere + " din " + sursa;
                return descriere + " din același desen";
            }
            return descriere;
        }

        /// <summary>
        /// Returns true only when the system clipboard held CAD data that yielded no entities,
        /// meaning the paste must stop. It is skipped outside Editor mode or when
        /// ClipboardCad.Secventa equals SecventaClipboardSistem. A successful take returns false,
        /// so the caller goes on with the freshly filled _vm.Clipboard.
        /// </summary>
        private bool PreiaClipboardSistem()
        {
            if (_vm.Mode != EditorMode.Editor || ClipboardCad.Secventa == DxfEditorViewModel.SecventaClipboardSistem)
                return false;

            var rezultat = ClipboardCad.Citeste();
            if (!rezultat.AreDateCad)
                return false;

            var entitati = rezultat.Entitati;
            if (entitati != null && entitati.Count > 0)
            {
                _vm.PuneInClipboard(entitati, "Clipboard sistem");
                MessageManager.SendStatus(
                    $"Clipboard: {entitati.Count} entități preluate din clipboard-ul sistemului ({rezultat.Mesaj}).",
                    Brushes.Yellow);
                return false;
            }

            // Only this failure path calls MarcheazaClipboardSistemCitit, then shows the reader's
            // own message in orange.
            DxfEditorViewModel.MarcheazaClipboardSistemCitit();
            MessageManager.SendStatus("Clipboard: " + rezultat.Mesaj, Brushes.Orange);
            return true;
        }

        /// <summary>
        /// True means the paste should stop. The system clipboard is tried first, then an empty
        /// in-app clipboard stops it with a hint.
        /// </summary>
        private bool ClipboardIndisponibil()
        {
            if (PreiaClipboardSistem())
                return true;
            if (_vm.Clipboard.Count > 0)
                return false;
            MessageManager.SendStatus("Clipboard-ul e gol — copiază întâi entități (Ctrl+C).", Brushes.Orange);
            return true;
        }

        private void PasteClipboard()
        {
            // The order of the checks matters: mode, then clipboard, then sector choice, so the
            // sector prompt appears only when there is something to paste. Cancelling the sector
            // choice stops the paste.
            if (_vm.Mode != EditorMode.Editor || ClipboardIndisponibil() || !AlegeSectorDestinatie(out SectorReferit? sectorDest))
                return;

            string sursa = DescriereClipboard();
            _vm.PasteFromClipboard(true, null, sectorDest);
            DesenCVM();
            // The message names the destination sector's Titlu only when one was chosen.
            MessageManager.SendStatus(
                "Paste: " + sursa + " lipite" + (sectorDest != null ? " → sectorul " + sectorDest.Titlu + "." : "."),
                Brushes.Green);
        }

        /// <summary>
        /// Opens a small menu whose disabled first item shows the clipboard contents; the two paste
        /// items go to their own click handlers.
        /// </summary>
        private void ShowPasteMenu()
        {
            if (ClipboardIndisponibil())
                return;

            var meniu = new ContextMenu
            {
                Background = FindResource("PanelBackground") as Brush,
                Foreground = FindResource("TextPrimary") as Brush,
                BorderBrush = FindResource("BorderColor") as Brush,
            };
            var titlu = new MenuItem
            {
                Header = "Clipboard (" + DescriereClipboard() + ")",
                IsEnabled = false,
                Foreground = FindResource("TextSecondary") as Brush,
            };
            meniu.Items.Add(titlu);
            meniu.Items.Add(new Separator());

            var lipeste = new MenuItem
            {
                Header = "Lipește",
                InputGestureText = "Ctrl+V",
            };
            lipeste.Click += MeniuLipeste_Click;
            meniu.Items.Add(lipeste);

            var lipestePeLoc = new MenuItem
            {
                Header = "Lipește pe loc",
                InputGestureText = "Ctrl+Shift+V",
            };
            lipestePeLoc.Click += MeniuLipestePeLoc_Click;
            meniu.Items.Add(lipestePeLoc);

            meniu.IsOpen = true;
        }

        /// <summary>
        /// Delegates to ShowPasteMenu with no extra checks.
        /// </summary>
        private void OpenPasteMenu()
        {
            ShowPasteMenu();
        }

        private void DeleteSelection()
        {
            // An empty selection is a no-op. Deletion runs as a DeleteEntitiesCommand through the
            // command manager, so Undo can restore it.
            var selected = _vm.GetSelectedEntities();
            if (selected.Count == 0) return;

            // The command receives the underlying DxfEntity objects, not the EditorEntity
            // wrappers.
            var entities = selected.Select(e => e.DxfEntity).ToList();
            var command = new DeleteEntitiesCommand(_vm, entities);
            _vm.CommandManager.Execute(command);
            DesenCVM();
        }

        private void BtnImport_Click(object? sender, RoutedEventArgs e)
        {
            ArataMeniuImport();
        }

        private void ArataMeniuImport()
        {
            // Import is offered only in Editor mode; otherwise an orange status explains why.
            if (_vm.Mode != EditorMode.Editor)
            {
                MessageManager.SendStatus("Disponibil doar în modul Editor.", Brushes.Orange);
                return;
            }

            // Other open drawings are filtered by EsteSursaImport. If AlteDesene is null or none
            // qualify, the menu is skipped and import goes straight to the file path.
            var desene = AlteDesene?.Invoke().Where(EsteSursaImport).ToList()
                ?? new List<DxfEditorView>();
            if (desene.Count == 0)
            {
                ImportaDinFisier();
                return;
            }

            // The menu opens at the mouse pointer over the canvas.
            var meniu = new ContextMenu
            {
                Background = FindResource("PanelBackground") as Brush,
                Foreground = FindResource("TextPrimary") as Brush,
                BorderBrush = FindResource("BorderColor") as Brush,
                PlacementTarget = canvasBorder,
                Placement = PlacementMode.MousePoint,
            };
            meniu.Items.Add(new MenuItem
            {
                Header = "Desene deschise:",
                IsEnabled = false,
                Foreground = FindResource("TextSecondary") as Brush,
            });
            meniu.Items.Add(new Separator());

            foreach (var desen in desene)
            {
                // Unsaved drawings get " *" in the header and a note in the tooltip next to their
                // path; the icon glyph depends on EsteDinSector.
                var item = new MenuItem
                {
                    Header = desen.IsModified ? desen.NumeDocument + " *" : desen.NumeDocument,
                    ToolTip = desen.IsModified ? desen.CaleDocument + " (modificări nesalvate)" : desen.CaleDocument,
                    Icon = new TextBlock
                    {
                        Text = desen.EsteDinSector ? "\uE80F" : "\uE8A5",
                        FontFamily = new FontFamily("Segoe MDL2 Assets"),
                        FontSize = 12,
                    },
                };
                // Each foreach iteration has its own desen variable, so every lambda imports its
                // own drawing.
                item.Click += (_, _) => ImportaDinDesen(desen);
                meniu.Items.Add(item);
            }

            meniu.Items.Add(new Separator());
            // "Din fișier..." is always added last, so importing from a file is still possible
            // when other drawings are listed.
            var dinFisier = new MenuItem
            {
                Header = "Din fișier...",
            };
            dinFisier.Click += ImportaDinFisier_Click;
            meniu.Items.Add(dinFisier);

            meniu.IsOpen = true;
        }
    }
}
