/*
 * Connects the PDF editor view's menus, dialogs and background work to its view model. Page
 * inserts go through the command manager, while format and crop go through RuleazaSalvareAsync
 * with a transform over the built document; ActualizeazaDupaModificare then refreshes the count,
 * thumbnails and undo buttons. Opening bytes runs through DeschideDocumentAsync, which keeps
 * asking for a password, and PDFium, file and signing work runs in Task.Run while UI objects stay
 * on the calling thread. Extraction, splitting and export read the stored base bytes, or a
 * document rebuilt from an editor snapshot when there are unsaved edits. Digital signing needs a
 * saved, unmodified document and reloads the file afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;
using VelviLin.Helpers;

namespace VelviLin.Content
{
    /// <summary>
    /// Editorul PDF: legăturile dintre părți — meniurile paginilor și ale documentului, încărcarea,
    /// salvarea, scrierea extragerilor și a împărțirilor, uneltele de adnotare și semnarea.
    /// </summary>
    public partial class PdfEditorView
    {
        #region Reîmprospătare

        /// <summary>După o schimbare a paginilor: numărul, vederea curentă, miniaturile lipsă și comenzile.</summary>
        private void ActualizeazaDupaModificare()
        {
            ActualizeazaNumarul();
            // Only pages without a thumbnail are rendered, so after an insert just the new pages
            // are generated.
            GenereazaMiniaturi(_vm.Pages.Where(p => p.Miniatura == null).ToList());
            ActualizeazaInterfata();
        }

        private void ActualizeazaInterfata()
        {
            // The buttons mirror the command manager, so this must run after any Execute, undo or
            // redo for them to stay accurate.
            btnUndo.IsEnabled = _vm.CommandManager.CanUndo;
            btnRedo.IsEnabled = _vm.CommandManager.CanRedo;
            ActualizeazaTitlul();
        }

        /// <summary>Modul Organizare: cadrele miniaturilor, refăcute din pagini.</summary>
        private void ConstruiesteOrganizarea()
        {
            // Does nothing outside Organizare mode.
            if (_mod != ModLucru.Organizare) return;
            RecreazaPanouPaginilor();
            ActualizeazaSelectiaVizuala();
        }

        private void ComutaSplitDupa(PdfPageItem pagina)
        {
            // Flips the split mark after this page, then rebuilds the frames so the mark becomes
            // visible.
            pagina.SplitDupa = !pagina.SplitDupa;
            ConstruiesteOrganizarea();
        }

        private void ActualizeazaSemneGutier()
        {
            // The signature list is rebuilt only while its side tab is the current one.
            if (FilaCurenta == FilaLaterala.Semnaturi) ConstruiesteSemnaturi();
        }

        private void ExtindeCuprins(bool extinde)
        {
            // Sets IsExpanded on the whole tree recursively. Items that are not TreeViewItem are
            // skipped by OfType, together with anything under them.
            foreach (TreeViewItem item in arboreCuprins.Items.OfType<TreeViewItem>())
                Extinde(item);
            void Extinde(TreeViewItem item)
            {
                item.IsExpanded = extinde;
                foreach (TreeViewItem copil in item.Items.OfType<TreeViewItem>()) Extinde(copil);
            }
        }

        #endregion

        #region Meniurile paginilor și ale documentului

        private void ActiuneMeniuPagina1(PdfPageItem pagina) => DeschidePaginaInAdnotare(pagina);
        /// <summary>
        /// The clicked page is ignored here; rotation, extraction and export act on the current
        /// selection.
        /// </summary>
        private void ActiuneMeniuPagina2(PdfPageItem pagina) => RotesteSelectia(90);
        private void ActiuneMeniuPagina3(PdfPageItem pagina) => RotesteSelectia(-90);
        private void ActiuneMeniuPagina4(PdfPageItem pagina) => ExtrageSelectia(false);
        /// <summary>
        /// The returned task is discarded, so the menu handler returns before the export finishes.
        /// </summary>
        private void ActiuneMeniuPagina5(PdfPageItem pagina) => _ = ExportaImagini();
        private void ActiuneMeniuPagina6(PdfPageItem pagina) => BtnTipareste_Click(this, new RoutedEventArgs());
        /// <summary>
        /// Inserts after the clicked page: a page at index 2 gives insert position 3.
        /// </summary>
        private void ActiuneMeniuPagina7(PdfPageItem pagina) => _ = InsereazaDinFisier(_vm.Pages.IndexOf(pagina) + 1);
        private void ActiuneMeniuPagina8(PdfPageItem pagina) => InsereazaPaginaAlba(_vm.Pages.IndexOf(pagina) + 1);
        private void ActiuneMeniuPagina9(PdfPageItem pagina)
        {
            // The dialog's result is discarded.
            _ = new ProprietatiPdfDialog(_vm, pagina, _vm.Pages.IndexOf(pagina)) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void ActiuneMeniuDocument1() => _ = Imparte();
        private void ActiuneMeniuDocument2() => _ = ExportaImagini();
        private void ActiuneMeniuDocument3() => _ = InsereazaDinFisier(PozitieInserareImplicita);
        private void ActiuneMeniuDocument4() => InsereazaPaginaAlba(PozitieInserareImplicita);
        private void ActiuneMeniuDocument5() => _ = OptimizeazaComprimaAsync();
        private void ActiuneMeniuDocument6() => _ = FormateazaPaginile();
        private void ActiuneMeniuDocument7() => _ = DecupeazaPaginile();

        /// <summary>Elementele meniului „Inserează”: pagini din fișier, pagină albă, imagine din clipboard.</summary>
        private List<MenuItem> ElementeMeniuInserare(Func<int> pozitie) => new()
        {
            CreeazaElementMeniu(Texte.EtichetaActiuneComunaA(), () => _ = InsereazaDinFisier(pozitie())),
            CreeazaElementMeniu(Texte.EtichetaActiuneComunaB(), () => InsereazaPaginaAlba(pozitie())),
            CreeazaElementMeniu("Imagine din clipboard", () => _ = LipesteImagine(pozitie()), Clipboard.ContainsImage()),
        };

        private async Task InsereazaDinFisier(int pozitie)
        {
            // Requires an open file and no busy operation in progress.
            if (_vm.FilePath == null || _ocupat) return;
            var dlg = new OpenFileDialog
            {
                Filter = "PDF și imagini|*.pdf;*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff|Toate fișierele|*.*",
                Multiselect = true,
            };
            if (dlg.ShowDialog() != true) return;
            // A single non-image file goes to ImportaPdf. Several files, or any single image, go
            // to ImportaFisiere; for example, picking a.pdf and b.png takes the second path.
            if (dlg.FileNames.Length == 1 && !PaginiDinImagini.EImagine(dlg.FileName))
                await ImportaPdf(dlg.FileName, pozitie, true);
            else
                await ImportaFisiere(dlg.FileNames.ToList(), pozitie);
        }

        private void InsereazaPaginaAlba(int pozitie)
        {
            if (_vm.FilePath == null) return;
            // Pagina albă ia mărimea paginii de dinaintea ei (sau A4).
            Size marime = pozitie > 0 && pozitie <= _vm.Pages.Count ? _vm.Pages[pozitie - 1].MarimePuncte : new Size(595, 842);
            InsereazaPagini(new List<PdfPageItem> { new() { Source = SursaPagina.Alba, MarimePuncte = marime } }, pozitie, Texte.EtichetaActiuneComunaB());
        }

        private void InsereazaPagini(List<PdfPageItem> pagini, int pozitie, string descriere)
        {
            if (pagini.Count == 0) return;
            // Clamps the position to the range 0..Count: -1 becomes 0, and Count+5 becomes Count,
            // which appends.
            pozitie = Math.Clamp(pozitie, 0, _vm.Pages.Count);
            // The insert goes through the command manager so it can be undone; afterwards the
            // inserted pages become the selection.
            _vm.CommandManager.Execute(new InsertPagesCommand(_vm.Pages, pozitie, pagini));
            ActualizeazaDupaModificare();
            SelecteazaPagini(pagini);
            MessageManager.SendStatus($"{pagini.Count} {(pagini.Count == 1 ? "pagină inserată" : "pagini inserate")}: {descriere}", Brushes.Green);
        }

        /// <summary>Inserează paginile unui PDF construit în memorie (din imagini).</summary>
        private void InsereazaPdf(byte[] pdf, string descriere, int pozitie)
        {
            try
            {
                // The in-memory bytes are opened without a password. Any failure appears in the
                // status bar instead of reaching the caller.
                var sursa = new SursaPdfExterna(descriere, pdf, null, DocumentPdfium.Deschide(pdf, null, false));
                InsereazaPagini(_vm.CreeazaPaginiExterne(sursa, null), pozitie, descriere);
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("* " + DescriereEroare(ex), Brushes.Red);
            }
        }

        private async Task<SursaPdfExterna> DeschideSursaExterna(string cale)
        {
            try
            {
                // The file read runs on the thread pool, while a password prompt from
                // DeschideDocumentAsync runs back on the calling thread.
                byte[] continut = await Task.Run(() => File.ReadAllBytes(cale));
                var deschis = await DeschideDocumentAsync(continut, Path.GetFileName(cale));
                // The result is null when the password prompt is cancelled, and also when any
                // exception was reported in the catch block. The tuple holds the document first
                // and the password second, so the constructor takes them in swapped order.
                return deschis is { } d ? new SursaPdfExterna(cale, continut, d.Item2, d.Item1) : null;
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("* " + Path.GetFileName(cale) + ": " + DescriereEroare(ex), Brushes.Red);
                return null;
            }
        }

        private void ExtrageSelectia(bool stergeDupa) => _ = Extrage(stergeDupa);

        private void InlocuiestePaginile() => _ = ImportContinut();

        #endregion

        #region Încărcare

        private static byte[] CitesteContinut(string cale) => File.ReadAllBytes(cale);

        private static Dictionary<int, AdnotariPreluate> CitesteAdnotari(byte[] continut, DocumentPdfium document)
            => PdfEditorViewModel.CitesteAdnotarile(document, continut);

        /// <summary>Deschide documentul; unul cifrat cere parola până e bună ori utilizatorul renunță (null).</summary>
        private async Task<(DocumentPdfium, string)?> DeschideDocumentAsync(byte[] continut, string nume)
        {
            // The first attempt uses no password. The loop ends only on a successful open or when
            // the user cancels the prompt.
            string parola = null;
            while (true)
            {
                try
                {
                    // A fresh local per attempt gives the background call a fixed value,
                    // independent of later reassignments of parola.
                    string p = parola;
                    return (await Task.Run(() => DocumentPdfium.Deschide(continut, p)), parola);
                }
                catch (PdfParolaNecesaraException ex)
                {
                    // The prompt changes when the previous password was rejected. Exceptions of
                    // any other type leave the loop and reach the caller.
                    parola = CereText(nume, ex.ParolaGresita ? "Parola nu e bună. Parola documentului:" : "Parola documentului:", true);
                    if (parola == null) return null;
                }
            }
        }

        /// <summary>O casetă simplă care cere un text (ori o parolă); null la renunțare.</summary>
        private string CereText(string titlu, string eticheta, bool parola)
        {
            var text = new TextBox { Margin = new Thickness(0, 4, 0, 8) };
            // Both input boxes are built, but only the one chosen by the parola flag is added to
            // the panel.
            var ascuns = new PasswordBox { Margin = new Thickness(0, 4, 0, 8) };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 6, 0) };
            var renunta = new Button { Content = "Renunță", IsCancel = true, Width = 80 };
            var butoane = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            butoane.Children.Add(ok);
            butoane.Children.Add(renunta);
            var panou = new StackPanel { Margin = new Thickness(12) };
            panou.Children.Add(new TextBlock { Text = eticheta });
            panou.Children.Add(parola ? ascuns : text);
            panou.Children.Add(butoane);
            var f = new Window
            {
                Title = titlu, Content = panou, Width = 360, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
                Owner = FereastraParinte(),
            };
            // Setting DialogResult closes the window. The cancel button closes it through
            // IsCancel, and so does Esc.
            ok.Click += (_, _) => f.DialogResult = true;
            f.Loaded += (_, _) => { if (parola) ascuns.Focus(); else text.Focus(); };
            // Cancelling returns null, while confirming with an empty box returns "", so callers
            // can tell the two apart.
            return f.ShowDialog() == true ? (parola ? ascuns.Password : text.Text) : null;
        }

        #endregion

        #region Salvare, extragere, împărțire, export

        private async Task Salveaza(string caleNoua)
        {
            // PregatesteScriere supplies the target path and the page snapshot; when it returns
            // false nothing is written.
            if (!PregatesteScriere(caleNoua, out string tinta, out var instantaneu)) return;
            (byte[] continut, DocumentPdfium documentNou, Dictionary<int, AdnotariPreluate> adnotariNoi) scris = default;
            bool ok = false;
            await RuleazaOcupatAsync("Se salvează...", async () =>
            {
                scris = await Task.Run(() => ConstruiesteSiCitesteDocumentul(tinta, instantaneu));
                // ok is set only after the build finished, so AplicaStareaScrisa runs only with a
                // real result.
                ok = true;
            });
            // The last argument is true when saving to a new path.
            if (ok) AplicaStareaScrisa(tinta, scris.continut, scris.documentNou, scris.adnotariNoi, caleNoua != null);
        }

        private async Task ScrieExtragereAsync(List<int> indici, string cale, string parola)
        {
            // A snapshot is taken only when there are unsaved edits; otherwise the stored base
            // bytes are used as they are.
            var instantaneu = _vm.IsModified ? _vm.InstantaneuPentruScriere() : null;
            byte[] baza = _vm.ContinutBaza;
            await Task.Run(() =>
            {
                // Cu modificări, extragerea pleacă de la documentul construit, în ordinea din editor.
                byte[] document = instantaneu == null ? baza : _vm.ConstruiesteDocument(instantaneu, false, false);
                // The base bytes keep the original page order, so editor indices are mapped
                // through OriginalIndex. For example, after a move, editor page 0 may be original
                // page 3. The built document already follows editor order, so its indices are used
                // directly.
                var surse = instantaneu == null ? indici.Select(i => _vm.Pages[i].OriginalIndex).ToList() : indici;
                ScriitorPdf.ScrieFisier(cale, ScriitorPdf.Extrage(document, parola, surse));
            });
        }

        private async Task ScrieSegmenteAsync(ImpartireDialog dlg, string parola, List<string> scrise)
        {
            // Unlike extraction, the modified document is built here on the calling thread, before
            // Task.Run.
            byte[] lucru = _vm.IsModified ? _vm.ConstruiesteDocument(_vm.InstantaneuPentruScriere(), false, false) : _vm.ContinutBaza;
            var nume = await Task.Run(() =>
            {
                // In size mode the megabyte limit is converted to bytes, so 5 becomes 5 242 880.
                // The other modes take the dialog's (Start, End) segments.
                var segmente = dlg.Mod == ModImpartire.Marime
                    ? ScriitorPdf.SegmentePeMarime(lucru, parola, (long)(dlg.MaximMegaocteti * 1024d * 1024d))
                    : dlg.Segmente.Select(s => (s.Start, s.End)).ToList();
                // Chapter titles are passed only in Capitole mode; the other modes pass null.
                var numeParti = Impartire.Nume(dlg.Prefix, segmente.Count, dlg.Mod == ModImpartire.Capitole ? dlg.Titluri : null);
                var fisiere = ScriitorPdf.Imparte(lucru, parola, segmente);
                var cai = new List<string>();
                for (int i = 0; i < fisiere.Count; i++)
                {
                    // File names and written parts are matched by index, so both lists are assumed
                    // to have the same length.
                    string cale = Path.Combine(dlg.Folder, numeParti[i]);
                    ScriitorPdf.ScrieFisier(cale, fisiere[i]);
                    cai.Add(cale);
                }
                return cai;
            });
            // The paths reach the caller's list only after every part was written.
            scrise.AddRange(nume);
        }

        /// <summary>Semnele de carte de pe primul nivel, ca (pagină, titlu), pentru împărțirea pe capitole.</summary>
        private static List<(int, string)> SemneDeCarteImpartire(List<SemnDeCarte> semne)
            => semne.Where(s => s.Pagina.HasValue).Select(s => (s.Pagina!.Value, s.Titlu)).ToList();

        private List<int> IndiciPagini(bool doarSelectate)
            => (doarSelectate ? PaginiSelectate() : _vm.Pages.ToList()).Select(p => _vm.Pages.IndexOf(p)).ToList();

        private static string DescriereInterval(List<int> indici)
            => string.Join(",", indici.OrderBy(i => i).Select(i => i + 1));

        private async Task<int> ExportaImaginiAsync(List<int> indici, string folder, string parola, string prefix, bool jpeg, int dpi)
        {
            var pagini = indici.Select(i => _vm.Pages[i]).ToList();
            int scrise = 0;
            foreach (PdfPageItem pagina in pagini)
            {
                // Randarea în PDFium rulează în fundal; codarea imaginii rămâne aici.
                Size mp = pagina.MarimePuncte;
                bool laLat = pagina.Rotation % 180 != 0;
                // Points are converted to pixels at 72 points per inch. A 595-point width at 150
                // dpi gives 595/72*150 ≈ 1239.6, truncated to 1239, and never less than 1.
                int latime = Math.Max(1, (int)(mp.Width / 72.0 * dpi)), inaltime = Math.Max(1, (int)(mp.Height / 72.0 * dpi));
                BitmapSource imagine = await Task.Run(() =>
                {
                    var b = _vm.RandeazaPagina(pagina, latime, inaltime);
                    // Freezing lets the bitmap made on the pool thread be used on the calling
                    // thread.
                    b?.Freeze();
                    return b;
                });
                // Pages that fail to render are skipped and not counted.
                if (imagine == null) continue;
                if (pagina.Rotation != 0)
                    imagine = new TransformedBitmap(imagine, new RotateTransform(pagina.Rotation));
                BitmapEncoder encoder = jpeg ? new JpegBitmapEncoder { QualityLevel = 90 } : new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imagine));
                // The name uses the page's 1-based position padded to three digits: prefix "doc"
                // and index 4 give "doc_005.png" or "doc_005.jpg".
                string cale = Path.Combine(folder, $"{prefix}_{_vm.Pages.IndexOf(pagina) + 1:D3}{(jpeg ? ".jpg" : ".png")}");
                // The using block closes each file before the next page is rendered.
                using (var fs = File.Create(cale)) encoder.Save(fs);
                scrise++;
            }
            return scrise;
        }

        /// <summary>Documentul cu transformarea aplicată devine noua bază a editorului.</summary>
        private StareBaza ConstruiesteBaza(List<PaginaDeScris> instantaneu, Func<byte[], byte[]> transformare, bool aplatizeaza)
        {
            byte[] construit = _vm.ConstruiesteDocument(instantaneu, false, aplatizeaza);
            // When the transform returns null, no new base is built and the method returns null.
            byte[] continut = transformare(construit);
            if (continut == null) return null;
            // The transformed bytes are reopened with the current password. The new state takes
            // its signature count and encryption flag from that reopened document.
            var document = DocumentPdfium.Deschide(continut, _vm.Parola);
            var pagini = PdfEditorViewModel.CreeazaPagini(document, PdfEditorViewModel.CitesteAdnotarile(document, continut));
            return new StareBaza(continut, document, pagini, document.NumarSemnaturi, document.EsteCriptat);
        }

        /// <summary>Schimbă formatul paginilor (toate sau cele selectate), ca pas anulabil.</summary>
        private async Task FormateazaPaginile()
        {
            if (_vm.FilePath == null || _ocupat) return;
            var dlg = new FormatPaginaDialog(_selectie.Count, _vm.PageCount) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() != true) return;
            var indici = IndiciPagini(dlg.DoarSelectate);
            // The password and indices are read before the background lambda runs. The transform
            // receives the built bytes and returns the resized ones.
            string parola = _vm.Parola;
            await RuleazaSalvareAsync(dlg.NumeFormat, baza =>
            {
                // The using declaration disposes the PDFium document after Salveaza has produced
                // the bytes.
                using var doc = DocumentPdfium.Deschide(baza, parola, false);
                TransformariPagini.Redimensioneaza(doc, indici, dlg.Format, dlg.DupaOrientare);
                return doc.Salveaza();
            }, aplatizeaza: false);
        }

        /// <summary>Decupează paginile (toate sau cele selectate) la zona aleasă pe prima dintre ele, ca pas anulabil.</summary>
        private async Task DecupeazaPaginile()
        {
            if (_vm.FilePath == null || _ocupat) return;
            // The crop zone is chosen on the first page of the selection, or of the document when
            // nothing is selected.
            PdfPageItem pagina = PaginiSelectateSauToate()[0];
            Size mp = pagina.MarimePuncte;
            // Renders at one pixel per point, so the preview's pixel size equals the page size in
            // points.
            BitmapSource imagine = _vm.RandeazaPagina(pagina, Math.Max(1, (int)mp.Width), Math.Max(1, (int)mp.Height));
            // Dialogul arată pagina așa cum se vede, cu rotația din editor.
            if (imagine != null && pagina.Rotation != 0) imagine = new TransformedBitmap(imagine, new RotateTransform(pagina.Rotation));
            // For rotations of 90 or 270 degrees width and height swap: 595×842 becomes 842×595,
            // matching the rotated preview.
            if (pagina.Rotation % 180 != 0) mp = new Size(mp.Height, mp.Width);
            var dlg = new DecupareDialog(imagine, mp, _selectie.Count, _vm.PageCount) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() != true) return;
            var indici = IndiciPagini(dlg.DoarSelectate);
            string parola = _vm.Parola;
            await RuleazaSalvareAsync("Se decupează...", baza =>
            {
                using var doc = DocumentPdfium.Deschide(baza, parola, false);
                // Either clears the existing crop on the chosen pages or crops them by the
                // dialog's margins.
                if (dlg.EliminaDecuparea) TransformariPagini.EliminaDecuparea(doc, indici);
                else TransformariPagini.Decupeaza(doc, indici, dlg.Margini);
                return doc.Salveaza();
            }, aplatizeaza: false);
        }

        /// <summary>Textele paginilor, pentru căutare.</summary>
        private List<string> AsiguraStraturile(List<PdfPageItem> pagini, System.Threading.CancellationToken? anulare)
            => pagini.Select(p => _vm.TextulPaginii(p, false).Text).ToList();

        #endregion

        #region Semnături

        private void ConstruiesteSemnaturi()
        {
            // Each signature becomes a text block, green when valid and orange otherwise, with
            // Motiv as its tooltip.
            listaSemnaturi.Items.Clear();
            foreach (StareSemnatura s in _semnaturi)
                listaSemnaturi.Items.Add(new TextBlock
                {
                    Text = $"{s.Semnatar}\n{DescriereSemnatura(s)}", TextWrapping = TextWrapping.Wrap, MaxWidth = 170,
                    Foreground = s.Valida ? Brushes.LightGreen : Brushes.Orange, ToolTip = s.Motiv,
                });
            // With no signatures, the list is hidden and the placeholder text is shown instead.
            bool gol = _semnaturi.Count == 0;
            listaSemnaturi.Visibility = gol ? Visibility.Collapsed : Visibility.Visible;
            txtFaraSemnaturi.Visibility = gol ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Eroare takes precedence. A valid signature shows "validă", the date in dd.MM.yyyy HH:mm
        /// when known, and the certificate problem when the certificate is not trusted. An invalid
        /// one shows one of two texts, chosen by Integra.
        /// </summary>
        private static string DescriereSemnatura(StareSemnatura s)
            => s.Eroare ?? (s.Valida
                ? $"validă{(s.Data is { } d ? ", " + d.ToString("dd.MM.yyyy HH:mm") : "")}{(s.CertificatDeIncredere ? "" : " — " + s.ProblemaCertificat)}"
                : s.Integra ? "documentul a fost modificat după semnare" : "conținutul semnat nu mai corespunde");

        /// <summary>Semnătura olografă salvată, pusă în mijlocul paginii curente.</summary>
        private void PuneSemnatura(string cale, double latime)
        {
            byte[] octeti;
            // Only IOException is caught; the reason is shown in the status bar and nothing is
            // placed.
            try { octeti = File.ReadAllBytes(cale); }
            catch (IOException ex) { MessageManager.SendStatus("* " + ex.Message, Brushes.Red); return; }
            if (_mod != ModLucru.Adnotare) AplicaMod(ModLucru.Adnotare);
            // If the bytes cannot be decoded as an image, nothing is placed.
            if (DecodeazaImagine(octeti, false) is { } imagine)
                vizualizator.PuneInMijloculPaginii(ConstruiesteAdnotare(imagine, TipAdnotare.Semnatura, latime));
        }

        private void DeschideDosarulSemnaturilor(object sender, RoutedEventArgs e)
        {
            // CreateDirectory does nothing when the folder already exists; the shell then opens
            // the folder.
            Directory.CreateDirectory(DosarSemnaturi);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DosarSemnaturi) { UseShellExecute = true });
        }

        /// <summary>Semnează digital documentul salvat: certificatul, zona casetei, dialogul, apoi scrierea.</summary>
        private void AdaugaSemnatura()
        {
            if (_vm.FilePath == null || _ocupat) return;
            // Signing works on the saved base bytes, so unsaved edits block it.
            if (_vm.IsModified)
            {
                MessageManager.SendStatus("* Salvați documentul înainte de semnare.", Brushes.Yellow);
                return;
            }
            X509Certificate2 certificat = AlegeCertificatul();
            if (certificat == null) return;
            if (_mod != ModLucru.Adnotare) AplicaMod(ModLucru.Adnotare);
            // Offers unsigned signature fields whose page index is within the current page count.
            // The ! is safe because the pattern has already checked Pagina.
            var campuri = StructuraPdf.Citeste(_vm.ContinutBaza).CampuriSemnatura()
                .Where(c => c.Valoare == null && c.Pagina is int p && p < _vm.Pages.Count)
                .Select(c => (_vm.Pages[c.Pagina!.Value], c.Dreptunghi, c.Obiect)).ToList();
            // The callback receives null when zone selection is cancelled; otherwise signing
            // starts and is not awaited.
            vizualizator.CereZonaSemnaturii(campuri, zona =>
            {
                if (zona != null) _ = SemneazaAsync(certificat, zona);
            });
        }

        private async Task SemneazaAsync(X509Certificate2 certificat, ZonaSemnaturii zona)
        {
            var dialog = new SemnareDialog(certificat, zona.Locatie.Size, SemnaturiSalvate()) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true) return;
            // The base bytes and path are captured before any await.
            byte[] original = _vm.ContinutBaza;
            string cale = _vm.FilePath;
            var cerere = new CerereSemnare
            {
                Pagina = zona.Pagina.OriginalIndex,
                Dreptunghi = zona.Locatie,
                CampExistent = zona.Cheie,
                Aspect = marime => AspectSemnatura.Construieste(marime, dialog.Randuri, dialog.Olograf, PdfSigningHelper.SignatureWatermarkImagePath),
                Nume = certificat.GetNameInfo(X509NameType.SimpleName, false),
                Motiv = dialog.Motiv,
                Locatie = dialog.Locatie,
            };
            bool ok = false;
            await RuleazaOcupatAsync("Se semnează...", async () =>
            {
                // Order matters: prepare the document, sign its data as CMS, optionally add a
                // timestamp, embed the CMS, then overwrite the file on disk.
                var document = await Task.Run(() => SemnatorPdf.Pregateste(original, cerere));
                byte[] cms = await Task.Run(() => SemnaturaCms.Semneaza(document.DateDeSemnat(), certificat));
                if (dialog.MarcaTemporala)
                {
                    // The timestamp request has a 20-second limit. On failure the signature is
                    // kept without a timestamp and only a warning is shown.
                    var (cuMarca, _, eroare) = await SemnaturaCms.AdaugaMarcaTemporala(cms, SemnaturaCms.ServereMarcaTemporala, TimeSpan.FromSeconds(20));
                    if (cuMarca != null) cms = cuMarca;
                    else MessageManager.SendStatus("* Fără marcă temporală: " + eroare, Brushes.Yellow);
                }
                byte[] semnat = await Task.Run(() => SemnatorPdf.Finalizeaza(document, cms));
                await Task.Run(() => ScriitorPdf.ScrieFisier(cale, semnat));
                ok = true;
            });
            // Without a completed signing nothing is reloaded.
            if (!ok) return;
            _caleCeruta = cale;
            // Reloads from disk so the view shows the signed file.
            await IncarcaDinCale(cale);
        }

        /// <summary>Un certificat personal cu cheie privată, valabil azi; la mai multe, utilizatorul alege.</summary>
        private X509Certificate2 AlegeCertificatul()
        {
            // Reads the current user's personal store read-only; using disposes the store at the
            // end.
            using var magazin = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            magazin.Open(OpenFlags.ReadOnly);
            // Keeps certificates with a private key whose validity window contains the current
            // moment.
            var valabile = magazin.Certificates.OfType<X509Certificate2>()
                .Where(c => c.HasPrivateKey && c.NotAfter > DateTime.Now && c.NotBefore < DateTime.Now).ToList();
            if (valabile.Count == 0)
            {
                MessageManager.SendStatus("* Nu există un certificat personal valabil pentru semnare.", Brushes.Yellow);
                return null;
            }
            // A single match is returned without a dialog.
            if (valabile.Count == 1) return valabile[0];
            var lista = new ListBox { Height = 180, DisplayMemberPath = "Subject", ItemsSource = valabile, SelectedIndex = 0 };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            var panou = new StackPanel { Margin = new Thickness(12) };
            panou.Children.Add(lista);
            panou.Children.Add(ok);
            var f = new Window { Title = "Certificatul semnăturii", Content = panou, Width = 420, SizeToContent = SizeToContent.Height, Owner = FereastraParinte(), WindowStartupLocation = WindowStartupLocation.CenterOwner };
            ok.Click += (_, _) => f.DialogResult = true;
            // The list shows each Subject with the first one preselected. Closing the window
            // without OK returns null.
            return f.ShowDialog() == true ? lista.SelectedItem as X509Certificate2 : null;
        }

        #endregion

        #region Unelte de adnotare și ștampile

        private void SelecteazaUnealta(UneltaAdnotare unealta)
        {
            // Outside Adnotare the tool is stored and the mode switch follows; inside that mode it
            // is activated directly.
            _unealta = unealta;
            if (_mod != ModLucru.Adnotare) AplicaMod(ModLucru.Adnotare);
            else ActiveazaUnealta(unealta);
        }

        private void ActiveazaUnealta(UneltaAdnotare unealta)
        {
            vizualizator.Unealta = unealta;
            vizualizator.Stil = StilCurent(unealta);
            // A toggle is checked only when its string Tag equals the tool's enum name.
            foreach (ToggleButton b in centruAdnotare.Children.OfType<ToggleButton>())
                b.IsChecked = b.Tag is string t && t == unealta.ToString();
            ActualizeazaPanouri();
        }

        /// <summary>Stilul uneltei (tabelul implicit); o unealtă fără stil propriu primește unul nou.</summary>
        private static StilAdnotare StilCurent(UneltaAdnotare unealta)
            => Stiluri.TryGetValue(unealta, out var stil) ? stil : Stiluri[unealta] = new StilAdnotare();

        /// <summary>
        /// Creion and Marker both map to Cerneala. Tools without an annotation type, such as
        /// Plasare and Selectare, give null.
        /// </summary>
        private static TipAdnotare? TipDinUnealta(UneltaAdnotare unealta) => unealta switch
        {
            UneltaAdnotare.Text => TipAdnotare.CasetaText,
            UneltaAdnotare.Notita => TipAdnotare.Notita,
            UneltaAdnotare.Evidentiere => TipAdnotare.Evidentiere,
            UneltaAdnotare.Subliniere => TipAdnotare.Subliniere,
            UneltaAdnotare.Taiere => TipAdnotare.Taiere,
            UneltaAdnotare.Creion or UneltaAdnotare.Marker => TipAdnotare.Cerneala,
            UneltaAdnotare.Linie => TipAdnotare.Linie,
            UneltaAdnotare.Sageata => TipAdnotare.Sageata,
            UneltaAdnotare.Dreptunghi => TipAdnotare.Dreptunghi,
            UneltaAdnotare.Elipsa => TipAdnotare.Elipsa,
            UneltaAdnotare.Acoperire => TipAdnotare.Acoperire,
            _ => null,
        };

        private static string NumeUnealta(UneltaAdnotare unealta)
            => TipDinUnealta(unealta) is { } tip ? Adnotare.Nume(tip) : unealta.ToString();

        private static string TextSfatUnealta(UneltaAdnotare unealta) => unealta switch
        {
            UneltaAdnotare.Plasare => "Faceți clic pe pagină pentru a plasa elementul.",
            UneltaAdnotare.Selectare => "Faceți clic pe o adnotare pentru a o selecta.",
            UneltaAdnotare.Evidentiere or UneltaAdnotare.Subliniere or UneltaAdnotare.Taiere => "Selectați textul paginii.",
            _ => "Trageți pe pagină pentru a desena.",
        };

        /// <summary>
        /// These checks decide which properties apply to each type. For example, Dreptunghi has
        /// colour, fill, thickness and opacity but no font, while Acoperire has colour and fill but
        /// neither thickness nor opacity.
        /// </summary>
        private static bool AreCuloare(TipAdnotare tip) => tip is not (TipAdnotare.Imagine or TipAdnotare.Semnatura);
        private static bool AreUmplere(TipAdnotare tip) => tip is TipAdnotare.Dreptunghi or TipAdnotare.Elipsa or TipAdnotare.Acoperire or TipAdnotare.CasetaText;
        private static bool AreGrosime(TipAdnotare tip) => tip is TipAdnotare.Cerneala or TipAdnotare.Linie or TipAdnotare.Sageata or TipAdnotare.Dreptunghi or TipAdnotare.Elipsa or TipAdnotare.CasetaText;
        private static bool AreOpacitate(TipAdnotare tip) => tip is not (TipAdnotare.Acoperire);
        private static bool AreFont(TipAdnotare tip) => tip is TipAdnotare.CasetaText or TipAdnotare.Stampila;

        /// <summary>Taste ale modului Adnotare: Delete șterge selecția, săgețile o mută, Ctrl+V lipește o imagine.</summary>
        private bool ActiuneDinAdnotare(Key tasta, ModifierKeys taste)
        {
            // While text is being edited no key is handled here, so typing reaches the text.
            if (vizualizator.EditeazaText) return false;
            if (tasta == Key.Delete && vizualizator.SelectieAdnotari.Count > 0) { vizualizator.StergeAdnotarileSelectate(); return true; }
            // Ctrl+V is checked before the selection test, so pasting works even with nothing
            // selected.
            if (tasta == Key.V && taste == ModifierKeys.Control) return AdaugaAdnotareaCopiataSauImagine();
            // Shift moves by 10 units; no modifier moves by 1.
            double pas = taste == ModifierKeys.Shift ? 10 : 1;
            // Arrow moves need a selection and accept only no modifier or Shift, so Ctrl+arrow
            // goes unhandled.
            if (vizualizator.SelectieAdnotari.Count == 0 || (taste != ModifierKeys.None && taste != ModifierKeys.Shift)) return false;
            switch (tasta)
            {
                case Key.Left: vizualizator.MutaSelectia(-pas, 0); return true;
                case Key.Right: vizualizator.MutaSelectia(pas, 0); return true;
                // Up passes a positive y offset and Down a negative one.
                case Key.Up: vizualizator.MutaSelectia(0, pas); return true;
                case Key.Down: vizualizator.MutaSelectia(0, -pas); return true;
                default: return false;
            }
        }

        /// <summary>Ștampila cu text propriu.</summary>
        private void PunePecetea()
        {
            string text = CereText(PdfCore.TextStampilaProprie, "Textul ștampilei:", false);
            // Cancelling or entering blank text places nothing. The stamp uses a fixed red, RGB
            // 192, 38, 45.
            if (!string.IsNullOrWhiteSpace(text)) PuneStampilaCuText(text, Color.FromRgb(192, 38, 45));
        }

        /// <summary>Ștampila e pregătită pentru plasare: clicul pe pagină o așază.</summary>
        private void PunePecetea(Adnotare stampila)
        {
            if (_mod != ModLucru.Adnotare) AplicaMod(ModLucru.Adnotare);
            // Arms placement only; the next click on a page sets the stamp down.
            vizualizator.PregatestePlasarea(stampila);
            ActualizeazaPanouri();
        }

        #endregion
    }
}
