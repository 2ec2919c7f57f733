/*
 * Handles the PDF editor's keyboard shortcuts, saving, close confirmation, disposal, background
 * thumbnail rendering and undo/redo. Every save follows the same steps: PregatesteScriere checks
 * and takes a snapshot, ConstruiesteSiCitesteDocumentul writes the file and reopens it, and
 * AplicaStareaScrisa loads the result into the view model and refreshes the screen. Thumbnails are
 * rendered on a worker task that shares _ctsMiniaturi and _eliberat with the UI thread. Each
 * page's VersiuneMiniatura makes sure only the newest render of that page is shown. After an undo
 * or redo, AplicaComanda decides which of these refreshes to run, based on the command it gets
 * back.
 */
using Mod = VelviLin.Content.ModLucru;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VelviLin.Content
{
    /// <summary>
    /// Editor PDF cu modurile Citire, Organizare și Adnotare: taste rapide,
    /// salvare, închidere, miniaturi și anulare/refacere.
    /// </summary>
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        #region Taste

        /// <summary>
        /// Checks run from top to bottom, and the first one that matches handles the key and
        /// returns, so their order sets precedence. Nothing is handled while the editor is busy or
        /// has no file open.
        /// </summary>
        private void ProceseazaTasta(object sender, KeyEventArgs e)
        {
            if (_ocupat || _vm.FilePath == null)
                return;
            // When the key comes from a TextBox, the editing keys (Ctrl+C, Ctrl+A, Home/End,
            // Delete) are left to that box instead of acting on the document.
            bool inCasuta = e.OriginalSource is TextBox;
            ModifierKeys taste = Keyboard.Modifiers;
            // Escape cancels a signature zone in progress before any other Escape behaviour below
            // can run.
            if (e.Key == Key.Escape && vizualizator.Unealta == UneltaAdnotare.ZonaSemnatura)
            {
                vizualizator.AnuleazaZonaSemnaturii();
                e.Handled = true;
                return;
            }
            bool modAdnotareSauCitire = _mod == Mod.Citire || _mod == Mod.Adnotare;
            // In Adnotare mode, ActiuneDinAdnotare gets every key first, so any key it claims
            // overrides the global shortcuts that follow.
            if (_mod == Mod.Adnotare && !inCasuta && ActiuneDinAdnotare(e.Key, taste))
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F && taste == ModifierKeys.Control)
            {
                BtnDeschideCautare_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F3)
            {
                // F3 moves forward one match. Only an exact Shift moves back (-1), so
                // Ctrl+Shift+F3 still moves forward.
                Navigheaza(taste == ModifierKeys.Shift ? -1 : 1);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.P && taste == ModifierKeys.Control)
            {
                BtnTipareste_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.D && taste == ModifierKeys.Control)
            {
                BtnProprietati_Click(sender, e);
                e.Handled = true;
                return;
            }
            // Modifiers are compared with ==, so Ctrl+Shift+C does not match here. The same holds
            // for every shortcut in this method.
            if (modAdnotareSauCitire && !inCasuta &&
                e.Key == Key.C && taste == ModifierKeys.Control)
            {
                vizualizator.CopiazaSelectia();
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && !inCasuta &&
                e.Key == Key.A && taste == ModifierKeys.Control)
            {
                vizualizator.SelecteazaPagina();
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && taste == ModifierKeys.Control &&
                (e.Key == Key.OemPlus || e.Key == Key.Add))
            {
                vizualizator.ZoomInainte();
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && taste == ModifierKeys.Control &&
                (e.Key == Key.OemMinus || e.Key == Key.Subtract))
            {
                vizualizator.ZoomInapoi();
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && taste == ModifierKeys.Control &&
                (e.Key == Key.D0 || e.Key == Key.NumPad0))
            {
                // Ctrl+0 fits the whole page, Ctrl+1 sets the zoom to 1, and Ctrl+2 fits the page
                // width. Both the top-row and the numpad digits work.
                vizualizator.SeteazaModZoom(ModZoom.Pagina);
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && taste == ModifierKeys.Control &&
                (e.Key == Key.D1 || e.Key == Key.NumPad1))
            {
                vizualizator.SeteazaZoom(1);
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire && taste == ModifierKeys.Control &&
                (e.Key == Key.D2 || e.Key == Key.NumPad2))
            {
                vizualizator.SeteazaModZoom(ModZoom.Latime);
                e.Handled = true;
                return;
            }
            if (modAdnotareSauCitire &&
                !inCasuta && taste == ModifierKeys.None &&
                (e.Key == Key.Home || e.Key == Key.End))
            {
                // Home jumps to page index 0 and End to PageCount - 1. With 10 pages, End goes to
                // index 9.
                vizualizator.MergiLaPagina(
                    e.Key == Key.Home ? 0 : _vm.PageCount - 1, 0);
                e.Handled = true;
                return;
            }
            // Ctrl+A in Organizare selects every page, while the same keys in Citire/Adnotare
            // select the viewer's page content, because the mode is checked first.
            if (_mod == Mod.Organizare && !inCasuta &&
                e.Key == Key.A && taste == ModifierKeys.Control)
            {
                SelecteazaTot();
                e.Handled = true;
                return;
            }
            if (_mod == Mod.Organizare && !inCasuta &&
                e.Key == Key.Delete && taste == ModifierKeys.None)
            {
                StergeSelectia();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                // Escape goes through a chain: close search if it is open, otherwise clear the
                // viewer selection in Citire/Adnotare. In Organizare, the first Escape clears a
                // non-empty selection and the next one switches to Citire. Escape is marked
                // handled even when no branch runs.
                if (_cautareDeschisa)
                    BtnInchideCautare_Click(sender, e);
                else if (modAdnotareSauCitire)
                    vizualizator.StergeSelectia();
                else if (_mod == Mod.Organizare &&
                         _selectie.Count > 0)
                    DeselecteazaTot();
                else if (_mod == Mod.Organizare)
                    SchimbaMod(Mod.Citire);
                e.Handled = true;
                return;
            }
            // In a text box these keys return without setting Handled, so the box does its own
            // copy, paste and undo. Without this, Ctrl+Z would reach the document's undo below.
            // Ctrl+S still saves from a text box.
            if (inCasuta && taste == ModifierKeys.Control &&
                (e.Key == Key.A || e.Key == Key.C || e.Key == Key.V ||
                 e.Key == Key.Y || e.Key == Key.Z)) return;
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                BtnSalveazaCa_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                BtnSalveaza_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Undo_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Redo_Click(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region Salvare / închidere / eliberare

        /// <summary>
        /// Salvare sincronă în același fișier. Întoarce
        /// <c>true</c> dacă documentul e salvat sau nu avea modificări.
        /// </summary>
        public bool SalveazaSincron()
        {
            // When preparation stops, the result is !IsModified. An unchanged document counts as
            // saved, but a declined signature warning with pending changes returns false.
            if (!PregatesteScriere(null, out string tinta, out var instantaneu))
                return !_vm.IsModified;
            try
            {
                // Passes false for reeditează, so a plain save does not refresh the file tree.
                var (continut, documentNou, adnotariNoi) = ConstruiesteSiCitesteDocumentul(tinta, instantaneu);
                AplicaStareaScrisa(tinta, continut, documentNou, adnotariNoi, false);
                return true;
            }
            catch (Exception ex)
            {
                // An exception from building, writing or reopening is shown to the user and turns
                // into false. Callers such as ConfirmaInchiderea then keep the document open.
                MessageBox.Show(Limbi.Şterge(503) + _vm.FileName + Limbi.Şterge(504) + DescriereEroare(ex),
                    Limbi.Şterge(178), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Pregătirea scrierii: închide editorul de adnotări și avertizează
        /// când modificările invalidează semnăturile. Întoarce <c>false</c> la
        /// anulare sau când nu există nimic de scris.
        /// </summary>
        private bool PregatesteScriere(string? caleNoua,
                                       out string tinta,
                                       out List<PaginaDeScris>? instantaneu)
        {
            // The target is the new path for Save As, or else the current file. The empty fallback
            // only happens when FilePath is null, and the next check returns in that case.
            tinta = caleNoua ?? _vm.FilePath ?? "";
            instantaneu = null;
            if (_vm.FilePath == null || _ocupat)
                return false;
            // The annotation editor is closed before IsModified is read, so the check sees the
            // state after the editor closes.
            vizualizator.InchideEditorul(true);
            // Only a plain save with no changes stops here. Save As to a new path continues even
            // when nothing was modified.
            if (!_vm.IsModified && caleNoua == null)
            {
                MessageManager.SendStatus(Limbi.Şterge(505),
                    Brushes.Gray);
                return false;
            }
            if (_vm.IsModified && _vm.NumarSemnaturi > 0)
            {
                // Full paths are compared case-insensitively to choose between the warning for
                // overwriting this file and the one for writing a copy.
                bool pePropriu = string.Equals(
                    Path.GetFullPath(tinta), Path.GetFullPath(_vm.FilePath),
                    StringComparison.OrdinalIgnoreCase);
                // One signature uses a singular text, while a larger count is written as the
                // number followed by a plural text.
                string plural = _vm.NumarSemnaturi == 1
                    ? Limbi.Şterge(506)
                    : $"{_vm.NumarSemnaturi}{Limbi.Şterge(507)}";
                var avertisment = MessageBox.Show(
                    pePropriu
                        ? Limbi.Şterge(274) + plural + Limbi.Şterge(508)
                        : Limbi.Şterge(274) + plural + Limbi.Şterge(509),
                    Limbi.Şterge(363), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (avertisment != MessageBoxResult.Yes)
                    return false;
            }
            // A null snapshot tells ConstruiesteSiCitesteDocumentul to write ContinutBaza
            // unchanged, which is the path Save As takes for an unmodified file.
            instantaneu = _vm.IsModified
                ? _vm.InstantaneuPentruScriere()
                : null;
            return true;
        }

        /// <summary>Construiește octeții, îi scrie pe calea țintă și redeschide documentul.</summary>
        private (byte[] continut, DocumentPdfium documentNou, Dictionary<int, AdnotariPreluate> adnotariNoi)
            ConstruiesteSiCitesteDocumentul(string tinta, List<PaginaDeScris>? instantaneu)
        {
            byte[] continut = instantaneu == null
                ? _vm.ContinutBaza
                : _vm.ConstruiesteDocument(instantaneu, false, false);
            // The file is written before the reopen, so if the reopen throws, the new bytes are
            // already on disk but the view model keeps its old state.
            ScriitorPdf.ScrieFisier(tinta, continut);
            // The reopen reads the in-memory bytes with the stored password, so the new document
            // and its annotations match exactly what was written.
            DocumentPdfium documentNou = DocumentPdfium.Deschide(
                continut, _vm.Parola, true);
            var adnotariNoi = PdfEditorViewModel.CitesteAdnotarile(documentNou, continut);
            return (continut, documentNou, adnotariNoi);
        }

        /// <summary>
        /// Aplică în vm conținutul scris pe disc și reîmprospătează ecranul
        /// pentru noul document. <paramref name="reeditează"/> reîmprospătează
        /// și arborele de fișiere.
        /// </summary>
        private void AplicaStareaScrisa(string tinta, byte[] continut, DocumentPdfium documentNou,
                                        Dictionary<int, AdnotariPreluate> adnotariNoi, bool reeditează)
        {
            // DupaSalvare returns the pages whose thumbnails need a new render, so only those are
            // regenerated instead of the whole document.
            List<PdfPageItem> doarScrise = _vm.DupaSalvare(tinta, continut, documentNou, adnotariNoi);
            ActualizeazaDupaModificare();
            GenereazaMiniaturi(doarScrise);
            ActualizeazaTitlul();
            ActualizeazaInterfata();
            ActualizeazaInterfata();
            MessageManager.SendStatus(Limbi.Şterge(510) + tinta,
                Brushes.Green);
            // Set when the caller passes true, so the file tree picks up the file that was
            // written.
            if (reeditează)
                MainWindow.Instance?.RefreshFileTree();
        }

        /// <summary>
        /// Yes closes only if the synchronous save succeeds, and No closes and discards the
        /// changes. Cancel, or closing the dialog, keeps the document open.
        /// </summary>
        public bool ConfirmaInchiderea()
        {
            vizualizator.InchideEditorul(true);
            if (!_vm.IsModified)
                return true;
            string text = Limbi.Şterge(511) + _vm.FileName + Limbi.Şterge(512);
            // When a parent window is found, the dialog is shown with it as owner. Otherwise it
            // has no owner.
            Window? proprietar = FereastraParinte();
            MessageBoxResult r = proprietar != null
                ? MessageBox.Show(proprietar, text,
                    Limbi.Şterge(136), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning)
                : MessageBox.Show(text, Limbi.Şterge(136),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            return r switch
            {
                MessageBoxResult.Yes => SalveazaSincron(),
                MessageBoxResult.No => true,
                _ => false
            };
        }

        public void Elibereaza()
        {
            // The flag is set before the view model is disposed, so the thumbnail task can see it
            // and stop before it posts results from a disposed document.
            _eliberat = true;
            _ctsMiniaturi?.Cancel();
            vizualizator.Goleste();
            _vm.Dispose();
        }

        #endregion

        #region Miniaturi

        /// <summary>
        /// A call with no argument restarts every page on a fresh token and cancels the previous
        /// full pass. A partial call reuses the current token and creates one only if none exists.
        /// </summary>
        private void GenereazaMiniaturi(IEnumerable<PdfPageItem>? doar = null)
        {
            // "Doar" re-randează miniaturile indicate, fără să le anuleze
            // pe celelalte.
            if (doar == null)
            {
                _ctsMiniaturi?.Cancel();
                _ctsMiniaturi = new CancellationTokenSource();
            }
            CancellationToken token = (_ctsMiniaturi ??= new CancellationTokenSource()).Token;
            // The width is read on the UI thread before the worker starts.
            int latime = LatimeMiniatura;
            var lucru = new List<(PdfPageItem pagina, int versiune)>();
            foreach (PdfPageItem p in doar ?? _vm.Pages)
                lucru.Add((p, ++p.VersiuneMiniatura));
            if (lucru.Count == 0)
                return;

            Task.Run(() =>
            {
                foreach (var it in lucru)
                {
                    if (token.IsCancellationRequested)
                        break;
                    PdfPageItem pagina = it.pagina;
                    BitmapSource? brut = _vm.Miniatura(pagina, latime);
                    BitmapSource? desenat = DeseneazaAdnotarilePeMiniatura(pagina, brut);
                    // The bitmap is frozen so the UI thread can use a bitmap created on the worker
                    // thread.
                    if (desenat != null && !desenat.IsFrozen)
                        desenat.Freeze();
                    // This check runs after the slow render, so a cancel or dispose that arrives
                    // during the render stops the post.
                    if (token.IsCancellationRequested || _eliberat)
                        break;
                    // Posting with the token lets a cancelled generation skip updates that are
                    // already queued.
                    _ = Dispatcher.InvokeAsync(() =>
                    {
                        // Numai ultima generație scrie în miniatură.
                        if (pagina.VersiuneMiniatura == it.versiune)
                            pagina.Miniatura = desenat;
                    }, DispatcherPriority.Background, token);
                }
            });
        }

        /// <summary>
        /// Înfășoară miniatura cu adnotările paginii.
        /// </summary>
        private BitmapSource? DeseneazaAdnotarilePeMiniatura(PdfPageItem pagina, BitmapSource? brut)
        {
            // The raw bitmap is returned unchanged when there is none, when the page has no
            // annotations, or when the page has no geometry.
            if (brut == null || !pagina.AreAdnotari
                || _vm.Geometrie(pagina) is not { } geo)
                return brut;
            int latime = brut.PixelWidth, inaltime = brut.PixelHeight;
            var strat = new DrawingVisual();
            using (DrawingContext dc = strat.RenderOpen())
            {
                dc.DrawImage(brut, new Rect(0, 0, latime, inaltime));
                DesenatorAdnotari.DeseneazaToate(dc, pagina.Adnotari,
                    DesenatorAdnotari.PdfLaLocal(geo, new Size(latime, inaltime)));
            }
            // At 96 DPI one unit equals one pixel, so the target keeps the raw thumbnail's exact
            // size. The result is frozen because this runs on the worker thread.
            var dr = new RenderTargetBitmap(latime, inaltime, 96, 96, PixelFormats.Pbgra32);
            dr.Render(strat);
            dr.Freeze();
            return dr;
        }

        #endregion

        #region Buferul (undo/redo)

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (_ocupat)
                return;
            vizualizator.InchideEditorul(true);
            // Undo returns null when there is nothing to undo, and AplicaComanda then does
            // nothing.
            AplicaComanda(_vm.CommandManager.Undo());
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            if (_ocupat)
                return;
            vizualizator.InchideEditorul(true);
            AplicaComanda(_vm.CommandManager.Redo());
        }

        /// <summary>
        /// Aduce interfața la starea de după o comandă anulată sau refăcută.
        /// </summary>
        private void AplicaComanda(PdfCommand? comanda)
        {
            if (comanda == null)
                return;
            // The pages the command redrew get new thumbnails first.
            List<PdfPageItem> pagini = comanda.PaginiDesenate.ToList();
            if (pagini.Count > 0)
                GenereazaMiniaturi(pagini);
            // A command that changed only annotations refreshes the viewer overlay, the panels and
            // every thumbnail. Any other command needs the structural refresh and a new title.
            if (comanda.DoarAdnotari)
            {
                vizualizator.ReimprospateazaAdnotarile();
                ActualizeazaPanouri();
                GenereazaMiniaturi();
            }
            else
            {
                ActualizeazaDupaModificare();
                ActualizeazaTitlul();
            }
            ActualizeazaInterfata();
        }

        /// <summary>
        /// Reîmprospătează miniaturile paginilor atinse de comandă, panoul de
        /// adnotări și interfața.
        /// </summary>
        private void ReimprospateazaDupaComanda(PdfCommand comanda)
        {
            // The full pass raises every page's version after the partial pass, so the full pass's
            // renders are the ones that end up shown.
            GenereazaMiniaturi(comanda.PaginiDesenate.ToList());
            ActualizeazaPanouri();
            GenereazaMiniaturi();
            ActualizeazaInterfata();
        }

        private void ActualizeazaUndoRedo()
        {
            // The buttons follow the command manager, so they are disabled when its stacks are
            // empty.
            btnUndo.IsEnabled = _vm.CommandManager.CanUndo;
            btnRedo.IsEnabled = _vm.CommandManager.CanRedo;
            ActualizeazaInterfata();
        }

        #endregion
    }
}
