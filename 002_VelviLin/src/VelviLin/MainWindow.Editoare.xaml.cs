using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentManager;
using Ookii.Dialogs.Wpf;
using VelviLin.Content;
using VelviLin.Content.Cgxml;
using VelviLin.Core;
using VelviLin.Core.Services;
using VelviLin.Helpers;
using DropEffects = System.Windows.DragDropEffects;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.Verificare;

namespace VelviLin
{
    public partial class MainWindow
    {
        #region Mod individual

        /// <summary>
        /// Comută bara laterală între starea goală și filele sectorului.
        /// </summary>
        private void ComutaSidebar(bool inCadruSector)
        {
            sidebarEmptyState.Visibility = inCadruSector ? Visibility.Collapsed : Visibility.Visible;
            sidebarTabs.Visibility = inCadruSector ? Visibility.Visible : Visibility.Collapsed;
            // Any switch of mode resets the sidebar to the files tab before the tab and menus are
            // refreshed.
            tabFisiere.IsChecked = true;
            ActualizeazaTabSidebar();
            ActualizeazaMeniurile();
        }
        #endregion

        #region Mod Unelte Individuale — registru de instrumente standalone

        public IReadOnlyList<StandaloneTool> StandaloneTools => _standaloneTools;

        /// <summary>Pornește un instrument standalone ca din meniul „Unelte individuale”.</summary>
        public void LaunchStandaloneTool(StandaloneTool tool)
        {
            DeschideCuUnealta(tool);
        }

        /// <summary>Instrumentul care suportă extensia fișierului dat, sau null.</summary>
        public static StandaloneTool? FindToolForFile(string path) => StandaloneTool.PentruFisier(_standaloneTools, path);

        /// <summary>Construiește meniul „Unelte individuale” din registrul instrumentelor.</summary>
        private void ConstruiesteMeniulUneltelor()
        {
            foreach (StandaloneTool tool in _standaloneTools)
            {
                MenuItem item = new()
                {
                    Header = tool.Label,
                    Padding = new Thickness(8, 6, 8, 6),
                    Icon = new TextBlock
                    {
                        Text = tool.Icon,
                        FontFamily = new FontFamily(GlyphFont.Symbol),
                        FontSize = 14
                    },
                };
                item.Click += (_, _) => DeschideCuUnealta(tool);
                menuUneltIndividuale.Items.Add(item);
            }
        }

        /// <summary>Meniul „Deschide cu”: alege fișierul prin dialog (filtru din instrument).</summary>
        private void DeschideCuUnealta(StandaloneTool tool)
        {
            // Instrumentele cu gazdă proprie se afișează direct, fără dialog de fișier.
            if (tool.GazdaDeschisa?.Invoke() is UIElement gazdaDeschisa)
            {
                mainContent.Content = gazdaDeschisa;
                menuUneltIndividuale.Visibility = Visibility.Visible;
                if (!_districtOpen)
                    optPaginaStart.Visibility = Visibility.Visible;
                return;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = tool.FileDialogTitle,
                Filter = tool.FileFilter,
                Multiselect = tool.MaiMulteFisiere
            };
            // A cancelled dialog leaves the current content unchanged.
            if (dialog.ShowDialog() != true) return;

            // Each selected file goes through OpenStandaloneFile, so each one gets its own status
            // message. A failure on one file does not stop the rest.
            foreach (string path in dialog.FileNames)
                OpenStandaloneFile(tool, path);
        }

        /// <summary>Deschide un fișier cu un instrument dat (built-in sau extern) — folosit și de riga de comandă / Shell.</summary>
        public void OpenStandaloneFile(StandaloneTool tool, string path)
        {
            try
            {
                // If OpenFile throws, the assignment never runs, so the previous view stays in
                // place and only the error status is sent.
                mainContent.Content = tool.OpenFile(path);
                menuUneltIndividuale.Visibility = Visibility.Visible;
                if (!_districtOpen)
                    optPaginaStart.Visibility = Visibility.Visible;
                MessageManager.SendStatus($"{App.RM.GetString("Msg_MainWindow_A1")}{tool.Label}{App.RM.GetString("Msg_MainWindow_A2")}{Path.GetFileName(path)}{App.RM.GetString("Msg_MainWindow_A3")}", Brushes.Green);
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus($"{App.RM.GetString("Msg_MainWindow_A4")}{tool.Label}{App.RM.GetString("Msg_MainWindow_A5")}{ex.Message}", Brushes.Red);
            }
        }
        #endregion

        #region PDF — editare + calibrare

        /// <summary>Gazda PDF a ferestrei, creată la prima folosire cu lista implicită de fișiere recente.</summary>
        private GazdaPdf GazdaPdf
        {
            get
            {
                if (_gazdaPdf != null)
                    return _gazdaPdf;

                // Created once, so the FileSchimbate handler is attached exactly once however many
                // times the property is read.
                _gazdaPdf = new GazdaPdf(FisiereRecente.Implicite());
                _gazdaPdf.FileSchimbate += OnGazdaFileSchimbate;
                return _gazdaPdf;
            }
        }

        /// <summary>Deschide (sau activează) editorul PDF pentru un fișier (din “Fișiere recente”/”Deschide cu”).</summary>
        public UIElement ObtineEditorPdf(string path)
        {
            GazdaPdf.Deschide(path);
            return GazdaPdf;
        }

        /// <summary>
        /// Verifică ce editează gazda PDF (dacă există); returnează true dacă se poate continua.
        /// </summary>
        private bool ConfirmaInchiderePdf()
        {
            // Nothing is switched when no editor has changes. Otherwise the host is shown first so
            // the user sees the documents being confirmed.
            if (_gazdaPdf == null || !_gazdaPdf.Editoare.Any(v => v.IsModified))
                return true;

            mainContent.Content = _gazdaPdf;
            return _gazdaPdf.ConfirmaInchidereaTuturor();
        }

        #endregion

        #region DXF

        /// <summary>Gazda DXF a ferestrei, creată la prima folosire cu lista implicită de fișiere recente.</summary>
        private GazdaDxf GazdaDxf
        {
            get
            {
                if (_gazdaDxf != null)
                    return _gazdaDxf;

                // ModInSector lets the host ask, per path, which editor mode a sector file needs.
                _gazdaDxf = new GazdaDxf(GazdaDxf.RecenteImplicite())
                {
                    ModInSector = ModEditorPentruCaleDxf
                };
                _gazdaDxf.FileSchimbate += OnGazdaFileSchimbate;
                return _gazdaDxf;
            }
        }

        /// <summary>Deschide (sau refocalizează) fișierul în fila ce-l deține sau e gol; direct „CG din DXF”/„Dosar nou”.</summary>
        public UIElement ObtineEditorDxf(string path)
        {
            GazdaDxf.Deschide(path);
            return GazdaDxf;
        }

        /// <summary>Verifică ce editează editorul DXF; returnează true dacă se poate continua.</summary>
        private bool ConfirmaInchidereDxf()
        {
            if (_gazdaDxf == null || !_gazdaDxf.Editoare.Any(v => v.IsModified))
                return true;

            mainContent.Content = _gazdaDxf;
            return _gazdaDxf.ConfirmaInchidereaTuturor();
        }

        #endregion

        #region CGXML

        /// <summary>Gazda CGXML proprie a ferestrei, creată la prima folosire cu lista implicită de fișiere recente.</summary>
        private GazdaCgxml GazdaCgxml
        {
            get
            {
                if (_gazdaCgxml != null)
                    return _gazdaCgxml;

                // The sector callbacks are wired before the first Deschide, so a save inside the
                // sector refreshes the CGXML list.
                _gazdaCgxml = new GazdaCgxml(GazdaCgxml.RecenteImplicite())
                {
                    DupaSalvareInSector = RefreshCgxmlList,
                    OperatiiSector = new OperatiiSectorCgxml(FereastraPrincipala)
                };
                _gazdaCgxml.ActivSchimbat += OnGazdaCgxmlActivSchimbat;
                _gazdaCgxml.FileSchimbate += OnGazdaFileSchimbate;
                return _gazdaCgxml;
            }
        }

        /// <summary>Deschide (sau refocalizează) fișierul în fila ce-l deține sau e gol; direct „CGXML din CIE”/„Creare Piese CGXML”.</summary>
        public UIElement ObtineEditorCgxml(string path)
        {
            GazdaCgxml.Deschide(path);
            return GazdaCgxml;
        }

        /// <summary>Verifică ce editează editorul CGXML; returnează false dacă userul vrea să rămână.</summary>
        private bool ConfirmaInchidereCgxml()
        {
            if (_gazdaCgxml == null || !_gazdaCgxml.Editoare.Any(v => v.IsModified))
                return true;

            mainContent.Content = _gazdaCgxml;
            return _gazdaCgxml.ConfirmaInchidereaTuturor();
        }

        /// <summary>La schimbarea district-ului închide fișierele CGXML ale sectorului; cu modificări, gazda e afișată întâi.</summary>
        private bool InchideCgxmlSector()
        {
            if (_gazdaCgxml == null) return true;

            // The host is brought forward only when sector files hold changes, so any save prompt
            // appears over the files it is about to close.
            if (_gazdaCgxml.AreFileModificateInSector)
                mainContent.Content = _gazdaCgxml;

            return _gazdaCgxml.InchideFileleSectorului();
        }

        #endregion

        /// <summary>Calea completă a fișierului sectorului din config; null dacă nu poate fi determinată.</summary>
        private static string? CaleSector()
        {
            try
            {
                // GetFullPath normalises the path, so the case-insensitive comparison in
                // EsteFisierulSectorului matches equivalent spellings. A missing "caleSector" key
                // or an invalid path throws, which becomes null.
                return Path.GetFullPath(Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values["caleSector"]));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>True dacă district-ul e deschis și calea dată e fișierul sectorului curent.</summary>
        private bool EsteFisierulSectorului(string cale) => _districtOpen && CaleSector() is string sector && Path.GetFullPath(cale).Equals(sector, StringComparison.OrdinalIgnoreCase);

        private DxfEditorView? EditorDxfSector()
        {
            if (_gazdaDxf == null || CaleSector() is not string sector)
                return null;

            return _gazdaDxf.Gaseste(sector);
        }

        private bool InchideDxfSector(DxfEditorView? pastreaza = null)
        {
            if (_gazdaDxf == null)
                return true;

            // The editor in pastreaza is left out of the check. Its unsaved changes must not bring
            // the host forward, because that editor is not being closed.
            if (_gazdaDxf.Editoare.Any(v => v != pastreaza && v.IsModified))
            {
                mainContent.Content = _gazdaDxf;
            }
            return _gazdaDxf.InchideFileleSectorului(pastreaza);
        }

        #region Deschidere din altă instanță / Drag-Drop onto window

        /// <summary>Deschide în fereastra curentă un fișier primit de la altă instanță (args sau named pipe) și o aduce în față.</summary>
        public void DeschideDinAltaInstanta(string cale)
        {
            // A file with no matching tool is ignored, but the window is still brought forward so
            // the other instance's request shows a result.
            if (FindToolForFile(cale) is { } tool)
                OpenStandaloneFile(tool, cale);
            // A minimized window cannot be activated visibly, so it is restored to Normal first.
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
            // Activate alone may not raise the window while another process owns the foreground.
            // Setting Topmost on and then straight off pushes it above other windows and then
            // restores normal stacking order.
            Topmost = true;
            Topmost = false;
            Focus();
        }

        /// <summary>Fișierele trase peste fereastră pentru care există un instrument; celelalte sunt ignorate.</summary>
        private static List<string> FisiereSuportate(DragEventArgs e) =>
            e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] cal
                ? [.. cal.Where(c => FindToolForFile(c) != null)]
                : [];

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // PreviewDragOver tunnels from the window down, so an inner element that already
            // handled the event keeps its own effect. A drop with no supported file is not marked
            // handled and keeps the default effect.
            if (e.Handled || FisiereSuportate(e).Count == 0) return;
            e.Effects = DropEffects.Copy;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Handled) return;
            // The list is filtered again at drop time, so only files with a tool are opened and
            // unsupported ones are silently skipped.
            List<string> cale = FisiereSuportate(e);
            if (cale.Count == 0) return;

            foreach (string c in cale)
            {
                if (FindToolForFile(c) is { } tool)
                    OpenStandaloneFile(tool, c);
            }
            e.Handled = true;
        }
        #endregion
        #region Meniul Setări
        private void OnReverseAssociateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FileAssociationService.Register(
                    Environment.ProcessPath ?? throw new InvalidOperationException("Calea executabilului nu poate fi determinată."),
                    _standaloneTools.SelectMany(t => t.Extensii), ["cgxml"]);
                VelviLin.Helpers.MessageManager.SendStatus(App.RM.GetString("Msg_MainWindow_ReverseAssociate"), Brushes.Green);
            }
            catch (Exception ex)
            {
                VelviLin.Helpers.MessageManager.SendStatus(App.RM.GetString("Msg_MainWindow_ReverseAssociate_Catch") + ex.Message, Brushes.Red);
            }
        }
        #endregion

        #region Meniul Varia
        /// <summary>Deschide pagina seturilor CG într-o vedere nouă.</summary>
        private void OnMenuSeturiCGClick(object sender, RoutedEventArgs e) => mainContent.Content = new UnelteDocumenteView();
        #endregion
        #region Offset Id CGXML (workflow comasare)

        /// <summary>Salvează desenul DXF al sectorului dacă e modificat; true dacă nu e deschis sau salvarea a reușit.</summary>
        private bool SalveazaDxfSector() => EditorDxfSector()?.SalveazaDacaEModificat() ?? true;

        /// <summary>Șterge dosarul dat și apoi dosarul părinte, dacă a rămas gol; erorile sunt ignorate.</summary>
        private static void StergeDosarulSiParinteleGol(string dosar)
        {
            try
            {
                // The folder is deleted recursively. Its parent is then deleted only if it holds
                // nothing else; that delete is not recursive and never touches other entries.
                if (Directory.Exists(dosar))
                    Directory.Delete(dosar, true);

                string? parinte = Path.GetDirectoryName(dosar);
                if (parinte != null && Directory.Exists(parinte) && !Directory.EnumerateFileSystemEntries(parinte).Any())
                    Directory.Delete(parinte);
            }
            catch
            {
            }
        }

        /// <summary>Afișează sumarul renumerotării: intervalul de Id-uri, planșa, rândurile și avertismentele.</summary>
        private void AfiseazaRezultatOffset(DocumentManager.OffsetIdCgxml.Rezultat rezultat, int primulId, int ultimulId)
        {
            static string? Text(string cheie) => App.RM.GetString(cheie);

            int offset = rezultat.Offset;
            // The format comes from resources. If the key is missing, a null format falls back to
            // the default integer format.
            string offsetText = offset.ToString(Text("Msg_MainWindow_Offset_Format"));
            // With primulId 10, ultimulId 15 and offset 100, the text reads 10 to 15 becoming 110
            // to 115. When both ids are equal, the single-id form is used.
            string interval = primulId != ultimulId
                ? $"{Text("Msg_MainWindow_Offset_Id")}{primulId}{Text("Msg_MainWindow_Offset_Pana")}{ultimulId}{Text("Msg_MainWindow_Offset_Devin")}{primulId + offset}{Text("Msg_MainWindow_Offset_Pana")}{ultimulId + offset}"
                : $"{Text("Msg_MainWindow_Offset_Id")}{primulId}{Text("Msg_MainWindow_Offset_Devine")}{primulId + offset}";

            StringBuilder sumar = new();
            sumar.AppendLine($"{rezultat.Documente}{Text("Msg_MainWindow_Offset_Documente")}{offsetText}{Text("Msg_MainWindow_Offset_Interval")}{interval}{Text("Msg_MainWindow_A3")}");
            sumar.AppendLine();

            if (rezultat.DesenModificat && rezultat.Plansa != null)
            {
                sumar.AppendLine($"{Text("Msg_MainWindow_Offset_Plansa")}{rezultat.Plansa.IdRenumerotate}{Text("Msg_MainWindow_Offset_PlansaId")}");
                // This line appears only when something was copied or moved onto the file number.
                if (rezultat.Plansa.CopiiNrDosar > 0 || rezultat.Plansa.MutatePeNrDosar > 0)
                {
                    string copii = $"{Text("Msg_MainWindow_Offset_Copii")}{Text("Msg_MainWindow_Offset_NrDosar")}{Text("Msg_MainWindow_Offset_CopiiPe")}{rezultat.Plansa.CopiiNrDosar}{Text("Msg_MainWindow_Offset_CopiiSfarsit")}";
                    // When nothing was moved, the line is closed with the same terminator used
                    // elsewhere instead of a moved count.
                    string mutate = rezultat.Plansa.MutatePeNrDosar <= 0
                        ? Text("Msg_MainWindow_A3") ?? ""
                        : $"{Text("Msg_MainWindow_Offset_Mutate")}{rezultat.Plansa.MutatePeNrDosar}{Text("Msg_MainWindow_Offset_MutateSfarsit")}";
                    sumar.AppendLine(copii + mutate);
                }
                sumar.AppendLine($"{Text("Msg_MainWindow_Offset_Cache")}{rezultat.DeseneCache}{Text("Msg_MainWindow_Offset_CacheSfarsit")}");
                if (rezultat.LayerDosarSchimbat)
                    sumar.AppendLine(Text("Msg_MainWindow_Offset_Layer"));
            }
            else
            {
                sumar.AppendLine(Text("Msg_MainWindow_Offset_FaraDesen"));
            }

            sumar.AppendLine($"{Text("Msg_MainWindow_Offset_Imobile")}{rezultat.RanduriImobile}{Text("Msg_MainWindow_Offset_ImobileSfarsit")}");

            // Each warning is appended to the summary and also sent to the message log, so it
            // stays visible after the box closes.
            foreach (string avertisment in rezultat.Avertismente)
            {
                sumar.AppendLine();
                sumar.AppendLine(Text("Msg_MainWindow_Offset_Atentie") + avertisment);
                MessageManager.SendMessage(Text("Msg_MainWindow_Offset_Prefix") + avertisment, Brushes.Orange);
            }

            sumar.AppendLine();
            sumar.AppendLine($"{Text("Msg_MainWindow_Offset_FolderCopii")}{rezultat.FolderCopii}");

            MessageManager.SendStatus($"{Text("Msg_MainWindow_Offset_Prefix")}{rezultat.Documente}{Text("Msg_MainWindow_Offset_Documente")}{offsetText}{Text("Msg_MainWindow_Offset_Status")}{interval}{Text("Msg_MainWindow_Offset_StatusSfarsit")}", Brushes.Green);
            // The box uses the warning icon as soon as there is at least one warning.
            MessageBox.Show(this, sumar.ToString(), Text("Msg_MainWindow_Offset_Titlu"), MessageBoxButton.OK,
                rezultat.Avertismente.Count > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }
        #endregion
        #region Verificare Sector
        /// <summary>Deschide (sau focalizează) fereastra „Verificare Sector" pentru documentele CGXML încărcate.</summary>
        private void OnVerificareSectorClick(object sender, RoutedEventArgs e)
        {
            if (_verificareSector != null)
            {
                if (_verificareSector.WindowState == WindowState.Minimized)
                    _verificareSector.WindowState = WindowState.Maximized;
                _verificareSector.Activate();
                return;
            }

            // IsInitialized is checked first so Instance is never touched before the manager
            // exists. An empty document list stops here with a status message.
            if (!CGDocManager.IsInitialized || CGDocManager.Instance.xmlDocList.Count == 0)
            {
                MessageManager.SendStatus(App.RM.GetString("Msg_MainWindow_NuAu"), Brushes.Orange);
                return;
            }

            var tuturor = CGDocManager.Instance.xmlDocList;
            string districtPath = ConfigLoader.Config.districtPath;
            // Only the file numbers of eligible documents are collected. Duplicates collapse in
            // the set.
            var faraDosar = tuturor.Values.Where(GrupFaraDosarIe.Eligibil).Select(d => d.ID).ToHashSet();
            var dialog = new VerificareSectorDialog(tuturor.Keys.ToList(), districtPath, faraDosar) { Owner = this };
            if (dialog.ShowDialog() != true)
                return;

            // The window gets its own dictionary, so documents added to or removed from the shared
            // list later do not change its set.
            var documente = tuturor.ToDictionary(k => k.Key, v => v.Value);
            // The "caleVerificare" key is required here and throws if missing. The UAT and the
            // sector come from the sector's config.xml; without it they are empty strings.
            string caleVerificare = Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values["caleVerificare"]);
            var sector = VelviLin.Core.Sectoare.InfoSector.Citeste(ConfigLoader.Config.districtPath);
            _verificareSector = new VerificareSectorWindow(
                documente, dialog.Potrivire, dialog.Mod, dialog.Valoare,
                new VerificareSectorWindow.ComparatorIe(CGDocManager.Instance.PresetReader.PrevizualizeazaImportIE),
                caleVerificare,
                sector?.NumeComuna ?? "",
                sector?.Scurt ?? "",
                null);

            // Subscribing before Show ensures the handler runs whenever the window closes.
            _verificareSector.Closed += OnVerificareSectorClosed;
            _verificareSector.Show();
        }

        /// <summary>Închidere controlată: <c>true</c> = s-a închis (sau nu era afișată).</summary>
        private bool InchideVerificareSector()
        {
            // With no window shown there is nothing to confirm, so closing counts as done.
            if (_verificareSector == null)
                return true;

            _verificareSector.Close();
            // Close raises Closing and Closed before it returns, so the field is read only
            // afterwards. If it is still set, the window stayed open (for example the close was
            // cancelled) and the caller should stop.
            return _verificareSector == null;
        }
        #endregion
    }
}
