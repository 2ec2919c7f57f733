/*
 * Hosts the editor's reading, organizing and annotation modes and everything that moves between
 * them: the adaptive toolbar, viewer zoom and paging, the side panel tabs, text search and page
 * text analysis. Most actions do nothing while _vm.FilePath is null, so a document without a path
 * on disk stays in its current mode. The _sincronizare flag is raised whenever code sets list or
 * combo selections itself, so their change handlers do not send navigation back to the viewer.
 * Page changes pass through ActualizeazaNumarul, which rebuilds the active centre, the thumbnails
 * and any open search, and ActualizeazaTitlul raises StareSchimbata for listeners.
 */
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace VelviLin.Content
{
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        /// <summary>
        /// While _vm.FilePath is null this falls back to _caleCeruta, the path last requested or
        /// reported by FisierMutat.
        /// </summary>
        public string CaleDocument => _vm.FilePath ?? _caleCeruta;

        /// <summary>
        /// Documentul a fost mutat pe disc la o cale nouă.
        /// </summary>
        public void FisierMutat(string caleNoua)
        {
            // The requested path is stored first, so CaleDocument returns the new location
            // whichever branch runs below.
            _caleCeruta = caleNoua;
            // With no path in the view model there is nothing to rename there, so only the shown
            // file name changes and listeners are told. Otherwise the view model takes the new
            // path and ActualizeazaTitlul rebuilds the title and tooltip and raises
            // StareSchimbata.
            if (_vm.FilePath == null)
            {
                txtFileName.Text = System.IO.Path.GetFileName(caleNoua);
                StareSchimbata?.Invoke();
                return;
            }

            _vm.SchimbaCalea(caleNoua);
            ActualizeazaTitlul();
        }


        #region Încărcare

        #endregion

        #region Tratare erori

        /// <summary>
        /// Maps an exception to user text. Access denial gets a fixed message, two specific
        /// IOException HResult values share a second one, and anything else falls back to
        /// ex.Message.
        /// </summary>
        private static string DescriereEroare(Exception ex)
        {
            if (ex is UnauthorizedAccessException)
                return AppConstant.cLRo.PdfAccesRestrans;
            // The unchecked casts are needed because both hex constants exceed int.MaxValue, while
            // HResult is a signed int.
            if (ex is IOException io && (io.HResult == unchecked((int)0x80070020)
                                          || io.HResult == unchecked((int)0x80070021)))
                return AppConstant.cLRo.PdfScieri;
            return ex.Message;
        }

        /// <summary>
        /// Picks a window to own dialogs: the window that hosts this control, or else the
        /// application's main window, but only if that window is visible. A null result makes the
        /// caller drop the dialog.
        /// </summary>
        private Window FereastraParinte()
        {
            Window f = Window.GetWindow(this);
            if (f is null)
            {
                Window main = System.Windows.Application.Current?.MainWindow;
                if (main is null || !main.IsVisible) return null;
                f = main;
            }
            return f;
        }

        /// <summary>Mesajul central peste zona de lucru; null îl ascunde.</summary>
        private void AfiseazaEroareCentrala(string text)
        {
            // Null collapses the message. Any non-null string, even an empty one, makes it
            // visible.
            txtMesajCentral.Text = text ?? "";
            txtMesajCentral.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void AfiseazaEroare(string mesaj)
        {
            // The error goes to two places: the centre of the work area and the status bar, in red
            // and with the error prefix. The hint is cleared so it does not compete with the
            // error.
            AfiseazaEroareCentrala(mesaj);
            txtHint.Text = "";
            MessageManager.SendStatus(AppConstant.cLRo.MesajEroare + mesaj, Brushes.Red);
        }

        #endregion

        #region Blocare la operații lungi

        private void SeteazaOcupat(bool ocupat)
        {
            // The flag and the four enabled states change together. Every call with true needs a
            // matching call with false, or the toolbar, properties bar, overview and viewer stay
            // disabled.
            _ocupat = ocupat;
            barUnelte.IsEnabled = !ocupat;
            barProprietati.IsEnabled = !ocupat;
            overviewScroll.IsEnabled = !ocupat;
            vizualizator.IsEnabled = !ocupat;
        }

        #endregion

        #region Titlu

        private void ActualizeazaTitlul()
        {
            // The unsaved marker is appended only while IsModified is true. The tooltip carries
            // the full path, which is null when no file is loaded.
            string marcajNesalvat = _vm.IsModified ? AppConstant.cLRo.PdfAtentieEditareEp : AppConstant.Default;
            txtFileName.Text = _vm.FileName + marcajNesalvat;
            txtFileName.ToolTip = _vm.FilePath;
            StareSchimbata?.Invoke();
        }

        #endregion

        #region Moduri

        private void AplicaMod(ModLucru mod)
        {
            // The previous mode is kept to decide below whether the viewer must reload. Reading
            // and annotation both use the viewer, while organizing shows overviewScroll instead.
            ModLucru anterior = _mod;
            _mod = mod;
            bool citire = mod == ModLucru.Citire;
            bool organizare = mod == ModLucru.Organizare;
            bool adnotare = mod == ModLucru.Adnotare;
            bool cuVizualizator = citire || adnotare;

            centruCitire.Visibility = citire ? Visibility.Visible : Visibility.Collapsed;
            centruOrganizare.Visibility = organizare ? Visibility.Visible : Visibility.Collapsed;
            centruAdnotare.Visibility = adnotare ? Visibility.Visible : Visibility.Collapsed;
            barProprietati.Visibility = adnotare ? Visibility.Visible : Visibility.Collapsed;

            btnModCitire.IsChecked = citire;
            btnModOrganizare.IsChecked = organizare;
            btnModAdnotare.IsChecked = adnotare;
            btnPanouLateral.Visibility = cuVizualizator ? Visibility.Visible : Visibility.Collapsed;
            vizualizator.Visibility = cuVizualizator ? Visibility.Visible : Visibility.Collapsed;
            overviewScroll.Visibility = organizare ? Visibility.Visible : Visibility.Collapsed;
            // The side panel and the search bar appear only in viewer modes, and only if their
            // toggle or _cautareDeschisa is still set. Their state therefore survives a round trip
            // through Organizare.
            panouLateral.Visibility = cuVizualizator && btnPanouLateral.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
            barCautare.Visibility = cuVizualizator && _cautareDeschisa ? Visibility.Visible : Visibility.Collapsed;

            // Outside annotation the viewer gets UneltaAdnotare.Niciuna. The chosen _unealta is
            // kept and reactivated on the next entry into Adnotare.
            vizualizator.Unealta = adnotare ? _unealta : UneltaAdnotare.Niciuna;
            if (adnotare) ActiveazaUnealta(_unealta);
            if (organizare) ConstruiesteOrganizarea();

            if (cuVizualizator)
            {
                // The viewer reloads when returning from Organizare, or when it reports its
                // rendering as incomplete. Otherwise the existing render is reused. Leaving the
                // viewer modes empties it.
                if (anterior == ModLucru.Organizare || !vizualizator.RandareaCompleta)
                    vizualizator.Reincarca();
                txtHint.Text = citire ? AppConstant.cLRo.PdfHintCitire : AppConstant.Default;
            }
            else
            {
                vizualizator.Goleste();
            }

            ActualizeazaTitlul();
            // Mode changes alter which toolbar parts are visible, so the toolbar fitting is queued
            // at Loaded priority. It then runs after the new layout, not against stale widths.
            _ = this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(AplicaRandularUnelte));
        }

        private void BtnModCitire_Click(object sender, RoutedEventArgs e) => SchimbaMod(ModLucru.Citire);

        private void BtnModOrganizare_Click(object sender, RoutedEventArgs e) => SchimbaMod(ModLucru.Organizare);

        private void BtnModAdnotare_Click(object sender, RoutedEventArgs e) => SchimbaMod(ModLucru.Adnotare);

        /// <summary>Un document încă nesalvat pe disc rămâne în modul curent.</summary>
        private void SchimbaMod(ModLucru mod)
        {
            // Any open viewer editor is closed first. With no file, the current mode is reapplied
            // instead of the requested one. This also resets the three toggle buttons that the
            // click has just flipped.
            vizualizator.InchideEditorul(true);
            AplicaMod(_vm.FilePath == null ? _mod : mod);
        }

        private void DeschidePaginaInAdnotare(VelviLin.Core.PdfEditor.PdfPageItem pagina)
        {
            if (_vm.FilePath == null) return;
            // The index is found before switching modes. A page missing from Pages gives -1, so
            // the mode still changes to Adnotare but no page is selected.
            int index = _vm.Pages.IndexOf(pagina);
            AplicaMod(ModLucru.Adnotare);
            if (index >= 0) vizualizator.MergiLaPagina(index);
        }

        #endregion

        #region Bara de unelte adaptivă

        private void BarUnelte_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Height-only changes cannot change whether the bar fits, so they are ignored.
            if (e.WidthChanged) AplicaRandularUnelte();
        }

        private void AplicaRandularUnelte()
        {
            // The label and optional-element lists are built on the first call only. They use name
            // prefixes over the visual tree at that moment, and both lists are filled even when
            // the width check below then returns early.
            if (_etichete == null)
            {
                _etichete = Descendants(barUnelte).OfType<TextBlock>()
                    .Where(tb => tb.Name.StartsWith("txtLbl")).ToList();
            }
            if (_optionale == null)
            {
                _optionale = Descendants(barUnelte).OfType<FrameworkElement>()
                    .Where(fe => fe.Name.StartsWith("sep")
                              || fe.Name.StartsWith("grupZoom")).ToList();
            }
            // A zero width means the bar is not laid out yet. _aseazaBara stops re-entry while the
            // elements are being rearranged.
            if (barUnelte.ActualWidth <= 0 || _aseazaBara) return;
            _aseazaBara = true;
            try
            {
                // The bar degrades in steps from the fullest layout. It starts on one row with
                // everything shown, hides labels if that does not fit, then hides separators and
                // the zoom group, and finally moves the tools to a second row.
                MutaUneltele(peDouaRanduri: false);
                SeteazaVizibilitate(_etichete, true);
                SeteazaVizibilitate(_optionale, true);
                if (!BaraIncape()) SeteazaVizibilitate(_etichete, false);
                if (!BaraIncape()) SeteazaVizibilitate(_optionale, false);
                if (!BaraIncape()) MutaUneltele(peDouaRanduri: true);
            }
            finally { _aseazaBara = false; }
        }

        private void MutaUneltele(bool peDouaRanduri)
        {
            // On one row the tools sit in row 0, column 2, with side margins. On two rows they
            // move to row 1, span four columns from column 0, and get a top gap.
            // UneltePeDouaRanduri reads the row back to tell which layout is active.
            Grid.SetRow(centruUnelte, peDouaRanduri ? 1 : 0);
            Grid.SetColumn(centruUnelte, peDouaRanduri ? 0 : 2);
            Grid.SetColumnSpan(centruUnelte, peDouaRanduri ? 4 : 1);
            centruUnelte.Margin = peDouaRanduri
                ? new Thickness(0, 4, 0, 0)
                : new Thickness(6, 0, 6, 0);
        }

        internal bool UneltePeDouaRanduri => Grid.GetRow(centruUnelte) == 1;

        private static System.Collections.Generic.IEnumerable<System.Windows.DependencyObject>
            Descendants(System.Windows.DependencyObject radacina)
        {
            // Walks the visual tree depth-first and lazily, yielding each child before that
            // child's own descendants. Only elements already realized in the visual tree are
            // found.
            int n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(radacina);
            for (int i = 0; i < n; i++)
            {
                System.Windows.DependencyObject copil
                    = System.Windows.Media.VisualTreeHelper.GetChild(radacina, i);
                yield return copil;
                foreach (System.Windows.DependencyObject ne in Descendants(copil))
                    yield return ne;
            }
        }
        #endregion

        #region Vizualizator

        private void BtnPotrivireLatime_Click(object sender, System.Windows.RoutedEventArgs e)
            => vizualizator.SeteazaModZoom(ModZoom.Latime);

        private void BtnPotrivirePagina_Click(object sender, System.Windows.RoutedEventArgs e)
            => vizualizator.SeteazaModZoom(ModZoom.Pagina);

        private void BtnRotesteStanga_Click(object sender, System.Windows.RoutedEventArgs e) => RoteazaPagina(-90);

        private void BtnRotesteDreapta_Click(object sender, System.Windows.RoutedEventArgs e) => RoteazaPagina(90);

        private void RoteazaPagina(int delta)
        {
            int index = vizualizator.PaginaCurenta;
            // The guard needs a file and a current page inside Pages. A viewer index of -1 gives
            // no rotation.
            if (_vm.FilePath == null || index < 0 || index >= _vm.Pages.Count) return;

            _vm.CommandManager.Execute(new RotatePageCommand(_vm.Pages[index], delta));
            // ActualizeazaNumarul reloads the viewer and the thumbnails, so the viewer is sent
            // back to the page that was just rotated.
            ActualizeazaNumarul();
            vizualizator.MergiLaPagina(index);
        }

        private void BtnProprietati_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_vm.FilePath == null || _vm.DocumentBaza == null) return;
            int paginaCurenta = vizualizator.PaginaCurenta;
            // An out-of-range current index, such as -1, opens the modal properties dialog with a
            // null page.
            PdfPageItem pagina = (paginaCurenta >= 0 && paginaCurenta < _vm.Pages.Count)
                ? _vm.Pages[paginaCurenta] : null;
            Window d = new ProprietatiPdfDialog(
                _vm, pagina, paginaCurenta) { Owner = Window.GetWindow(this) };
            _ = d.ShowDialog();
        }

        private void ActualizeazaNumarul()
        {
            txtPageCount.Text = $"{_vm.PageCount}{AppConstant.cLRo.PdfPagini}";
            // Only the active centre is rebuilt. The organizing overview is rebuilt in Organizare,
            // and the viewer reloads otherwise.
            if (_mod == ModLucru.Organizare) ConstruiesteOrganizarea();
            else vizualizator.Reincarca();
            ReincarcaMiniaturi();
            // An open search with a non-blank query is rerun against the changed pages with
            // pastreazaPozitia set to true.
            if (_cautareDeschisa && txtCautare.Text.Trim().Length > 0) _ = CautaAsync(true);
        }

        private void ActualizeazaPaginaCurenta()
        {
            int index = vizualizator.PaginaCurenta;
            // The display is 1-based: index 4 shows "5". An index of -1 shows the default text.
            txtPaginaCurenta.Text = index < 0 ? AppConstant.Default : (index + 1).ToString();
            txtTotalPagini.Text = AppConstant.cLRo.PdfDin + _vm.PageCount;

            // The thumbnail selection follows the viewer under _sincronizare, so
            // ListaPagini_SelectionChanged does not navigate back.
            _sincronizare = true;
            listaPagini.SelectedIndex = index;
            if (listaPagini.SelectedItem != null) listaPagini.ScrollIntoView(listaPagini.SelectedItem);
            _sincronizare = false;
        }

        private void ActualizeazaZoom() // zoomul s-a schimbat intern: textul + starea butoanelor
        {
            _sincronizare = true;
            // The selected index is cleared before Text is set, so the editable combo shows the
            // computed value instead of a list entry. For example, a Zoom of 1.25 is multiplied by
            // 100, formatted with FormatZoom, and followed by the percent symbol.
            cmbZoom.SelectedIndex = -1;
            cmbZoom.Text = $"{(vizualizator.Zoom * 100).ToString(AppConstant.cLRo.FormatZoom)}{AppConstant.cLRo.SimbolProcent}";
            btnPotrivireLatime.IsChecked = vizualizator.ModZoom == ModZoom.Latime;
            btnPotrivirePagina.IsChecked = vizualizator.ModZoom == ModZoom.Pagina;
            _sincronizare = false;
        }

        private void BtnPaginaAnterioara_Click(object sender, System.Windows.RoutedEventArgs e) => vizualizator.PaginaAnterioara();

        private void BtnPaginaUrmatoare_Click(object sender, System.Windows.RoutedEventArgs e) => vizualizator.PaginaUrmatoare();

        private void BtnZoomInainte_Click(object sender, System.Windows.RoutedEventArgs e) => vizualizator.ZoomInainte();

        private void BtnZoomInapoi_Click(object sender, System.Windows.RoutedEventArgs e) => vizualizator.ZoomInapoi();

        private void TxtPaginaCurenta_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            // Only whole numbers from 1 to PageCount are accepted and converted to a 0-based
            // index. Text such as "0" or "abc" makes the box show the current page again.
            if (int.TryParse(txtPaginaCurenta.Text.Trim(), out int nr) && nr >= 1 && nr <= _vm.PageCount)
                vizualizator.MergiLaPagina(nr - 1);
            else ActualizeazaPaginaCurenta();
            e.Handled = true;
        }

        private void CmbZoom_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selections made by ActualizeazaZoom are ignored. Only real list items with string
            // content apply a zoom.
            if (_sincronizare) return;
            if (cmbZoom.SelectedItem is System.Windows.Controls.ComboBoxItem { Content: string s })
                AplicaZoom(s);
        }

        private void CmbZoom_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            AplicaZoom(cmbZoom.Text);
            e.Handled = true;
        }

        private void AplicaZoom(string text)
        {
            // The two fit modes are recognised by case-insensitive prefixes. Any other text has
            // the percent symbol removed and is parsed with the invariant culture first, then the
            // current culture. For example, "150%" becomes 150 and then a zoom of 1.5.
            if (text.StartsWith(AppConstant.cLRo.LatimeaPaginii, System.StringComparison.OrdinalIgnoreCase))
            {
                vizualizator.SeteazaModZoom(ModZoom.Latime);
            }
            else if (text.StartsWith(AppConstant.cLRo.PdfPagInIntregime, System.StringComparison.OrdinalIgnoreCase))
            {
                vizualizator.SeteazaModZoom(ModZoom.Pagina);
            }
            else
            {
                string nr = text.Replace(AppConstant.cLRo.SimbolProcent, AppConstant.Default).Trim();
                if (double.TryParse(nr, System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out double v)
                    || double.TryParse(nr, System.Globalization.NumberStyles.Float,
                                       System.Globalization.CultureInfo.CurrentCulture, out v))
                {
                    vizualizator.SeteazaZoom(v / 100);
                }
            }

            // The combo is refreshed at Background priority from the viewer's actual zoom. This
            // replaces typed text that could not be parsed with the value really in effect.
            _ = Dispatcher.BeginInvoke(new Action(() => ActualizeazaZoom()), DispatcherPriority.Background);
        }
        #endregion

        #region Fila cu comutatoare

        /// <summary>
        /// The panel shows only when its toggle is checked and the editor is not in Organizare.
        /// </summary>
        private void BtnPanouLateral_Click(object sender, System.Windows.RoutedEventArgs e)
            => panouLateral.Visibility = btnPanouLateral.IsChecked == true
               && _mod != ModLucru.Organizare
                ? Visibility.Visible : Visibility.Collapsed;

        private void BtnFilaPagini_Click(object sender, System.Windows.RoutedEventArgs e) => ArataFila(FilaLaterala.Pagini);

        private void BtnFilaCuprins_Click(object sender, System.Windows.RoutedEventArgs e) => ArataFila(FilaLaterala.Cuprins);

        private void BtnFilaComentarii_Click(object sender, System.Windows.RoutedEventArgs e) => ArataFila(FilaLaterala.Comentarii);

        private void BtnFilaSemnaturi_Click(object sender, System.Windows.RoutedEventArgs e) => ArataFila(FilaLaterala.Semnaturi);

        /// <summary>
        /// The current tab is read back from the toggle buttons. Pagini is the result when no other
        /// tab is checked.
        /// </summary>
        private FilaLaterala FilaCurenta
            => btnFilaCuprins.IsChecked == true ? FilaLaterala.Cuprins
               : btnFilaComentarii.IsChecked == true ? FilaLaterala.Comentarii
               : btnFilaSemnaturi.IsChecked == true ? FilaLaterala.Semnaturi
               : FilaLaterala.Pagini;

        /// <summary>
        /// The four tab buttons are set so that only the chosen tab is checked. Signatures and
        /// comments are built only when their tab is shown, and the outline tab shows either the
        /// tree or an empty message, depending on whether it has items.
        /// </summary>
        private void ArataFila(FilaLaterala fila)
        {
            btnFilaPagini.IsChecked = fila == FilaLaterala.Pagini;
            btnFilaCuprins.IsChecked = fila == FilaLaterala.Cuprins;
            btnFilaComentarii.IsChecked = fila == FilaLaterala.Comentarii;
            btnFilaSemnaturi.IsChecked = fila == FilaLaterala.Semnaturi;

            if (fila == FilaLaterala.Semnaturi)
            {
                ConstruiesteSemnaturi();
            }
            else
            {
                listaSemnaturi.Visibility = Visibility.Collapsed;
                txtFaraSemnaturi.Visibility = Visibility.Collapsed;
            }

            listaPagini.Visibility = fila == FilaLaterala.Pagini ? Visibility.Visible : Visibility.Collapsed;
            bool arePlan = arboreCuprins.Items.Count > 0;
            arboreCuprins.Visibility = fila == FilaLaterala.Cuprins && arePlan ? Visibility.Visible : Visibility.Collapsed;
            txtFaraCuprins.Visibility = fila == FilaLaterala.Cuprins && !arePlan ? Visibility.Visible : Visibility.Collapsed;

            if (fila == FilaLaterala.Comentarii)
            {
                // The early return leaves the visibility of the comment list and its empty message
                // to PreluaEIAfiseazaComentarii.
                PreluaEIAfiseazaComentarii();
                return;
            }
            listaComentarii.Visibility = Visibility.Collapsed;
            txtFaraComentarii.Visibility = Visibility.Collapsed;
        }

        /// <summary>Miniaturile paginilor și cuprinsul documentului.</summary>
        private void ReincarcaMiniaturi()
        {
            // The thumbnails are rebuilt from scratch under _sincronizare, so clearing and
            // refilling the list cannot trigger navigation.
            _sincronizare = true;
            listaPagini.Items.Clear();
            for (int i = 0; i < _vm.Pages.Count; i++)
            {
                PdfPageItem p = _vm.Pages[i];
                Size mp = p.MarimePuncte;
                // The aspect ratio is height over width, with 1.414 when the width is zero. A 612
                // by 792 point page gives about 1.294, so an upright thumbnail is 120 wide and
                // about 155.3 high.
                double aspect = mp.Width > 0 ? (double)mp.Height / mp.Width : 1.414;
                // At 90 or 270 degrees the sizes swap relative to the fixed 120: the same page
                // gets about 92.7 by 120 before the RotateTransform is applied to its border.
                bool laLat = p.Rotation % 180 != 0;

                Image img = new()
                {
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    Width = laLat ? 120 / aspect : 120,
                    Height = laLat ? 120 : 120 * aspect,
                };
                // The image source is a binding on the page item, not a copy. The thumbnail
                // therefore follows changes to that property of the item.
                img.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(
                    AppConstant.cLRo.AdsDefault) { Source = p });

                Border pp = new()
                {
                    Background = System.Windows.Media.Brushes.White,
                    Child = img,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    LayoutTransform = p.Rotation != 0
                        ? new System.Windows.Media.RotateTransform(p.Rotation)
                        : System.Windows.Media.Transform.Identity,
                };

                StackPanel row = new() { Margin = new Thickness(0, 6, 0, 2), Width = 150 };
                row.Children.Add(pp);
                row.Children.Add(new TextBlock
                {
                    Text = (i + 1).ToString(),
                    FontSize = 11,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Margin = new Thickness(0, 3, 0, 0),
                    Foreground = (System.Windows.Media.Brush)FindResource("ForegroundDefaultDataGridHeader"),
                });
                listaPagini.Items.Add(row);
            }
            // The selection is restored from the viewer while the flag is still set, so no
            // navigation happens.
            listaPagini.SelectedIndex = vizualizator.PaginaCurenta;
            _sincronizare = false;

            // The outline is rebuilt as well. ArataFila then recomputes the tab visibility,
            // because the outline may have turned empty or non-empty.
            arboreCuprins.Items.Clear();
            foreach (VelviLin.Core.PdfEditor.Motor.SemnDeCarte sd in _vm.SemneDeCarte())
            {
                arboreCuprins.Items.Add(ConstruiesteItemCuprins(sd));
            }
            ArataFila(FilaCurenta);
            ActualizeazaPaginaCurenta();
        }

        private System.Windows.Controls.TreeViewItem ConstruiesteItemCuprins(
            VelviLin.Core.PdfEditor.Motor.SemnDeCarte sd)
        {
            // Each node keeps its bookmark in Tag for the selection handler. The tooltip shows a
            // 1-based page only when the bookmark has one. Children are added by recursion.
            System.Windows.Controls.TreeViewItem rand = new()
            {
                Header = new TextBlock
                {
                    Text = sd.Titlu, TextWrapping = TextWrapping.Wrap, MaxWidth = 150,
                },
                Tag = sd,
                Foreground = (System.Windows.Media.Brush)FindResource("ForegroundDefaultDataGridHeader"),
                ToolTip = sd.Pagina.HasValue ? $"{AppConstant.cLRo.PdfPaginaPrefix}{sd.Pagina.Value + 1}" : null,
            };
            foreach (var copil in sd.Copii)
            {
                rand.Items.Add(ConstruiesteItemCuprins(copil));
            }
            return rand;
        }

        /// <summary>
        /// Navigare prin miniatura aleasă, cu sincronizare fără zgomot înapoi.
        /// </summary>
        private void ListaPagini_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selections made in code are skipped, as is the -1 selection left after Items.Clear.
            if (_sincronizare || listaPagini.SelectedIndex < 0) return;
            vizualizator.MergiLaPagina(listaPagini.SelectedIndex);
        }

        private void ArboreCuprins_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Bookmarks without a page are ignored. The bookmark page is resolved against
            // DocumentBaza to the current page item. If no item is found, a yellow status message
            // appears instead of navigation.
            if (e.NewValue is TreeViewItem node && node.Tag is VelviLin.Core.PdfEditor.Motor.SemnDeCarte sd
                && sd.Pagina is int nr && _vm.DocumentBaza is not null)
            {
                PdfPageItem pag = _vm.PaginaPentru(_vm.DocumentBaza, nr);
                if (pag != null) vizualizator.MergiLaPagina(_vm.Pages.IndexOf(pag));
                else MessageManager.SendStatus(AppConstant.cLRo.PdfFaraPaginaIndex, Brushes.Yellow);
            }
        }
        #endregion

        #region Cautare

        private void BtnDeschideCautare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Search needs a file. Organizare is left for Citire because the search bar only shows
            // in viewer modes.
            if (_vm.FilePath == null) return;

            if (_mod == ModLucru.Organizare) AplicaMod(ModLucru.Citire);
            vizualizator.InchideEditorul(true);

            _cautareDeschisa = true;
            barCautare.Visibility = Visibility.Visible;
            txtCautare.Focus();
            txtCautare.SelectAll();
        }

        private void BtnInchideCautare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _cautareDeschisa = false;
            barCautare.Visibility = Visibility.Collapsed;
            // Closing the search increments _versiuneCautare, replaces the results with an empty
            // list, and clears the viewer's highlights.
            _versiuneCautare++;
            _rezultateCautare = new();
            _rezultatCurent = -1;
            txtRezultateCautare.Text = "";
            vizualizator.SeteazaRezultate(_rezultateCautare, -1);
            vizualizator.Focus();
        }

        private void TxtCautare_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The timer is created once and restarted on every keystroke. The search therefore
            // runs 300 ms after the last change, not on each character.
            if (_temporizatorCautare == null)
            {
                _temporizatorCautare = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _temporizatorCautare.Tick += TemporizatorCautare_Tick;
            }
            _temporizatorCautare.Stop();
            _temporizatorCautare.Start();
        }

        private void BtnCauta_Click(object sender, System.Windows.RoutedEventArgs e) => _ = CautaAsync(pastreazaPozitia: false);

        private void TxtCautare_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // A pending timer means the typed query has not been searched yet, so Enter runs
                // it at once. Otherwise Enter steps through the results, and Shift+Enter steps
                // backwards.
                if (_temporizatorCautare?.IsEnabled == true)
                {
                    // căutare deja programată — Enter o execută imediat
                    _temporizatorCautare.Stop();
                    _ = CautaAsync(pastreazaPozitia: false);
                }
                else
                {
                    Navigheaza(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift ? -1 : 1);
                }
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                BtnInchideCautare_Click(sender, e);
                e.Handled = true;
            }
        }

        private void BtnRezultatAnterior_Click(object sender, System.Windows.RoutedEventArgs e) => Navigheaza(-1);

        private void BtnRezultatUrmator_Click(object sender, System.Windows.RoutedEventArgs e) => Navigheaza(1);

        private void Navigheaza(int directie)
        {
            if (_rezultateCautare.Count == 0) return;
            // The double modulo keeps the index in range in both directions. With 5 results, -1
            // going back gives -2, and ((-2 % 5) + 5) % 5 = 3. Index 4 going forward wraps to 0,
            // and the initial -1 going forward lands on 0.
            _rezultatCurent = ((_rezultatCurent + directie) % _rezultateCautare.Count + _rezultateCautare.Count) % _rezultateCautare.Count;
            ReinfatiseazaRezultatCurent();
        }

        private void ReinfatiseazaRezultatCurent()
        {
            // The counter is shown 1-based, for example "1" followed by the "of" text and "5" for
            // the first of five results.
            txtRezultateCautare.Text = $"{_rezultatCurent + 1}{AppConstant.cLRo.PdfRezultatDin}{_rezultateCautare.Count}";

            vizualizator.SeteazaRezultate(_rezultateCautare, _rezultatCurent);
        }
        #endregion

        #region Analiză text

        /// <summary>
        /// Textul paginii curente, arătat într-o fereastră de analiză.
        /// </summary>
        private async void BtnAnalizeazaText_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_vm.FilePath == null) return;

            // The 1-based number is turned back into a 0-based index for CitesteText. The document
            // is captured in a local, so the background task works on the instance read here.
            int nr = vizualizator.PaginaCurenta + 1;
            DocumentPdfium doc = _vm.DocumentBaza;
            if (doc is null) return;
            string text;
            try
            {
                text = await Task.Run(() => doc.CitesteText(nr - 1).Text);
            }
            catch (Exception ex)
            {
                // A failed read shows the raw message in the status bar and the DescriereEroare
                // text in the central message, then gives up.
                MessageManager.SendStatus($"{AppConstant.cLRo.MesajEroare}{ex.Message}", Brushes.Red);
                txtMesajCentral.Text = $"{AppConstant.cLRo.MesajEroare}\n{DescriereEroare(ex)}";
                return;
            }

            Window fereastra = FereastraParinte();
            // With no usable owner window the analysis window is not opened.
            if (fereastra is null) return;
            await AnalizeTextWindow.Show(fereastra, text,
                AppConstant.cLRo.PozaText, null,
                t => t.ReplaceLineEndings("\r"),
                AppConstant.cLRo.JGCGeometrie,
                identificatorFereastra: AppConstant.DeschisDiagnoza + this.GetHashCode(),
                sariLaPagina: pagina =>
                {
                    // Pages requested from the analysis window are 1-based and clamped to the
                    // document. Page 0 goes to index 0, and a page past the end goes to the last
                    // page.
                    int index = Math.Clamp(pagina - 1, 0, _vm.PageCount - 1);
                    vizualizator.MergiLaPagina(index);
                });
        }
        #endregion

        #region Focus

        private void PreiaFocusul(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focus is taken only when FocusPastrat reports that the current focus lies outside
            // its zone.
            if (!FocusPastrat.EsteInZona()) Focus();
        }
        #endregion
    }
}
