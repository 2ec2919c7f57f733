/*
 * Brings content into the open PDF and sends it out, at a display index chosen by the caller, a
 * dialog or the drop point. Clipboard images and image files are built into one PDF on a worker
 * thread inside RuleazaOcupatAsync, then go to InsereazaPdf. PDF files are opened as external
 * sources, and their pages go through InsereazaPagini. The flatten, print and save-as handlers do
 * nothing when no file is loaded or _ocupat is set, and they close the viewer's editor before
 * reading the document.
 */
using ModAfisare = VelviLin.Content.ModLucru;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Helpers;

namespace VelviLin.Content;

public partial class PdfEditorView : UserControl, IDocumentInFila
{
    private async Task LipesteImagine(int pozitie)
    {
        if (!Clipboard.ContainsImage())
        {
            MessageManager.SendStatus(baa.cal.BLL(), Brushes.Yellow);
            return;
        }

        // The clipboard can report an image and still return null here, and then the paste ends
        // without a message.
        BitmapSource imagine = Clipboard.GetImage();
        if (imagine == null)
            return;

        // The conversion runs before Task.Run, so only the PNG bytes reach the worker thread and
        // the BitmapSource stays on the UI thread.
        var png = PaginiDinImagini.CaPng(imagine);
        byte[] pdf = null;
        // pdf is set inside the closure and stays null if the build never assigns it, so the check
        // below then skips the insertion.
        await RuleazaOcupatAsync(baa.cal.BLl(), () => Task.Run(() => { pdf = PaginiDinImagini.Construieste(new[] { png }); }));

        if (pdf != null)
            InsereazaPdf(pdf, baa.cal.BLM(), pozitie);
    }

    private async Task ImportaFisiere(List<string> fisiere, int pozitie)
    {
        // PDFs are imported first, in list order, and the images follow as one block after them.
        List<string> imagini = fisiere.Where(PaginiDinImagini.EImagine).ToList();

        foreach (string fisier in fisiere.Where(f => !PaginiDinImagini.EImagine(f)))
        {
            int paginiInainte = _vm.PageCount;
            await ImportaPdf(fisier, pozitie, false);
            // The position moves by the page count actually added, so the next file lands after
            // the previous one. For example, at position 3 a PDF that adds 5 pages moves it to 8,
            // and one that adds nothing leaves it at 3.
            pozitie += _vm.PageCount - paginiInainte;
        }

        if (imagini.Count > 0)
            await InsereazaImagini(imagini, pozitie);
    }

    private async Task InsereazaImagini(IReadOnlyList<string> fisiere, int pozitie)
    {
        byte[] pdf = null;
        // The Select is lazy, so the files are read on the worker thread during the build, and all
        // images end up in a single PDF.
        await RuleazaOcupatAsync(baa.cal.BLm(), () => Task.Run(() => { pdf = PaginiDinImagini.Construieste(fisiere.Select(File.ReadAllBytes)); }));

        if (pdf != null)
        {
            // One file is described by its name, and several by their count followed by a suffix.
            string descriere = fisiere.Count != 1
                ? fisiere.Count + baa.cal.BLN()
                : Path.GetFileName(fisiere[0]);
            InsereazaPdf(pdf, descriere, pozitie);
        }
    }

    private async Task ImportaPdf(string cale, int pozitie, bool intreaba)
    {
        SursaPdfExterna sursa = await DeschideSursaExterna(cale);
        // A null source means the file could not be opened, and there is nothing to dispose.
        if (sursa == null)
            return;

        IReadOnlyList<int> paginiAlese = null;
        if (intreaba)
        {
            var dialog = new InsertPositionDialog(_vm.PageCount,
                baa.cal.BLn() + Path.GetFileName(cale) + baa.cal.BLO(),
                pozitie, sursa.Document.NumarPagini, false)
            {
                Owner = Window.GetWindow(this)
            };
            if (dialog.ShowDialog() != true)
            {
                // Nothing is created from the source on a cancel, so it is released here.
                sursa.Dispose();
                return;
            }
            pozitie = dialog.SelectedDisplayIndex;
            // The dialog can change both the target position and the subset of pages, and
            // paginiAlese stays null when no dialog is shown.
            paginiAlese = dialog.PaginiAlese;
        }

        List<PdfPageItem> pagini = _vm.CreeazaPaginiExterne(sursa, paginiAlese);
        InsereazaPagini(pagini, pozitie, baa.cal.aUl() + Path.GetFileName(cale));
    }

    private async void BtnAplatizeaza_Click(object sender, RoutedEventArgs e)
    {
        if (_vm.FilePath == null || _ocupat)
            return;

        vizualizator.InchideEditorul(true);

        // The annotations are totalled over all pages, and with none the user is told so without a
        // prompt.
        int numar = _vm.Pages.Sum(p => p.NumarAdnotari);
        if (numar == 0)
        {
            MessageManager.SendStatus(baa.cal.BLo(), Brushes.Gray);
            return;
        }

        string intrebare = baa.cal.BLP() + numar + baa.cal.BLp();
        if (MessageBox.Show(intrebare + baa.cal.BLQ(), baa.cal.BLq(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // Flattening runs through the save routine, and the success status appears only when that
        // returns true.
        if (await RuleazaSalvareAsync(baa.cal.BLR(), AdnotariPdf.Aplatizeaza, true))
            MessageManager.SendStatus(baa.cal.BfT() + numar + baa.cal.BLr(), Brushes.Green);
    }

    private async void BtnTipareste_Click(object sender, RoutedEventArgs e)
    {
        if (_vm.FilePath == null || _ocupat)
            return;

        vizualizator.InchideEditorul(true);

        // A negative current page, such as -1, is clamped to 0 before it reaches the dialog.
        int paginaCurenta = Math.Max(0, vizualizator.PaginaCurenta);
        // Selected pages are passed as indexes only in the Organizare mode, and are otherwise
        // null.
        List<int> paginiSelectate = _mod == ModAfisare.Organizare
            ? PaginiSelectate().Select(p => _vm.Pages.IndexOf(p)).ToList()
            : null;

        var dialog = new TiparireDialog(_vm.PageCount, paginaCurenta, paginiSelectate)
        {
            Owner = Window.GetWindow(this)
        };
        if (dialog.ShowDialog() != true || dialog.Setari == null)
            return;

        // With unsaved changes the snapshot is printed, so those edits appear on paper, and
        // otherwise the file is reopened from disk with the stored password.
        var instantaneu = _vm.IsModified ? _vm.InstantaneuPentruScriere() : null;
        string parola = _vm.Parola;
        SeteazaOcupat(true);
        txtHint.Text = baa.cal.BLS();

        DocumentPdfium document = null;
        try
        {
            try
            {
                document = await Task.Run(() => instantaneu != null
                    ? DocumentPdfium.Deschide(_vm.ConstruiesteDocument(instantaneu, false, false), parola)
                    : DocumentPdfium.Deschide(_vm.FilePath, parola));

                TiparirePdf.Tipareste(document, dialog.Pagini, dialog.Setari, dialog.Marime, dialog.OrientareAutomata, _vm.FileName);

                MessageManager.SendStatus(
                    baa.cal.BfT() + dialog.Pagini.Count + baa.cal.BkT()
                    + (dialog.Pagini.Count == 1 ? baa.cal.BLT() : baa.cal.BLs())
                    + baa.cal.kT() + dialog.Setari.PrinterName + baa.cal.az(),
                    Brushes.Green);
            }
            catch (Exception ex)
            {
                // Open and print errors become a status message because an exception escaping an
                // async void handler is not caught by any caller.
                MessageManager.SendStatus(baa.cal.BLt() + DescriereEroare(ex), Brushes.Red);
            }
        }
        finally
        {
            // The finally block disposes the document and clears the busy state on every path,
            // including failures.
            document?.Dispose();
            SeteazaOcupat(false);
            txtHint.Text = baa.cal.v();
        }
    }

    private async void BtnSalveaza_Click(object sender, RoutedEventArgs e)
    {
        await Salveaza(null);
    }

    private async void BtnSalveazaCa_Click(object sender, RoutedEventArgs e)
    {
        if (_vm.FilePath == null || _ocupat)
            return;

        vizualizator.InchideEditorul(true);

        var dialog = new SaveFileDialog
        {
            Title = baa.cal.BLU(),
            Filter = baa.cal.nu(),
            FileName = _vm.FileName,
            DefaultExt = baa.cal.nt(),
            InitialDirectory = Path.GetDirectoryName(_vm.FilePath),
            OverwritePrompt = true
        };
        if (dialog.ShowDialog() != true)
            return;

        await Salveaza(dialog.FileName);
    }

    private async void ThumbnailPanel_Drop(object sender, DragEventArgs e)
    {
        AscundeIndicatorInserare();
        // The insertion index is taken from the drop point before the data is examined, and is
        // shared by page moves and file imports.
        int pozitie = IndexInserarePentruPunct(e.GetPosition(thumbnailPanel));
        e.Handled = true;

        var pagini = e.Data.GetData("VelviLin.PdfPaginiInterne") as List<PdfPageItem>;
        if (pagini != null)
        {
            // Dragged pages that are no longer in the document are dropped from the move.
            pagini = pagini.Where(_vm.Pages.Contains).ToList();
            // A move that would leave the order unchanged is skipped, so no command is recorded.
            if (pagini.Count == 0 || MutareFaraEfect(pagini, pozitie))
                return;

            _vm.CommandManager.Execute(new MovePagesCommand(_vm.Pages, pagini, pozitie));
            ActualizeazaDupaModificare();
            // The moved pages are reselected so the selection follows them to their new place.
            SelecteazaPagini(pagini);
            return;
        }

        // When the drop is not an internal page drag, it is treated as dropped files.
        List<string> fisiere = FisierePdfTrase(e);
        if (fisiere.Count > 0)
            await ImportaFisiere(fisiere, pozitie);
    }
}
