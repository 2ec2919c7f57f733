/*
 * Handles image annotations and the side panels of the PDF editor view. A signature picked from
 * the saved-signature menu, a chosen image file or a clipboard image is decoded by
 * DecodeazaImagine into an ImaginePagina. ConstruiesteAdnotare then sizes it as an Adnotare, which
 * the viewer places at the middle of the page. The comments panel shows the pages' own annotations
 * at once, plus annotations already in the document. Those are fetched off the UI thread and
 * cached in _straine behind the _strainePreluate flag. Deleting from the panel runs a command and
 * then refreshes the viewer, thumbnails and list. The page thumbnail panel is rebuilt from
 * scratch, and each page's frame is registered in _cadreMiniaturi.
 */
using FilaPanou = VelviLin.Content.FilaLaterala;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviLin.Content
{
    public partial class PdfEditorView
    {
        /// <summary>
        /// Deschide meniul semnăturilor olografe salvate: plasare, încărcare nouă,
        /// deschiderea dosarului și ștergere.
        /// </summary>
        private void BtnSemnaturaOlografa_Click(object sender, RoutedEventArgs e)
        {
            // Without an open document there is nowhere to place a signature, so no menu is shown.
            if (_vm.FilePath == null)
            {
                return;
            }

            // The menu is built anew on every click, so it lists whatever signature files exist at
            // that moment.
            var meniu = new ContextMenu { PlacementTarget = btnSemnaturaOlografa, Placement = PlacementMode.Bottom };
            var cai = SemnaturiSalvate();
            foreach (var cale in cai)
            {
                // CreazaMiniatura returns null for an unreadable file, and the item then shows an
                // empty image instead of failing the whole menu.
                var miniatura = CreazaMiniatura(cale);
                var element = new MenuItem
                {
                    Header = new Border
                    {
                        Background = Brushes.White,
                        Padding = new Thickness(4),
                        Child = new Image { Source = miniatura, Height = 40, MaxWidth = 220, Stretch = Stretch.Uniform }
                    },
                    ToolTip = Strings.PdfEditorView_SemnaturaOlografaPuneTip,
                };
                // Each lambda captures its own cale, because a foreach variable is fresh on each
                // iteration.
                element.Click += (_, _) => PuneSemnatura(cale, 200.0);
                meniu.Items.Add(element);
            }

            // The separator is added only when thumbnails precede it, so it never sits at the top
            // of the menu.
            if (cai.Count > 0)
            {
                meniu.Items.Add(new Separator());
            }

            var incarca = new MenuItem { Header = Strings.PdfEditorView_SemnaturaOlografaIncarcaNoua };
            incarca.Click += (s, args) => IncarcaSemnaturaOlografa(s, args);
            meniu.Items.Add(incarca);
            var deschideFolder = new MenuItem { Header = Strings.PdfEditorView_SemnaturaOlografaDeschideFolder };
            deschideFolder.Click += DeschideDosarulSemnaturilor;
            meniu.Items.Add(deschideFolder);
            // The delete submenu appears only when there is at least one saved signature to
            // delete.
            if (cai.Count > 0)
            {
                var stergeMeniu = new MenuItem { Header = Strings.PdfEditorView_SemnaturaOlografaStergeTip };
                foreach (var cale in cai)
                {
                    var miniatura = CreazaMiniatura(cale);
                    var element = new MenuItem
                    {
                        Header = new Border
                        {
                            Background = Brushes.White,
                            Padding = new Thickness(2),
                            Child = new Image { Source = miniatura, Height = 28, MaxWidth = 160, Stretch = Stretch.Uniform }
                        },
                    };
                    // The file is removed at once. The open menu is not rebuilt, so the next click
                    // re-reads the list and the entry disappears then.
                    element.Click += (_, _) => File.Delete(cale);
                    stergeMeniu.Items.Add(element);
                }

                meniu.Items.Add(stergeMeniu);
            }

            // PlacementTarget and PlacementMode.Bottom position the menu just under the signature
            // button.
            meniu.IsOpen = true;
        }

        /// <summary>
        /// Decodează miniatura unei semnături salvate la 80px înălțime;
        /// null dacă fișierul nu poate fi citit.
        /// </summary>
        private static BitmapSource CreazaMiniatura(string cale)
        {
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad reads the whole image during EndInit and releases the file, so a
                // thumbnail shown in the menu does not keep the file open for the delete entry.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.UriSource = new Uri(cale);
                // Only the height is given, so WPF keeps the aspect ratio when decoding. Example:
                // a 600x200 file decodes as 240x80.
                bi.DecodePixelHeight = 80;
                bi.EndInit();
                // Freezing makes the bitmap read-only and usable from any thread.
                bi.Freeze();
                return bi;
            }
            catch (Exception)
            {
                // Any failure (missing file, bad path, unsupported format) yields null, and
                // callers treat it as no thumbnail.
                return null;
            }
        }

        /// <summary>
        /// Încarcă o semnătură olografă dintr-un fișier imagine și o plasează în mijlocul paginii.
        /// </summary>
        private void IncarcaSemnaturaOlografa(object sender, RoutedEventArgs e)
        {
            if (_vm.FilePath == null)
            {
                return;
            }

            // Null means the dialog was cancelled or the file could not be read, and the error was
            // already reported.
            var octetiPng = this.AlegeImagine(Strings.PdfEditorView_FOrmatSemnaturaOlografa);
            if (octetiPng != null)
            {
                // False keeps the image's background as it is. Null means decoding failed, and
                // DecodeazaImagine has already posted the error status.
                var p = DecodeazaImagine(octetiPng, false);
                if (p != null)
                {
                    vizualizator.PuneInMijloculPaginii(ConstruiesteAdnotare(p, TipAdnotare.Imagine));
                }
            }
        }

        /// <summary>
        /// Alege un fișier imagine și returnează octeții lui, sau null.
        /// </summary>
        private byte[] AlegeImagine(string titlu)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = titlu, Filter = Strings.PdfEditorView_FilterImagini };
            // ShowDialog returns a nullable bool, and anything other than an explicit true counts
            // as cancel.
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
            {
                return null;
            }

            try
            {
                return System.IO.File.ReadAllBytes(dialog.FileName);
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is turned into a red status message.
                Helpers.MessageManager.SendStatus(Strings.PdfEditorView_EroareCitire + ex.Message, System.Windows.Media.Brushes.Red);
                return null;
            }
        }

        /// <summary>
        /// Returns false only when the clipboard holds no usable image. It returns true once a
        /// bitmap was obtained, even if decoding then failed and reported its own error.
        /// </summary>
        private bool AdaugaAdnotareaCopiataSauImagine()
        {
            if (System.Windows.Clipboard.ContainsImage() == false)
            {
                return false;
            }

            var bitmap = System.Windows.Clipboard.GetImage();
            if (bitmap == null)
            {
                return false;
            }

            // The clipboard bitmap is encoded with CaPng first, so it goes through the same
            // decode, downscale and PNG path as a file.
            var imagine = DecodeazaImagine(PaginiDinImagini.CaPng(bitmap), false);
            if (imagine != null)
            {
                vizualizator.PuneInMijloculPaginii(ConstruiesteAdnotare(imagine, TipAdnotare.Imagine));
                Helpers.MessageManager.SendStatus(Strings.PdfEditorView_ConfirmaptieineJoasaImaginePaste, System.Windows.Media.Brushes.Green);
            }

            return true;
        }

        /// <summary>
        /// Decodează imaginea (micșorată la cel mult 2400px) și returnează png-ul final;
        /// la cerere fundalul alb devine transparent. Un JPEG nemicșorat rămâne neschimbat.
        /// </summary>
        private static ImaginePagina DecodeazaImagine(byte[] octeti, bool inlaturaFundalAlb)
        {
            try
            {
                using var ms = new System.IO.MemoryStream(octeti);
                // Only the first frame is used, which matters for multi-frame formats such as GIF
                // or TIFF.
                BitmapSource bitmap = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                // A JPEG is recognised by its leading FF D8 start-of-image marker, not by the file
                // name.
                bool esteJpeg = octeti.Length > 3 && octeti[0] == 0xFF && octeti[1] == 0xD8;
                bool scalata = false;
                // The longest side is capped at 2400 pixels with a uniform scale. Example:
                // 4800x1200 gives scara 0.5 and a 2400x600 result.
                if (Math.Max(bitmap.PixelWidth, bitmap.PixelHeight) > 2400)
                {
                    double scara = 2400d / Math.Max(bitmap.PixelWidth, bitmap.PixelHeight);
                    bitmap = new TransformedBitmap(bitmap, new ScaleTransform(scara, scara));
                    scalata = true;
                }

                if (inlaturaFundalAlb)
                {
                    // Background removal changes pixels, so the result always goes on to be
                    // encoded as PNG.
                    bitmap = InlaturaFundalAlb(bitmap);
                }
                else if (esteJpeg && !scalata)
                {
                    // An unscaled JPEG without background removal keeps its original compressed
                    // bytes, avoiding a larger PNG re-encode. Only its pixel size is taken from
                    // the decoded bitmap.
                    return new(octeti, bitmap.PixelWidth, bitmap.PixelHeight);
                }

                // Freezing before CaPng makes the transformed bitmap immutable for encoding.
                bitmap.Freeze();
                return new(PaginiDinImagini.CaPng(bitmap), bitmap.PixelWidth, bitmap.PixelHeight);
            }
            catch (Exception ex) when (ex is NotSupportedException or System.IO.FileFormatException or ArgumentException or System.IO.IOException)
            {
                // Only these four decoding exception types are caught and turned into a red status
                // with a null result. Others propagate to the caller.
                Helpers.MessageManager.SendStatus(Strings.PdfEditorView_ArgumentException, System.Windows.Media.Brushes.Red);
                return null;
            }
        }

        /// <summary>
        /// Transformă fundalul alb în transparență și decupează imaginea la conținut,
        /// cu o mică margine.
        /// </summary>
        private static BitmapSource InlaturaFundalAlb(BitmapSource bitmap)
        {
            // Converting to Bgra32 gives every pixel exactly four bytes in B, G, R, A order, which
            // the index arithmetic below relies on.
            var convertit = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int w = convertit.PixelWidth;
            int h = convertit.PixelHeight;
            // The stride is w*4 with no row padding, so the buffer holds exactly stride*h bytes.
            int stride = w * 4;
            var px = new byte[stride * h];
            convertit.CopyPixels(px, stride, 0);

            int xMin = w, yMin = h, xMax = -1, yMax = -1;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = (y * stride) + (x * 4);
                    // Luminance uses the 0.299/0.587/0.114 weights, applied in BGR order: px[i] is
                    // blue and px[i+2] is red.
                    double gri = ((0.114 * px[i]) + (0.587 * px[i + 1]) + (0.299 * px[i + 2]));
                    // Alpha fades linearly from unchanged at grey 150 or darker to fully
                    // transparent at 230 or lighter. Example: grey 190 gives (230-190)/80 = 0.5,
                    // so an opaque pixel gets alpha 127.
                    double alfa = Math.Clamp((230d - gri) / 80d, 0, 1) * px[i + 3];
                    px[i + 3] = (byte)alfa;
                    // Only pixels with alpha above 24 count as content, so faint near-white noise
                    // does not widen the crop box.
                    if (alfa > 24)
                    {
                        xMin = Math.Min(xMin, x);
                        xMax = Math.Max(xMax, x);
                        yMin = Math.Min(yMin, y);
                        yMax = Math.Max(yMax, y);
                    }
                }
            }

            var adnotare = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, px, stride);
            // If no pixel counts as content, xMax stays -1 and the transparent image is returned
            // at full size, uncropped.
            if (xMax < 0)
            {
                return adnotare;
            }

            // The margin is 2% of the shorter side, but at least 2 pixels. Example: 500x200 gives
            // 200/50 = 4 pixels.
            int margine = Math.Max(2, Math.Min(w, h) / 50);
            // Left and top edges are clamped at 0, and right and bottom at the image size.
            // Example: xMin 1 with margin 4 gives X = 0.
            var zona = new System.Windows.Int32Rect(Math.Max(0, xMin - margine), Math.Max(0, yMin - margine), 0, 0);
            // The +1 turns the inclusive xMax into an exclusive right edge before subtracting the
            // start.
            zona.Width = Math.Min(w, xMax + margine + 1) - zona.X;
            zona.Height = Math.Min(h, yMax + margine + 1) - zona.Y;
            return new CroppedBitmap(adnotare, zona);
        }

        /// <summary>
        /// Without latimeAsteptata, the annotation is 0.75 of the pixel size: 400x100 pixels gives
        /// 300x75. With it, the width is latimeAsteptata*raportLatime capped at 260, and the height
        /// follows the aspect ratio. Example: 200 with a 400x100 image gives 800, capped to 260x65.
        /// Each side is at least 4, and a zero height treats the ratio as 1.
        /// </summary>
        private static Adnotare ConstruiesteAdnotare(ImaginePagina p, TipAdnotare tip, double? latimeAsteptata = null)
        {
            double raportLatime = p.Inaltime > 0 ? (double)p.Latime / p.Inaltime : 1;
            var marime = latimeAsteptata != null ? new Size(Math.Min(latimeAsteptata.Value * raportLatime, 260), Math.Min(latimeAsteptata.Value * raportLatime, 260) / raportLatime) : new Size(p.Latime * 0.75, p.Inaltime * 0.75);
            return new Adnotare
            {
                Tip = tip,
                Imagine = p.Octeti,
                Dreptunghi = new Rect(0, 0, Math.Max(4, marime.Width), Math.Max(4, marime.Height)),
            };
        }

        /// <summary>
        /// Afișează comentariile în panoul lateral; preia întâi adnotările existente
        /// din document dacă nu au fost preluate.
        /// </summary>
        private void PreluaEIAfiseazaComentarii()
        {
            // The fetch is started without awaiting it. It fills the panel again itself when it
            // finishes.
            if (!_strainePreluate)
            {
                _ = _ComentariiRenderVeriOnScreen();
            }

            // The panel is filled at once with the pages' own annotations, and the empty text
            // reads as loading until the fetch completes.
            PopuleazaIncremental();
        }

        /// <summary>
        /// Invalidează adnotările existente preluate și reîmprospătează panoul dacă e vizibil.
        /// </summary>
        private void InvalideazaComentariile()
        {
            // Clearing the flag forces the next display to fetch the document's annotations again
            // instead of using _straine.
            _strainePreluate = false;
            _versiuneComentarii = _versiuneComentarii + 1;
            // The refetch happens now only if the comments tab is visible. Otherwise it waits for
            // the next call to PreluaEIAfiseazaComentarii.
            if (FilaCurenta == FilaPanou.Comentarii && panouLateral.Visibility == Visibility.Visible)
            {
                PreluaEIAfiseazaComentarii();
            }
        }

        /// <summary>
        /// Preia adnotările existente din document, apoi umple panoul.
        /// </summary>
        private async Task _ComentariiRenderVeriOnScreen()
        {
            // With cached results, only the list is rebuilt and no fetch is made.
            if (_strainePreluate)
            {
                PopuleazaIncremental();
                return;
            }

            var straine = default(Dictionary<PdfPageItem, List<AdnotareStraina>>);
            try
            {
                // The fetch runs on a worker thread with each page paired with its engine source.
                // The await resumes on the UI thread, so the fields below are set there.
                straine = await Task.Run(() => AdnotariStraina.PreiaDin(_vm.DocumentBaza, _vm.Pages.Select(p => (p, p.SursaMotor)).ToList(), includeComentarii: true));
            }
            catch (OperationCanceledException)
            {
                // motorul ori documentul s-au schimbat între timp
                return;
            }

            // If the panel was hidden or the tab changed during the fetch, the result is dropped
            // and the flag stays false, so the next display fetches again.
            if (panouLateral.Visibility != Visibility.Visible || FilaCurenta != FilaPanou.Comentarii)
            {
                _strainePreluate = false;
                _versiuneComentarii++;
                return;
            }

            _straine = straine;
            _strainePreluate = true;
            PopuleazaIncremental();
        }

        /// <summary>
        /// Umple panoul comentariilor cu adnotările proprii și cu cele existente,
        /// în ordinea paginilor.
        /// </summary>
        private void PopuleazaIncremental()
        {
            // The list is built only while the comments tab is current, since only then is it
            // shown.
            if (FilaCurenta != FilaPanou.Comentarii)
            {
                return;
            }

            var items = new List<AdnotareSelectata>();
            foreach (var pagina in _vm.Pages)
            {
                // For each page, its own annotations come before the existing ones, and pages
                // follow document order.
                items.AddRange(pagina.Adnotari.Select(a => new AdnotareSelectata(pagina, a, null)));
                if (_straine.TryGetValue(pagina, out var straine))
                {
                    // Existing annotations with a negative Index are not listed.
                    items.AddRange(straine.Where(s => s.Index >= 0).Select(s => new AdnotareSelectata(pagina, null, s)));
                }
            }

            // Clearing and adding items raises SelectionChanged, and _sincronizare makes
            // OnSelectieComentariu ignore those events.
            _sincronizare = true;
            listaComentarii.Items.Clear();
            foreach (var item in items)
            {
                listaComentarii.Items.Add(CreazaItemComentariu(item));
            }

            _sincronizare = false;
            bool gol = items.Count == 0;
            listaComentarii.Visibility = gol ? Visibility.Collapsed : Visibility.Visible;
            txtFaraComentarii.Visibility = gol ? Visibility.Visible : Visibility.Collapsed;
            // The empty-state text reads as loading until existing annotations are fetched, and as
            // none present afterwards.
            txtFaraComentarii.Text = _strainePreluate ? Strings.PdfEditorView_NuExistaAdnotari : Strings.PdfEditorView_SeIncarca;
        }

        /// <summary>
        /// Element compact: bulina culorii adnotării + nr. pagina, autor, tip, text,
        /// meniu contextual (Șterge). Click → focalizează adnotarea.
        /// </summary>
        private FrameworkElement CreazaItemComentariu(AdnotareSelectata cheie)
        {
            // Page numbers shown are 1-based.
            int nrPagina = _vm.Pages.IndexOf(cheie.Pagina) + 1;
            string tip;
            string autor;
            string text;
            Color culoare;
            if (cheie.Adnotare != null)
            {
                tip = Adnotare.Nume(cheie.Adnotare.Tip);
                autor = cheie.Adnotare.Autor;
                // Pen and signature-bar sketches have no useful text, so a fixed sketch label is
                // shown instead.
                text = cheie.Adnotare.Tip is TipAdnotare.BaraSemnStilou or TipAdnotare.Stilou ? Strings.PdfEditorView_Schita : cheie.Adnotare.Text;
                // Cover annotations are shown with a white bullet rather than their stored colour.
                culoare = cheie.Adnotare.Tip == TipAdnotare.Acoperire ? Colors.White : cheie.Adnotare.Culoare;
            }
            else
            {
                var s = cheie.Straina;
                tip = s.Tip;
                // Existing annotations without an author get a generic label, and all of them get
                // a grey bullet.
                autor = string.IsNullOrEmpty(s.Autor) ? Strings.PdfEditorView_AdnotareExistenta : s.Autor;
                text = s.Text;
                culoare = Colors.Gray;
            }

            var dockPanel = new DockPanel();

            var bulina = new Border
            {
                Width = 10,
                Height = 10,
                Margin = new Thickness(0, 0, 6, 0),
                CornerRadius = new CornerRadius(2),
                Background = new SolidColorBrush(culoare),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(0.5),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Docking order matters: the bullet goes left, the page number right, and the last
            // child added fills the middle.
            DockPanel.SetDock(bulina, Dock.Left);
            dockPanel.Children.Add(bulina);

            var pagina = new TextBlock
            {
                Text = $"{Strings.PdfEditorView_Pagina}{nrPagina}",
                FontSize = 10,
                Margin = new Thickness(6, 0, 0, 0),
                Foreground = (System.Windows.Media.Brush)FindResource(Strings.Texting_Blend2),
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(pagina, Dock.Right);
            dockPanel.Children.Add(pagina);

            // As the last child, this author/type line takes the remaining width and is trimmed
            // with an ellipsis.
            dockPanel.Children.Add(new TextBlock()
            { Text = string.IsNullOrEmpty(autor) ? tip : tip + Strings.R113_NrPoint + autor, FontSize = 11, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = (System.Windows.Media.Brush)FindResource(Strings.R113_AutorBrush) });
            // Tag carries the key, so the selection and Delete handlers can recover the annotation
            // from the list item.
            var item = new StackPanel { Margin = new Thickness(2, 4, 2, 4), Tag = cheie };
            item.Children.Add(dockPanel);
            if (!string.IsNullOrWhiteSpace(text))
            {
                // MaxHeight 32 with wrapping limits the preview to about two lines at font size
                // 11.
                item.Children.Add(new TextBlock() { Text = text.Replace(Strings.R113_Sep1, Strings.R113_Sep2), FontSize = 11, TextWrapping = TextWrapping.Wrap, MaxHeight = 32, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(16, 2, 0, 0), Foreground = (System.Windows.Media.Brush)FindResource(Strings.Texting_Blend2) });
            }

            var meniu = new ContextMenu();
            var sterge = new MenuItem() { Header = Strings.PdfEditorView_StergeAdnotarea, InputGestureText = Strings.PdfEditorView_Del };
            sterge.Click += (_, _) => StergeDinPanou(cheie);
            meniu.Items.Add(sterge);
            item.ContextMenu = meniu;
            // Only existing document annotations get a tooltip.
            item.ToolTip = cheie.Straina != null ? Strings.PdfEditorView_AdnotArile : null;
            return item;
        }

        /// <summary>
        /// Focalizează adnotarea selectată în panou (panoul rămâne deschis).
        /// </summary>
        private void OnSelectieComentariu(object sender, SelectionChangedEventArgs e)
        {
            // Only items carrying a AdnotareSelectata in Tag are focused. Changes made during a
            // rebuild are ignored.
            if (_sincronizare || listaComentarii.SelectedItem is not FrameworkElement { Tag: AdnotareSelectata cheie })
            {
                return;
            }

            // Own annotations are passed as the object. Existing ones pass null plus their
            // rectangle so the viewer can locate them.
            vizualizator.ArataAdnotarea(cheie.Pagina, cheie.Adnotare, cheie.Straina?.Dreptunghi);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Delete acts on the selected comment entry. Handled stops the key from being
            // processed further.
            if (e.Key is Key.Delete && listaComentarii.SelectedItem is FrameworkElement { Tag: AdnotareSelectata cheie })
            {
                this.StergeDinPanou(cheie);
                e.Handled = true;
            }
        }

        private void StergeDinPanou(AdnotareSelectata cheie)
        {
            // While the view is busy, deletion is ignored.
            if (_ocupat)
            {
                return;
            }

            // The open annotation editor is closed first, so it does not keep editing an
            // annotation that is about to be removed.
            vizualizator.InchideEditorul(true);
            PdfCommand comanda;
            if (cheie.Adnotare != null)
            {
                // An own annotation is removed through a command holding that single
                // page/annotation pair.
                comanda = new StergeAdnotariCommand([(cheie.Pagina, cheie.Adnotare)]);
            }
            else if (cheie.Straina != null && _vm.SursaRandare(cheie.Pagina) is { } sursa)
            {
                // aceeași sursă + toate paginile „pliate” pe ea
                var tinta = _vm.Pages.Where(p => _vm.SursaRandare(p)?.Item1 == sursa.Item1).ToList();
                // The existing annotation is addressed by the render source and its Index, and
                // every page sharing that source is passed as a target.
                comanda = new StergeAdnotareStrainaCommand(sursa.Item1, sursa.Item2, cheie.Straina.Index, tinta);
            }
            else
            {
                // An entry with neither kind of annotation, or an existing one without a render
                // source, is left alone.
                return;
            }

            _vm.CommandManager.Execute(comanda);
            // A change to annotations only needs an annotation refresh. Otherwise the viewer
            // reloads fully. Both paths regenerate thumbnails for the pages the command redrew.
            if (comanda.DoarAdnotari)
            {
                vizualizator.ReimprospateazaAdnotarile();
                GenereazaMiniaturi(comanda.PaginiDesenate.ToList());
                PopuleazaIncremental();
                ActualizeazaInterfata();
            }
            else
            {
                vizualizator.Reincarca();
                GenereazaMiniaturi(comanda.PaginiDesenate.ToList());
                PopuleazaIncremental();
            }

            // Runs after both kinds of deletion.
            ActualizeazaDupaModificare();
        }

        /// <summary>
        /// Reconstruiește din zero panoul miniaturilor paginilor.
        /// </summary>
        private void RecreazaPanouPaginilor()
        {
            // Both the visuals and the page-to-frame map are cleared, so no stale frame remains
            // for a removed page.
            thumbnailPanel.Children.Clear();
            _cadreMiniaturi.Clear();
            // Selected pages no longer in the document are dropped before the selection is drawn
            // again.
            _selectie.RemoveWhere(p => !_vm.Pages.Contains(p));
            int latime = LatimeMiniatura;
            for (int i = 0; i < _vm.Pages.Count; i++)
            {
                var pagina = _vm.Pages[i];
                var rand = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0) };
                rand.Children.Add(CreazaCadru(pagina, i, latime));
                // Separators go only between consecutive pages, so n pages get n-1 separators.
                if (i < _vm.Pages.Count - 1)
                {
                    rand.Children.Add(CreeazaSeparatorSplit(pagina, i));
                }

                thumbnailPanel.Children.Add(rand);
            }

            txtPageCount.Text = $"{_vm.PageCount}{Strings.PdfEditorView_Paginile}";
            // Selection highlight is reapplied because all frames are new.
            ActualizeazaSelectiaVizuala();
        }

        /// <summary>
        /// Cadrul unei pagini: miniatura randată + numărul. Suportă click cu
        /// Ctrl (adăugare/eliminare) și Shift (interval) pentru selecție
        /// multiplă, LMB pentru drag-and-drop al cadrului, click dreapta
        /// (meniu contextual).
        /// </summary>
        private Border CreazaCadru(PdfPageItem pagina, int index, int latime)
        {
            // The frame is 8 wider than the thumbnail, and Tag holds the page for the mouse
            // handlers.
            var cadru = new Border { Width = latime + 8, Margin = new Thickness(4), Background = new SolidColorBrush(Color.FromRgb(44, 50, 44)), CornerRadius = new CornerRadius(4), Cursor = Cursors.Hand, Tag = pagina };
            var grid = new Grid();
            var marime = pagina.MarimePuncte;
            // The ratio is height over width, and 1.414 is used when the width is zero.
            double raport = marime.Width > 0 ? marime.Height / marime.Width : 1.414;
            bool rotita = pagina.Rotation % 180 != 0;
            // The image is sized in the page's unrotated orientation. Example: width 120, ratio
            // 1.414 and 90° give an 85x120 image that lays out 120 wide after rotation.
            var imagine = new Image
            {
                Stretch = Stretch.Fill,
                Width = Math.Max(1, rotita ? (latime / raport) : latime),
                Height = Math.Max(1, rotita ? latime : latime * raport),
            };
            // The image is bound to the page's thumbnail property rather than assigned once.
            imagine.SetBinding(Image.SourceProperty, new Binding(Strings.PdfEditorView_ImagineMiniatura) { Source = pagina });
            var chart = new Border { Background = new SolidColorBrush(Color.FromRgb(80, 85, 80)), };
            chart.Child = imagine;
            chart.HorizontalAlignment = HorizontalAlignment.Center;
            chart.VerticalAlignment = VerticalAlignment.Center;
            if (pagina.Rotation != 0)
            {
                // LayoutTransform, unlike RenderTransform, makes layout use the rotated size, so
                // rotated pages fit the frame.
                chart.LayoutTransform = (Transform)(new RotateTransform(pagina.Rotation));
            }

            grid.Children.Add(chart);
            var eticheta = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb((byte)176, (byte)32, (byte)32, (byte)32)),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 1, 6, 1),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 4, 4, 0),
                Child = new TextBlock() { Text = (index + 1).ToString(), Foreground = System.Windows.Media.Brushes.White, FontWeight = FontWeights.Bold, FontSize = 12 }
            };
            grid.Children.Add(eticheta);
            cadru.Child = grid;
            cadru.MouseLeftButtonDown += Miniatura_MouseLeftButtonDown;
            cadru.MouseMove += Miniatura_MouseMove;
            cadru.MouseLeftButtonUp += Miniatura_MouseLeftButtonUp;
            // Right-clicking an unselected page selects only it. On a selected page the selection
            // is kept, so the menu applies to all selected pages.
            cadru.MouseRightButtonDown += (_, e) => { if (!_selectie.Contains(pagina)) SelecteazaDoar(pagina); };
            cadru.ContextMenu = new ContextMenu();
            // The empty placeholder menu is swapped at each opening for one built for this page.
            cadru.ContextMenuOpening += (_, _) => cadru.ContextMenu = CreeazaMeniuContextPagina(pagina);
            // The frame is registered so other code can find a page's frame through
            // _cadreMiniaturi.
            _cadreMiniaturi[pagina] = cadru;
            return cadru;
        }
    }
}
