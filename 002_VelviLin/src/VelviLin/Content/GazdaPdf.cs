/*
 * Hosts PDF editors as tabs of the GazdaFile base, which gets fixed dialog texts and recent-files
 * options, and adds a button that merges several PDFs. Deschide normalises a path, records it in
 * the recent list, and either reuses the tab already showing that path or creates a PdfEditorView
 * whose failed-load event closes its own tab. Uneste collects the source files and an output path,
 * builds the merged file on a background task, then opens it through Deschide.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Helpers;

namespace VelviLin.Content
{
    /// <summary>
    /// Gazda documentelor PDF: câte o filă pentru fiecare editor deschis, cu
    /// fișierele recente și unirea mai multor PDF-uri într-unul nou.
    /// </summary>
    public sealed class GazdaPdf : GazdaFile<PdfEditorView>
    {
        /// <summary>
        /// Hands the shared recent-files list and a fixed option set to the base; all texts come
        /// from baa.cal.
        /// </summary>
        public GazdaPdf(FisiereRecente recente)
            : base(recente, new OptiuniGazda
            {
                TooltipDeschide     = baa.cal.aQF(),
                TitluDialog         = baa.cal.aQf(),
                FiltruDialog        = baa.cal.nu(),
                TooltipRecente      = baa.cal.aQG(),
                TextFaraRecente     = baa.cal.aQg(),
                TextGol             = baa.cal.aQH(),
                LatimeTextGol       = 500,
                BifeazaRecenteleDeschise = true
            }) { }

        protected override void AdaugaButoane(CadruGazda cadru)
        {
            // Adds one button, wired to Uneste, with meniu set to false.
            cadru.AdaugaButon(baa.cal.aQh(), baa.cal.aQI(), baa.cal.aQi(),
                              Uneste, meniu: false);
        }

        /// <summary>Uneste mai multe PDF-uri într-unul nou (ulterior se deschide).</summary>
        private async void Uneste(object sender, RoutedEventArgs e)
        {
            // Owning the dialog by the window that holds this host keeps it modal over that
            // window.
            var dialog = new UnirePdfDialog(false) { Owner = Window.GetWindow(this) };
            // Cancelling or confirming with an empty list ends the merge before any file is
            // touched.
            if (dialog.ShowDialog() != true || dialog.Fisiere.Count == 0) return;
            var fisiere = dialog.Fisiere;

            // The suggested output sits in the first source's folder and takes its name plus the
            // baa.cal.Bfs suffix.
            var salvare = new SaveFileDialog
            {
                Title      = baa.cal.BfS(),
                Filter     = baa.cal.nu(),
                FileName   = Path.GetFileNameWithoutExtension(fisiere[0]) + baa.cal.Bfs(),
                InitialDirectory = Path.GetDirectoryName(fisiere[0]),
                OverwritePrompt  = true
            };
            if (salvare.ShowDialog() != true) return;
            string cale = salvare.FileName;

            // Disabling the host stops a second merge or tab action during the work; finally
            // re-enables it on every path.
            IsEnabled = false;
            try
            {
                // Every source is read fully into memory, merged and written on the thread pool,
                // and any exception surfaces at this await.
                await System.Threading.Tasks.Task.Run(() =>
                    ScriitorPdf.ScrieFisier(cale, ScriitorPdf.Uneste(
                        fisiere.Select(File.ReadAllBytes).ToList())));
                // Runs on the UI thread again, since the await resumes on the captured WPF
                // context.
                Deschide(cale);
                MessageManager.SendStatus($"{baa.cal.BfT()}{fisiere.Count}{baa.cal.Bft()}{cale}{baa.cal.az()}", System.Windows.Media.Brushes.Green);
            }
            catch (PdfParolaNecesaraException)
            {
                // A source that needs a password gets its own orange status instead of the generic
                // error.
                MessageManager.SendStatus(baa.cal.BfU(), System.Windows.Media.Brushes.Orange);
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus(baa.cal.Bfu() + ex.Message, System.Windows.Media.Brushes.Red);
            }
            finally { IsEnabled = true; }
        }

        public PdfEditorView Deschide(string cale)
        {
            // Resolving to a full path makes a relative and an absolute spelling of one file map
            // to the same tab.
            string normalizata = Path.GetFullPath(cale);
            // The path enters the recent list even when it is already open.
            Recente.Adauga(normalizata);

            var existent = GasesteDupaCale(normalizata);
            if (existent != null)
            {
                Activeaza(existent);
                return existent;
            }

            var editor = new PdfEditorView();
            // Subscribing before LoadFile lets a failure raised during loading still reach the
            // handler.
            editor.DeschidereEsuata += mesaj => TrateazaDeschidereEsuata(editor, mesaj);
            editor.LoadFile(normalizata);
            AdaugaFila(editor);
            return editor;
        }

        private void TrateazaDeschidereEsuata(PdfEditorView d, string mesaj)
        {
            // A failure reported after its tab was closed is ignored.
            if (!Editoare.Contains(d)) return;     // fila e deja înlăturată
            // A null message closes the tab without a message box.
            if (mesaj != null)
            {
                var win = Window.GetWindow(this);
                if (win != null)
                    MessageBox.Show(win, mesaj, baa.cal.aQJ(),
                                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            InchideFaraIntrebare(d);
        }

        /// <summary>
        /// The base's open request goes through Deschide, so normalisation, recents and tab reuse
        /// apply.
        /// </summary>
        protected override void DeschideFisier(string cale) => Deschide(cale);

        protected override DescriereFila Descriere(PdfEditorView editor)
        {
            // A tab with no path yet takes its title from baa.cal.aQj.
            var cale = editor.CaleDocument;
            return new DescriereFila(
                cale != null
                    ? Path.GetFileName(cale)
                    : baa.cal.aQj(),
                editor.CaleDocument,
                editor.IsModified,
                null, baa.cal.aai(), null);
        }
    }
}
