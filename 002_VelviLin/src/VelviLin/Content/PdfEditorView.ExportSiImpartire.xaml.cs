/*
 * Adds the editor's page-export, extraction, splitting, loading and content-import actions to the
 * PDF editor view. Most actions return early when _ocupat is set, collect choices through modal
 * dialogs, and copy the password and base name into locals. The long work then runs inside
 * RuleazaOcupatAsync, and a coloured status goes out through MessageManager. Page edits go through
 * _vm.CommandManager, followed by ActualizeazaDupaModificare. Loading sets the busy flag itself
 * and rechecks _eliberat after every await, disposing anything already opened if the view has been
 * released meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ookii.Dialogs.Wpf;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Helpers;
using Microsoft.Win32;

namespace VelviLin.Content;

public partial class PdfEditorView
{
    /// <summary>Exportă paginile (toate sau doar cele selectate) ca imagini, într-un dosar ales.</summary>
    private async Task ExportaImagini()
    {
        // No file loaded or another operation in progress means nothing happens, so two exports
        // never overlap.
        if (_vm.FilePath == null || _ocupat) return;
        // The dialog gets the selection count and total page count so it can offer exporting only
        // the selected pages.
        var optiuni = new ExportImaginiDialog(_selectie.Count, _vm.PageCount) { Owner = Window.GetWindow(this) };
        if (optiuni.ShowDialog() != true) return;
        // The folder picker starts in the document's directory, or in the default resource value
        // when DirectorDocument is null.
        var folder = new VistaFolderBrowserDialog
        {
            Description = DocumentResources.PdfExportImaginiDosarTitlu,
            UseDescriptionForTitle = true,
            SelectedPath = DirectorDocument ?? DocumentResources.PdfTextImplicit
        };
        if (folder.ShowDialog(Window.GetWindow(this)) != true) return;
        // Indices, password, prefix, format and DPI are copied into locals here, and the
        // background lambda below captures these copies.
        var indici = IndiciPagini(optiuni.DoarSelectate);
        var parola = _vm.Parola;
        var prefix = NumeBaza;
        var jpeg = optiuni.Jpeg;
        var dpi = optiuni.Dpi;
        // scrise stays 0 unless the lambda finishes and assigns the written count, and 0
        // suppresses the success status.
        var scrise = 0;
        await RuleazaOcupatAsync(DocumentResources.PdfExportImaginiOperatie,
            async () => scrise = await ExportaImaginiAsync(indici, folder.SelectedPath, parola, prefix, jpeg, dpi));
        if (scrise > 0)
            MessageManager.SendStatus(
                $"{DocumentResources.PdfStatusInceput}{scrise}{DocumentResources.PdfStatusDupaNumar}{(scrise == 1 ? DocumentResources.PdfImagineScrisa : DocumentResources.PdfImaginiScrise)}{DocumentResources.PdfStatusInDosar}{folder.SelectedPath}{DocumentResources.PdfStatusSfarsit}",
                Brushes.Green);
    }

    /// <summary>Scrie paginile selectate într-un PDF nou; cu <paramref name="stergeDupa" /> le și scoate din document.</summary>
    private async Task Extrage(bool stergeDupa)
    {
        var pagini = PaginiSelectate();
        if (pagini.Count == 0 || _ocupat) return;
        // Extract-and-delete is refused when it would remove every page, which would leave an
        // empty document.
        if (stergeDupa && pagini.Count >= _vm.Pages.Count)
        {
            MessageManager.SendStatus(DocumentResources.PdfExtragereToatePaginile, Brushes.Yellow);
            return;
        }

        // Indices are taken from the current page order before any removal, and they feed both the
        // suggested name and the writer.
        var indici = pagini.Select(p => _vm.Pages.IndexOf(p)).ToList();
        // The suggested name joins the base name, the extraction suffix, the cleaned interval
        // description and the PDF extension.
        var dlg = new SaveFileDialog
        {
            Title = DocumentResources.PdfExtragereTitlu,
            Filter = DocumentResources.PdfFilterCereredeadeschis,
            FileName = string.Concat(NumeBaza, DocumentResources.PdfExtragereSufixNume,
                Impartire.CurataNume(DescriereInterval(indici)), DocumentResources.PdfExtensie),
            InitialDirectory = DirectorDocument,
            OverwritePrompt = true
        };
        if (dlg.ShowDialog() != true) return;
        var parola = _vm.Parola;
        await RuleazaOcupatAsync(DocumentResources.PdfExtragereOperatie,
            () => ScrieExtragereAsync(indici, dlg.FileName, parola));
        // Pages are removed only after the new file has been written, as a RemovePagesCommand; the
        // selection is cleared because it held the removed pages.
        if (stergeDupa)
        {
            _vm.CommandManager.Execute(new RemovePagesCommand(_vm.Pages, pagini));
            _selectie.Clear();
            ActualizeazaDupaModificare();
        }

        MessageManager.SendStatus(
            $"{DocumentResources.PdfStatusInceput}{pagini.Count}{DocumentResources.PdfStatusDupaNumar}{(pagini.Count == 1 ? DocumentResources.PdfPaginaExtrasa : DocumentResources.PdfPaginiExtrase)}{DocumentResources.PdfStatusInFisier}{dlg.FileName}{DocumentResources.PdfStatusSfarsit}",
            Brushes.Green);
        MainWindow.Instance?.RefreshFileTree();
    }

    /// <summary>Împarte documentul în mai multe fișiere, după segmentele alese în dialog.</summary>
    private async Task Imparte()
    {
        if (_vm.FilePath == null || _ocupat) return;
        vizualizator.InchideEditorul(true);
        // Bookmark-based split points are offered only when DocumentBaza exists, otherwise an
        // empty list is passed.
        var semne = _vm.DocumentBaza == null
            ? new List<(int, string)>()
            : SemneDeCarteImpartire(_vm.SemneDeCarte());
        var dlg = new ImpartireDialog(NumeBaza, DirectorDocument ?? DocumentResources.PdfTextImplicit, _vm.PageCount,
            _vm.SegmenteSplit(), semne) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() != true) return;
        var parola = _vm.Parola;
        // ScrieSegmenteAsync appends each written file here, and its count decides whether a
        // status and file-tree refresh follow.
        var scrise = new List<string>();
        await RuleazaOcupatAsync(DocumentResources.PdfImpartireOperatie, () => ScrieSegmenteAsync(dlg, parola, scrise));
        if (scrise.Count > 0)
        {
            MessageManager.SendStatus(
                $"{DocumentResources.PdfImpartireStatusInceput}{scrise.Count}{DocumentResources.PdfImpartireStatusDosar}{dlg.Folder}{DocumentResources.PdfStatusSfarsit}",
                Brushes.Green);
            MainWindow.Instance?.RefreshFileTree();
        }
    }

    /// <summary>Citește fișierul, deschide documentul și îl încarcă în editor.</summary>
    private async Task IncarcaDinCale(string cale)
    {
        var nume = Path.GetFileName(cale);
        txtFileName.Text = nume;
        AfiseazaEroareCentrala(string.Concat(DocumentResources.PdfIncarcareInceput, nume, DocumentResources.PdfIncarcareSfarsit));
        SeteazaOcupat(true);
        try
        {
            // The file is read on the thread pool so the UI stays responsive.
            var continut = await Task.Run(() => CitesteContinut(cale));
            // _eliberat is checked after each await because the view may have been released
            // meanwhile; a document opened by then is disposed before returning.
            if (_eliberat) return;
            var deschis = await DeschideDocumentAsync(continut, nume);
            if (_eliberat)
            {
                deschis?.Item1.Dispose();
                return;
            }

            // A null result is a failed open without an exception, so DeschidereEsuata gets null
            // here, while the catch branch passes the message.
            if (!deschis.HasValue)
            {
                AfiseazaEroare(string.Concat(DocumentResources.PdfDeschidereEsuataInceput, nume, DocumentResources.PdfDeschidereEsuataSfarsit));
                DeschidereEsuata?.Invoke(null);
                return;
            }

            var document = deschis.Value.Item1;
            // Annotations are read in the background from both the raw content and the opened
            // document.
            var adnotari = await Task.Run(() => CitesteAdnotari(continut, document));
            if (_eliberat)
            {
                document.Dispose();
                return;
            }

            // The path originally requested, when set, takes precedence over the path actually
            // read.
            _vm.Incarca(_caleCeruta ?? cale, continut, deschis.Value.Item2, document, adnotari);
            AfiseazaEroareCentrala(null);
            txtPageCount.Text = $"{_vm.PageCount}{DocumentResources.PdfSufixNumarPagini}";
            vizualizator.Ataseaza(_vm);
            ActualizeazaDupaModificare();
            AplicaMod(ModLucru.Citire);
            DeselecteazaTot();
            ActualizeazaInterfata();
            // No signatures gives the default text; for 1 the singular forms are used, and for 2
            // both plural forms fill the two slots.
            var semnaturi = _vm.NumarSemnaturi <= 0
                ? DocumentResources.PdfTextImplicit
                : $"{DocumentResources.PdfSemnaturiInceput}{_vm.NumarSemnaturi}{DocumentResources.PdfSemnaturiDupaNumar}{(_vm.NumarSemnaturi == 1 ? DocumentResources.PdfFormaSingular : DocumentResources.PdfSemnaturiPlural)}{DocumentResources.PdfSemnaturiMijloc}{(_vm.NumarSemnaturi == 1 ? DocumentResources.PdfFormaSingular : DocumentResources.PdfSemnaturiPluralAcord)}{DocumentResources.PdfStatusSfarsit}";
            MessageManager.SendStatus(
                $"{DocumentResources.PdfDeschisInceput}{_vm.FileName}{DocumentResources.PdfDeschisSeparator}{_vm.PageCount}{DocumentResources.PdfDeschisDupaPagini}{semnaturi}",
                Brushes.Green);
            // This call is not awaited, so loading completes and clears the busy flag without
            // waiting for signature checking.
            VerificaSemnaturiAsync();
        }
        catch (Exception ex)
        {
            // After the view is released, errors are dropped without showing anything.
            if (_eliberat) return;
            var mesaj = string.Concat(DocumentResources.PdfDeschidereEsuataInceput, nume,
                DocumentResources.PdfDeschidereEsuataSeparator, DescriereEroare(ex));
            AfiseazaEroare(mesaj);
            DeschidereEsuata?.Invoke(mesaj);
        }
        finally
        {
            // The busy flag is cleared here on every path, including the early returns above.
            SeteazaOcupat(false);
        }
    }

    /// <summary>
    /// Replaces the selected pages with pages chosen from another PDF file, as a single command.
    /// </summary>
    private async Task ImportContinut()
    {
        var pagini = PaginiSelectate();
        if (pagini.Count == 0 || _ocupat) return;
        var dlg = new OpenFileDialog
        {
            Title = DocumentResources.PdfImportContinutTitle,
            Filter = DocumentResources.PdfFilterCereredeadeschis
        };
        if (dlg.ShowDialog() != true) return;
        var sursa = await DeschideSursaExterna(dlg.FileName);
        if (sursa is null) return;
        var numarSursa = sursa.Document.NumarPagini;
        var dialog = new InsertPositionDialog(_vm.PageCount,
            $"{DocumentResources.PdfInlocuiesteInceput}{(pagini.Count == 1 ? DocumentResources.PdfPosesteContinutPaginaNext0 : $"{DocumentResources.PdfInlocuiestePaginileInceput}{pagini.Count}{DocumentResources.PdfInlocuiestePaginileSfarsit}")}{DocumentResources.PdfInlocuiesteCuContinutDin}{Path.GetFileName(dlg.FileName)}{DocumentResources.HtmlR}",
            0, numarSursa, true)
            { Owner = Window.GetWindow(this) };
        // On cancel the opened source is disposed before returning.
        if (dialog.ShowDialog() != true)
        {
            sursa.Dispose();
            return;
        }

        var continut = _vm.CreeazaPaginiExterne(sursa, dialog.PaginiAlese);
        // The insert position is the index of the first selected page, taken before removal. For
        // example, with 6 pages and indices 2 and 4 selected, removal leaves 4 pages and the new
        // content goes in at index 2.
        var pozitie = _vm.Pages.IndexOf(pagini[0]);
        // Removal and insertion are wrapped in one ComandaCompusa so they are executed as a single
        // command.
        _vm.CommandManager.Execute(new ComandaCompusa(
            new RemovePagesCommand(_vm.Pages, pagini),
            new InsertPagesCommand(_vm.Pages, pozitie, continut)));
        ActualizeazaDupaModificare();
        // The inserted pages become the new selection and get thumbnails generated.
        SelecteazaPagini(continut);
        GenereazaMiniaturi(continut);
        MessageManager.SendStatus(
            $"{DocumentResources.PdfStatusInceput}{pagini.Count}{DocumentResources.PdfStatusDupaNumar}{(pagini.Count == 1 ? DocumentResources.PdfPaginiNext0 : DocumentResources.PdfAuFrostNslNext0)}{DocumentResources.PdfInlocuiteCu}{continut.Count}{DocumentResources.PdfPaginiDin}{Path.GetFileName(dlg.FileName)}{DocumentResources.PdfStatusSfarsit}",
            Brushes.Green);
    }
}
