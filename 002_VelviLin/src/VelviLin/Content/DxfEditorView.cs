/*
 * Provides the editor view's handling of satellite background tiles, of referenced drawings from
 * related sectors, and of switching to another sector's drawing. Tile loading cancels any earlier
 * request so only the latest viewport is drawn. Reference sync drops references no longer in the
 * related group, then loads the missing ones one after another. Switching loads the target
 * drawing, or reuses an already loaded reference, before resetting the editor state. It then
 * reloads unmodified references from disk, and a flag stops that reload from running twice at
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Satellite;
using VelviLin.Core.Sectoare;
using VelviLin.Helpers;

namespace VelviLin.Content
{
    public partial class DxfEditorView : UserControl, IDocumentInFila
    {
        private enum OptiuneConflict
        {
            Suprascrie,
            Reincarca,
            Anuleaza,
        }

        /// <summary>
        /// Actualizează tile-urile satelit pentru viewport-ul curent.
        /// </summary>
        private async Task IncarcaSateliteAsync()
        {
            if (!_satelliteActive)
                return;

            var w = canvasBorder.ActualWidth;
            var h = canvasBorder.ActualHeight;
            // A size under one pixel means the canvas has no usable area yet, so there is nothing
            // to fetch.
            if (w < 1 || h < 1)
                return;

            // Cancelling the previous request stops a slower, older result from replacing tiles
            // for a newer viewport. The token is kept in a local because a later call replaces the
            // field.
            _satelliteCts?.Cancel();
            _satelliteCts = new CancellationTokenSource();
            var token = _satelliteCts.Token;

            // Viewport in coordonate DXF
            var topLeftDxf = _vm.ScreenToDxf(0, 0);
            var bottomRightDxf = _vm.ScreenToDxf(w, h);
            // Min and Max order the corners whichever way the screen-to-DXF mapping flips the
            // axes.
            double minX = Math.Min(topLeftDxf.X, bottomRightDxf.X);
            double minY = Math.Min(topLeftDxf.Y, bottomRightDxf.Y);
            double maxX = Math.Max(topLeftDxf.X, bottomRightDxf.X);
            double maxY = Math.Max(topLeftDxf.Y, bottomRightDxf.Y);

            // Zoom level bazat pe câți metri reprezintă viewport-ul
            int zoom = SatelliteMapService.CalculateZoomLevel(maxX - minX, w);
            _lastSatelliteZoom = zoom;

            try
            {
                var tiles = await _satelliteService.GetVisibleTilesAsync(minX, minY, maxX, maxY, zoom);
                // This check comes after the await because a newer call may have cancelled this
                // one while it waited.
                if (token.IsCancellationRequested)
                    return;

                _renderer.SatelliteTiles = tiles;
                DesenCVM();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Errors are reported only while this request is still the current one.
                if (!token.IsCancellationRequested)
                    MessageManager.SendStatus(baa.cal.BkB() + ex.Message, Brushes.Red);
            }
        }

        /// <summary>
        /// Încarcă plansele referite (rudele) ale sectorului curent și scoate
        /// referințele care nu mai fac parte din grup.
        /// </summary>
        public async Task IncarcaReferinte()
        {
            if (!EstePlansaSectorului)
                return;

            var serviciu = SectoareInrudite.Instance;
            // If the service's current sector is another folder, references are left as they are
            // and only the follow-up refresh runs.
            if (!InfoSector.AcelasiFolder(serviciu.SectorCurent, _folderSector))
            {
                DupaSchimbareaReferintelor();
                return;
            }

            // ToList takes a snapshot because ScoateReferinta changes the collection during the
            // loop.
            foreach (var sector in _vm.Referinte
                .Where(r => !serviciu.Rude.Any(m => InfoSector.AcelasiFolder(m.Folder, r.Folder)))
                .ToList())
            {
                // Modified references offer a save first. They are removed whatever the answer.
                if (sector.IsModified &&
                    StwMessageBox(sector.Titlu + baa.cal.Bkb(), baa.cal.BkC(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    SalveazaReferinta(sector);

                _vm.ScoateReferinta(sector);
            }

            // Error entries for folders that left the group are dropped, so those folders are
            // tried again if they rejoin.
            foreach (var folder in _eroriInrudite.Keys
                .Where(k => !serviciu.Rude.Any(m => InfoSector.AcelasiFolder(m.Folder, k)))
                .ToList())
                _eroriInrudite.Remove(folder);

            var neplansate = serviciu.Rude
                .Where(r => !string.IsNullOrEmpty(r.Folder))
                .ToList();

            // Folders already loaded, still loading, or failed before are skipped. The rest are
            // awaited one at a time.
            foreach (var item in neplansate)
            {
                if (_vm.Referinta(item.Folder) != null
                    || _seIncarca.Contains(item.Folder)
                    || _eroriInrudite.ContainsKey(item.Folder))
                    continue;

                await AduceSectorulInrudit(item.Folder);
            }

            DupaSchimbareaReferintelor();
            DesenCVM();
        }

        private async Task<bool> TreciPePlansaInrudita(string folderNou)
        {
            if (!EstePlansaSectorului || _vm.Document == null)
                return false;

            var info = InfoSector.Citeste(_folderSector!);
            // If the current sector's info cannot be read, the switch stops before anything
            // changes.
            if (info == null)
            {
                MessageManager.SendStatus(baa.cal.Bkc() + _folderSector + baa.cal.BkD(), Brushes.Red);
                return false;
            }

            var sector = _vm.Referinta(folderNou);
            if (sector == null)
            {
                // A target that is not loaded yet must have readable info and an existing drawing
                // file. Otherwise the switch quietly returns false.
                var infoNou = InfoSector.Citeste(folderNou);
                if (infoNou == null || !File.Exists(infoNou.CalePlansa))
                    return false;

                try
                {
                    var stampDisc = DxfEditorViewModel.StampDisc(infoNou.CalePlansa);
                    // The file is parsed on the thread pool so the UI stays responsive.
                    var continutNou = await Task.Run(() =>
                        DxfFisier.Incarca(infoNou.CalePlansa));

                    sector = new SectorReferit(infoNou, continutNou, infoNou.CalePlansa, stampDisc);
                }
                catch (Exception ex)
                {
                    MessageManager.SendStatus(baa.cal.Bkd() + infoNou.Eticheta +
                        baa.cal.BIR() + ex.Message,
                        Brushes.Red);
                    return false;
                }
            }

            // The editor state is reset only after the target drawing is in hand, so a failed load
            // leaves the current drawing untouched.
            GolesteOperatiaCurenta();
            _folderSector = InfoSector.Normalizeaza(folderNou);
            _eroriInrudite.Clear();

            _vm.TreciPePlansa(sector, info);
            aN();
            V();
            ActualizeazaSelectorulLayerActiv();
            z();
            DesenCVM();
            StareSchimbata?.Invoke();
            // Reîncarcă de pe disc desenele referințelor nemodificate.
            await ReincarcaDeLaDiscAsync();

            return true;
        }

        private async Task ReincarcaDeLaDiscAsync()
        {
            // _verificaDiscul blocks overlapping runs, and the finally block clears it even after
            // an exception.
            if (_verificaDiscul || !EstePlansaSectorului)
                return;
            _verificaDiscul = true;
            try
            {
                var referite = _vm.Referinte.Where(r => File.Exists(r.CaleDxf)).ToList();
                foreach (var sector in referite)
                {
                    try
                    {
                        var stampDisc = DxfEditorViewModel.StampDisc(sector.CaleDxf);
                        var dxf = await Task.Run(() =>
                            DxfFisier.Incarca(sector.CaleDxf));
                        // After the await, a reference removed meanwhile or edited by the user is
                        // skipped, so unsaved edits are not overwritten.
                        if (!_vm.Referinte.Contains(sector) || sector.IsModified)
                            continue;
                        _vm.InlocuiesteDesenul(sector, dxf, stampDisc);
                        DesenCVM();
                        MessageManager.SendStatus(baa.cal.Bch() + sector.Titlu + baa.cal.BkE(), Brushes.Yellow);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one reference is reported, and the loop moves on to the
                        // next.
                        MessageManager.SendStatus(baa.cal.Bch() + sector.Titlu +
                            baa.cal.Bke() + ex.Message,
                            Brushes.Orange);
                    }
                }
            }
            finally { _verificaDiscul = false; }
        }
    }
}
