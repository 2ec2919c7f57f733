/*
 * Opens, creates and switches districts, validates their CGXML documents and shifts document IDs,
 * running the heavy steps off the UI thread while a loading banner is shown. DeschideDistrictAsync
 * checks preconditions, sets the banner through SeteazaIncarcareDistrict, reads the district,
 * derives ID_LIMIT from the largest document ID and resets the banner in its finally block.
 * ActualizeazaEroriCgxmlAsync shares _anulareEroriCgxml between calls, so starting a new
 * validation cancels the one still running. The ID-offset and create-district handlers refuse to
 * start while _districtLoading is set.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;

using DocumentManager;
using MahApps.Metro.Controls;
using VelviLin.Content;
using VelviLin.Core.CgxmlEditor.Validare;
using VelviLin.Helpers;
using System.Windows.Interop;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;
using SplitButton = MahApps.Metro.Controls.SplitButton;
using Velopack;
using System.Text.Json;

namespace VelviLin
{
    public partial class MainWindow : MetroWindow
    {
        private async Task VerificaDupaIncarcareAsync()
        {
            // Awaiting an empty action at ApplicationIdle priority lets queued layout and input
            // work run first; success is reported only when App.A() returns true.
            await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
            if (await App.A())
                MessageManager.SendStatus(Strings.StartupCheckSucceededStatus, Brushes.Green);
        }

        public async Task<bool> DeschideDistrictAsync(string districtPath, bool sectorNou, VelviLin.Content.DxfEditorView? plansaPastrata)
        {
            // The checks short-circuit in order, so the session dialog appears only if reloading
            // is allowed and the DXF sheet, with plansaPastrata passed to it, was closed.
            if (!PoateReincarca() || !InchideDxfSector(plansaPastrata) || !EnsureAccountSessionWithDialog())
            {
                MessageManager.SendStatus(Strings.DistrictOpenNotAllowedStatus, Brushes.Orange);
                return false;
            }

            // sectorNou picks the creating or loading overlay text; the finally block resets this
            // state after both success and failure.
            SeteazaIncarcareDistrict(true, sectorNou ? Strings.DistrictCreatingOverlay : Strings.DistrictLoadingOverlay, districtPath);

            try
            {
                mainContent.Content = null;
                InchideVederileDistrictului();
                CitesteDistrictul(districtPath);

                await Task.Run(() =>
                {
                    // Runs on a thread-pool thread; Max() throws on an empty key set, which
                    // reaches the catch as a load failure. Documents with IDs 3, 10 and 7 set
                    // ID_LIMIT to 10.
                    var max = DocumentManager.CGDocManager.Instance.xmlDocList.Keys.Max();
                    DocumentManager.CGDocManager.ID_LIMIT = max;
                });

                await FinalizeazaIncarcareaAsync(96);

                // The recent list and related sectors are updated only after loading succeeded; an
                // exception skips both.
                RecentDistrictsService.Instance.AddRecentDistrict(districtPath, null, null);
                VelviLin.Core.Sectoare.SectoareInrudite.Instance.Deschide(districtPath);
                LimiteazaIstoricul(MaxMessages, Strings.DistrictLoadedStatus);
                return true;
            }
            catch (Exception ex)
            {
                // Message and stack trace are joined with no separator into one status line.
                MessageManager.SendStatus($"Failed to load district: {ex.Message}{ex.StackTrace}", Brushes.Red);
                return false;
            }
            finally
            {
                SeteazaIncarcareDistrict(false, null, null);
            }
        }

        public async Task ActualizeazaEroriCgxmlAsync()
        {
            // Each call cancels the previous token source and installs its own, but checks its
            // local anulare, so an older run still sees that it was superseded.
            _anulareEroriCgxml?.Cancel();
            var anulare = new CancellationTokenSource();
            _anulareEroriCgxml = anulare;

            // An uninitialized manager or a null list gives an empty list; sorting by ID makes
            // snapshots get prepared in ascending ID order.
            var documente = !DocumentManager.CGDocManager.IsInitialized
                ? new List<CGXmlDoc>()
                : DocumentManager.CGDocManager.Instance.xmlDocList?.Values.OrderBy(d => d.ID).ToList() ?? new List<CGXmlDoc>();

            // With no documents the status text is hidden and an empty list replaces any earlier
            // errors.
            if (documente.Count == 0)
            {
                txtCgxmlErori.Visibility = Visibility.Collapsed;
                IReadOnlyList<EroriDocument> faraErori = new List<EroriDocument>();
                AfiseazaEroriCgxml(faraErori);
                return;
            }

            AfiseazaStareEroriCgxml($"{Strings.CgxmlValidationStartedStatus}{documente.Count}", null, null);

            try
            {
                var seturi = ValidatorCgxml.SeturiPentru(true);
                // The fingerprint of the selected rule sets is handed to every Pregateste call
                // below.
                var amprenta = EroriSectorCgxml.AmprentaReguli(seturi);
                var instantanee = new List<InstantaneuDocument>(documente.Count);
                var eroriPregatire = new List<EroriDocument>();

                for (int i = 0; i < documente.Count; i++)
                {
                    try
                    {
                        // Preparation runs on the UI thread; a failing document becomes an
                        // EroriDocument with its ID, 0 and the exception message, and the loop
                        // goes on.
                        instantanee.Add(_eroriCgxml.Pregateste(documente[i], amprenta));
                    }
                    catch (Exception ex)
                    {
                        eroriPregatire.Add(new EroriDocument(documente[i].ID, 0, ex.Message));
                    }

                    // After every 20 documents (i = 19, 39, ...) the loop yields at Background
                    // priority, then stops if a newer run cancelled this one.
                    if (i % 20 == 19)
                    {
                        await Dispatcher.Yield(DispatcherPriority.Background);
                        if (anulare.IsCancellationRequested)
                            return;
                    }
                }

                int total = documente.Count;
                // Created on the UI thread, the Progress callback is posted back there and shows p
                // against the total, for example 12/40.
                var progres = new Progress<int>(p => AfiseazaStareEroriCgxml($"{Strings.CgxmlValidationProgressStatus}{p}/{total}", null, null));
                // Validation runs on the thread pool; a cancellation raised inside ends in the
                // empty OperationCanceledException handler.
                var erori = await Task.Run(() => EroriSectorCgxml.Valideaza(instantanee, seturi, progres, anulare.Token), anulare.Token);

                // A run cancelled after Valideaza returned drops its result instead of overwriting
                // a newer run's display.
                if (anulare.IsCancellationRequested)
                    return;

                // Preparation failures are appended after the validation errors.
                IReadOnlyList<EroriDocument> toate = erori.Concat(eroriPregatire).ToList();
                AnuntaEroriCgxml(toate, ValidatorCgxml.ReguliEditor != null);
                AfiseazaEroriCgxml(toate);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Failures that arrive after cancellation are not shown.
                if (!anulare.IsCancellationRequested)
                    AfiseazaStareEroriCgxml(string.Concat(Strings.CgxmlValidationErrorStatus, ex.Message), null, null);
            }
        }

        internal async Task MenuItem_OffsetIds_Click(object sender, RoutedEventArgs e)
        {
            if (_districtLoading)
            {
                MessageManager.SendStatus(Strings.DistrictLoadInProgressStatusShort, Brushes.Orange);
                return;
            }

            var manager = DocumentManager.CGDocManager.Instance;
            if (manager.xmlDocList.Count == 0)
            {
                MessageManager.SendStatus(Strings.NoOpenDocuments, Brushes.Yellow);
                return;
            }

            // Captured before the run so the banner and result show old and new ranges: IDs 5 to
            // 20 with offset 100 become 105 to 120.
            var initialMinId = manager.xmlDocList.Keys.Min();
            var initialMaxId = manager.xmlDocList.Keys.Max();

            var dialog = new OffsetIdCgxmlDialog(
                manager.xmlDocList.Count,
                initialMinId,
                initialMaxId,
                ConfigLoader.Config.values[baa.cal.iE()],
                OffsetIdCgxml.LayerIdEsteSiLayerDosar())
            { Owner = this };

            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult != true)
                return;

            int offset = dialog.Offset;
            bool modificaDxf = dialog.ModificaDxf;

            // Session, and admin rights only when DXF files will change, are checked after the
            // dialog; a failed check returns with nothing changed.
            if (!EnsureAccountSessionWithDialog())
                return;

            if (modificaDxf && !EnsureEsteAdmin())
                return;

            // The copies folder path is fixed before the run so it can be removed or reported
            // afterwards.
            string folderCopii = OffsetIdCgxml.FolderCopiiNou();
            OffsetIdCgxml.Rezultat? rezultat = null;
            Exception? eroare = null;

            SeteazaIncarcareDistrict(true, Strings.OffsetIdsBannerText, string.Format(Strings.OffsetIdsBannerDetailText, offset, initialMinId, initialMaxId, initialMinId + offset, initialMaxId + offset));
            try
            {
                // Exceptions are stored in eroare instead of propagating, so the banner is cleared
                // in finally before any message box opens.
                rezultat = await Task.Run(() => OffsetIdCgxml.Executa(DocumentManager.CGDocManager.Instance, offset, modificaDxf, folderCopii));
            }
            catch (Exception ex)
            {
                eroare = ex;
            }
            finally
            {
                SeteazaIncarcareDistrict(false, null, null);
            }

            // For an OffsetIdException the copies folder goes to StergeDosarulSiParinteleGol and
            // the method returns before any reload or refresh.
            if (eroare is OffsetIdException excDate)
            {
                StergeDosarulSiParinteleGol(folderCopii);
                MessageManager.SendStatus(string.Concat(Strings.OffsetIdsDataErrorStatus, excDate.Message), Brushes.Orange);
                MessageBox.Show(this, excDate.Message, Strings.OffsetIdsDataErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Reached on success and on other exceptions, so DXF sheets, the file tree and the
            // CGXML list are reloaded before any error is reported.
            if (modificaDxf)
                _gazdaDxf?.ReincarcaFileleSectorului(); // OffsetId a rescris dxf-urile, reincarca in-place

            RefreshFileTree();
            RefreshCgxmlList();

            if (eroare != null)
            {
                MessageManager.SendStatus(string.Concat(Strings.OffsetIdsExecutionErrorStatus, eroare.Message), Brushes.Red);
                // Other exceptions show the copies folder as the place where the error report
                // lies.
                MessageBox.Show(this,
                    $"{eroare.Message}\n\n{Strings.OffsetIdsAutomaticRollback}\n\n{Strings.OffsetIdsErrorReportLocationLabel}\n{folderCopii}",
                    Strings.OffsetIdsDataErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // eroare is null here, so Executa returned and rezultat is set.
            AfiseazaRezultatOffset(rezultat!, initialMinId, initialMaxId);
        }

        private async void MenuItem_Account_Click(object sender, RoutedEventArgs e)
        {
            await EnsureAccountSessionAsync();
        }

        private async void MenuItem_CreateDistrict_Click(object sender, RoutedEventArgs e)
        {
            // The session is checked before the loading flag, so the login dialog can appear even
            // while a district is loading.
            if (!await EnsureAccountSessionAsync())
            {
                return;
            }

            if (_districtLoading)
            {
                MessageManager.SendStatus(Strings.DistrictLoadInProgressStatusShort, Brushes.Orange);
                return;
            }

            var dialog = new VelviLin.CreateDistrictDialog
            {
                Owner = this
            };
            if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.CreatedDistrictPath))
            {
                return;
            }

            var createdDistrictPath = dialog.CreatedDistrictPath;
            MessageManager.SendStatus(string.Concat(Strings.DistrictCreatedStatusPrefix, createdDistrictPath), Brushes.Green);

            // The district opens with the creating overlay and no kept sheet; the returned bool is
            // ignored, so ActualizeazaVederile(true) runs even when opening failed.
            await DeschideDistrictAsync(createdDistrictPath, sectorNou: true, plansaPastrata: null);
            ActualizeazaVederile(true);
        }

        private async void MenuItem_OpenDistrict_Click(object sender, RoutedEventArgs e)
        {
            if (!await EnsureAccountSessionAsync())
                return;

            var dialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog
            {
                Description = Strings.SelectDistrictFolderDialogTitle,
                UseDescriptionForTitle = true
            };

            // Cancelling the folder dialog leaves the current district untouched.
            if (dialog.ShowDialog() == true)
            {
                IncarcaDistrict(dialog.SelectedPath);
            }
        }

        private async void lbNomenclatura_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Items without a MembruGrup context, the current sector and missing members fall
            // through to default handling; others are marked handled so the event stops routing
            // before the sector switch.
            if ((sender as FrameworkElement)?.DataContext is not VelviLin.Core.Sectoare.MembruGrup membru
                || membru.EsteCurent || membru.Lipsa) return;
            e.Handled = true;
            await SchimbaSectorulAsync(membru.Folder);
        }
    }
}
