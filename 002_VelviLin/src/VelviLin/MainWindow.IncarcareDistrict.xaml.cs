/*
 * Opens, reloads and switches the loaded district or sector for the main window, and defines the
 * view model behind each row of the document list. Every loading entry point first rejects work
 * while _districtLoading is set. Progress and outcome go through MessageManager.SendStatus, with
 * the brush colour marking the level: orange for busy or warning, yellow for started, green for
 * done and red for error. Once loading ends, the loaded document and folder counts are read from
 * the CGDocManager singleton.
 */
using ACadSharp.Blocks;
using ClosedXML.Excel;
using VelviLin.Content;
using VelviLin.Core.FileTree;
using VelviLin.Core.Oracle;
using VelviLin.Core.Sectoare;
using VelviLin.Core;
using VelviLin.Core.Services;
using VelviLin.Helpers;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using DiagnosticProcess = System.Diagnostics.Process;
using PaletaMesaje = baa.cal;

namespace VelviLin
{
    public partial class MainWindow : MetroWindow
    {
        private enum FilterMode
        {
            Toate, CuIe, FaraIe
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The session check runs before the busy
        /// check, so a missing session stops the call before anything is reported.
        /// </summary>
        private async void IncarcaDistrict(string districtPath)
        {
            if (!await EnsureAccountSessionAsync()) return;

            if (_districtLoading)
            {
                MessageManager.SendStatus(PaletaMesaje.azl(), Brushes.Orange);
                return;
            }

            MessageManager.SendStatus(PaletaMesaje.azM() + districtPath, Brushes.Yellow);
            // SchimbaSectorulAsync passes the same false argument, but gives the active sector
            // drawing as the third argument where this passes null.
            if (await DeschideDistrictAsync(districtPath, false, null))
            {
                MessageManager.SendStatus(
                    $"{PaletaMesaje.azm()}{districtPath}{PaletaMesaje.V()}{PaletaMesaje.ap()}{DocumentManager.CGDocManager.Instance.xmlDocList.Count}{PaletaMesaje.azN()}{DocumentManager.CGDocManager.Instance.xmlDosarList.Count}{PaletaMesaje.azn()}",
                    Brushes.Green);
            }
            // Views are refreshed even when opening failed, so the UI matches whatever state
            // DeschideDistrictAsync left.
            ActualizeazaVederile(true);
        }

        /// <summary>
        /// Any answer other than Yes, including closing the box, cancels the reload.
        /// </summary>
        internal async Task ConfirmaSiReincarcaDocumenteAsync()
        {
            if (MessageBox.Show(PaletaMesaje.azO(), PaletaMesaje.azo(), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            await ReincarcaDistrictulAsync();
        }

        /// <summary>
        /// Unlike IncarcaDistrict, this skips the session check and relies on PoateReincarca. The
        /// path shown with the loading state is the configured district path with trailing slashes
        /// trimmed.
        /// </summary>
        private async Task ReincarcaDistrictulAsync()
        {
            if (_districtLoading)
            {
                MessageManager.SendStatus(PaletaMesaje.azl(), Brushes.Orange);
                return;
            }

            if (!PoateReincarca()) return;

            SeteazaIncarcareDistrict(true, PaletaMesaje.azP(), ConfigLoader.Config.districtPath?.TrimEnd('/', '\\'));
            try
            {
                // Document loading runs on the thread pool so the window stays responsive. The
                // await resumes on the UI context for the steps that follow.
                await Task.Run(IncarcaDocumenteleDistrictului);
                await FinalizeazaIncarcareaAsync(96);
                // History is trimmed to this window's MaxMessages limit after each successful
                // reload.
                LimiteazaIstoricul(MaxMessages, PaletaMesaje.Jz());
                MessageManager.SendStatus(
                    $"{PaletaMesaje.azp()}{PaletaMesaje.ap()}{DocumentManager.CGDocManager.Instance.xmlDocList.Count}{PaletaMesaje.azN()}{DocumentManager.CGDocManager.Instance.xmlDosarList.Count}{PaletaMesaje.azn()}",
                    Brushes.Green);
            }
            catch (Exception ex)
            {
                // Both the exception message and its stack trace are appended to the red status
                // text.
                MessageManager.SendStatus(PaletaMesaje.azQ() + ex.Message + ex.StackTrace, Brushes.Red);
            }
            finally
            {
                // Called on every exit path, pairing with the SeteazaIncarcareDistrict(true, ...)
                // call above.
                SeteazaIncarcareDistrict(false, null, null);
            }
        }

        /// <summary>
        /// Checks run in this order: busy flag, folder validity, same-folder no-op, and last the
        /// session check, which may await the account.
        /// </summary>
        private async Task SchimbaSectorulAsync(string folder)
        {
            if (_districtLoading)
            {
                MessageManager.SendStatus(PaletaMesaje.azl(), Brushes.Orange);
                return;
            }

            if (!InfoSector.EsteSector(folder))
            {
                MessageManager.SendStatus(PaletaMesaje.aDV() + folder + PaletaMesaje.azq(), Brushes.Red);
                return;
            }

            // Switching to the sector that is already open returns with no message.
            if (InfoSector.AcelasiFolder(SectoareInrudite.Instance.SectorCurent, folder)) return;

            if (!await EnsureAccountSessionAsync()) return;

            DxfEditorView? plansa = PlansaDxfActiva();
            // An open drawing follows to the new sector only when it is the sector's own drawing;
            // any other drawing is left untouched.
            if (plansa != null && !plansa.EstePlansaSectorului)
                plansa = null;

            string eticheta = GrupSectoare.Eticheta(folder, null);
            // The tab's checked state is captured before the reload and restored afterwards, but
            // only if the tab is still visible.
            bool tabDeschis = tabSectoare.IsChecked.GetValueOrDefault();

            MessageManager.SendStatus(PaletaMesaje.azR() + eticheta + (plansa != null ? PaletaMesaje.azr() : PaletaMesaje.amy()), Brushes.Yellow);

            if (await DeschideDistrictAsync(folder, false, plansa))
            {
                if (plansa != null)
                {
                    // On success, readers of the drawing's file are closed and the drawing is
                    // shown. On failure it is closed, or kept as a standalone file when closing is
                    // refused.
                    if (await plansa.TreciPeSectorAsync(folder))
                    {
                        string? cale = plansa.CaleDocument;
                        if (cale != null)
                            GazdaDxf.InchideCitirile(cale, plansa);
                        mainContent.Content = GazdaDxf;
                        GazdaDxf.Activeaza(plansa);
                    }
                    else
                    {
                        MessageManager.SendStatus(PaletaMesaje.azS(), Brushes.Orange);
                        mainContent.Content = GazdaDxf;
                        if (!GazdaDxf.Inchide(plansa))
                        {
                            GazdaDxf.PastreazaCaFisierIndividual(plansa);
                            MessageManager.SendStatus(PaletaMesaje.azs(), Brushes.Orange);
                        }
                    }
                }
                // Reported as success whenever the district opened, even if the drawing could not
                // follow it.
                MessageManager.SendStatus(PaletaMesaje.azT() + eticheta + PaletaMesaje.az(), Brushes.Green);
            }

            ActualizeazaVederile(true);
            if (tabDeschis && tabSectoare.Visibility == Visibility.Visible)
                tabSectoare.IsChecked = true;
        }
    }

    /// <summary>
    /// Prezentarea unei linii din lista de documente: câmpurile de afișaj (IE, număr dosar)
    /// și starea rândului (activ, nesalvat, erori blocante).
    /// </summary>
    public class CgxmlListEntry : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isActive;
        private bool _isUnsaved;
        private int _erorileBlocante;

        /// <summary>
        /// Both start with the same PaletaMesaje.v() value that UpdateFrom substitutes for a null
        /// field.
        /// </summary>
        public string ElectronicId { get; private set; } = PaletaMesaje.v();
        public string NrDosar { get; private set; } = PaletaMesaje.v();

        public CgxmlListEntry(int id) => Id = id;

        public int Id { get; }
        public string Title => PaletaMesaje.aan() + Id;

        /// <summary>
        /// HasIe and Subtitle are derived from ElectronicId and NrDosar, which is why UpdateFrom
        /// raises several notifications.
        /// </summary>
        public bool HasIe => ElectronicId.Length > 0;

        public string Subtitle
        {
            get
            {
                string baza = HasIe ? PaletaMesaje.Hv() + ElectronicId : PaletaMesaje.KG();
                return NrDosar.Length > 0 ? baza + PaletaMesaje.aaO() + NrDosar : baza;
            }
        }

        public bool IsActive
        {
            get => _isActive;
            // A notification fires only on a real change, so assigning the same value again raises
            // nothing.
            set { if (_isActive != value) { _isActive = value; OnPropertyChanged(PaletaMesaje.aao()); } }
        }

        // Insigna „nesalvat" din listă.
        public bool IsUnsaved
        {
            get => _isUnsaved;
            set { if (_isUnsaved != value) { _isUnsaved = value; OnPropertyChanged(PaletaMesaje.aaP()); } }
        }

        // Numărul de erori blocante; > 0 marchează rândul ca având erori.
        public int ErorileBlocante
        {
            get => _erorileBlocante;
            set
            {
                if (_erorileBlocante != value)
                {
                    _erorileBlocante = value;
                    // Two notifications are raised because AreErori is computed from this field
                    // and has no setter of its own.
                    OnPropertyChanged(PaletaMesaje.aap());
                    OnPropertyChanged(PaletaMesaje.aaQ());
                }
            }
        }

        public bool AreErori => _erorileBlocante > 0;

        /// <summary>Actualizează IE/NrDosar; raportează dacă s-a schimbat ceva (evită notificări inutile).</summary>
        public bool UpdateFrom(DocumentManager.CGXmlDoc doc)
        {
            // Values are trimmed before the comparison, so whitespace-only differences do not
            // count as changes.
            string ie = doc.electronicID?.Trim() ?? PaletaMesaje.v();
            string nr = doc.NrDosar?.Trim() ?? PaletaMesaje.v();
            // Returns false with no notifications when neither trimmed value differs.
            if (ie == ElectronicId && nr == NrDosar) return false;
            ElectronicId = ie;
            NrDosar = nr;
            OnPropertyChanged(PaletaMesaje.aaq());
            OnPropertyChanged(PaletaMesaje.Bx());
            OnPropertyChanged(PaletaMesaje.aaR());
            OnPropertyChanged(PaletaMesaje.aar());
            return true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
