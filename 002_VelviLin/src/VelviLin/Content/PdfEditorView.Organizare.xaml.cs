/*
 * Organize mode of the PDF editor view. Clicks on thumbnails update a selection set (_selectie)
 * and an anchor page (_ancoraSelectie). After each selection change, ActualizeazaSelectiaVizuala
 * repaints the frames in _cadreMiniaturi and enables or disables the selection buttons. Dragging
 * the selection, or PDF files from outside, over the scroll viewer shows an insertion indicator
 * inside thumbnailPanel. Page and document actions come from context menus built on demand, and
 * the page edits run as command objects through _vm.CommandManager, followed by
 * ActualizeazaDupaModificare.
 */
using ModEditor = VelviLin.Content.ModLucru;
using VelviLin.Core.PdfEditor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VelviLin.Content
{
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        /// <summary>
        /// Builds the clickable strip shown after a page. Tag holds the page so the click handler
        /// knows which page's SplitDupa to flip. A Transparent background, unlike a null one, lets
        /// the whole 24-pixel width receive mouse hits. The tooltip shows index + 1, so index 0
        /// reads as page 1.
        /// </summary>
        private Border CreeazaSeparatorSplit(PdfPageItem pagina, int index)
        {
            bool split = pagina.SplitDupa;
            SolidColorBrush culoareSplit = new SolidColorBrush(Color.FromRgb(0, 103, 79));
            Border separator = new Border
            { Width = 24, Cursor = Cursors.Hand, Background = Brushes.Transparent, Tag = pagina, Margin = new Thickness(0, 4, 0, 4), ToolTip = Texte.SfatSeparatorInceput() + (index + 1) + Texte.SfatSeparatorSfarsit() };
            StackPanel continut = new StackPanel
            { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            continut.Children.Add(new TextBlock
            {
                Text = Texte.GlifSeparator(),
                FontFamily = new FontFamily(Texte.FontGlife()),
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = split ? culoareSplit : (Brush)FindResource(Texte.CheieCuloareText())
            });
            // The dashed vertical line appears only for a page marked to split after it, and it
            // shares the green colour of the glyph.
            if (split)
            {
                continut.Children.Add(new System.Windows.Shapes.Rectangle
                { Width = 2, Height = 80, StrokeDashArray = new DoubleCollection { 4, 3 }, Stroke = culoareSplit, StrokeThickness = 2, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 0) });
            }
            separator.Child = continut;
            separator.MouseLeftButtonDown += SeparatorSplit_MouseLeftButtonDown;
            return separator;
        }
        /// <summary>
        /// Flips the flag and rebuilds the whole layout with ConstruiesteOrganizarea instead of
        /// patching this one strip, so the glyph colour and dashed line are redrawn.
        /// </summary>
        private void SeparatorSplit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border separator && separator.Tag is PdfPageItem pagina)
            {
                pagina.SplitDupa = !pagina.SplitDupa;
                ConstruiesteOrganizarea();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Ctrl+wheel moves the size slider by a fixed 20 per event, whatever the wheel delta, and
        /// clamps the result. For example, 190 with a maximum of 200 gives 210, which is clamped to
        /// 200. Without Ctrl the event is left unhandled and the viewer scrolls normally.
        /// </summary>
        private void Miniaturi_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                double valoare = sliderThumbSize.Value + ((e.Delta > 0) ? 20 : -20);
                sliderThumbSize.Value = Math.Clamp(valoare, sliderThumbSize.Minimum, sliderThumbSize.Maximum);
                e.Handled = true;
            }
        }
        /// <summary>
        /// The null check covers calls that arrive before txtThumbSize is assigned. Without a
        /// loaded file only the label is updated.
        /// </summary>
        private void SliderThumbSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (txtThumbSize == null)
            {
                return;
            }
            txtThumbSize.Text = LatimeMiniatura + Texte.SufixLatimeMiniatura();
            if (_vm.FilePath == null)
            {
                return;
            }
            // The timer is created and hooked once, then stopped and restarted on every change.
            // ThumbSizeDebounceTimer_Tick therefore fires only after 300 ms with no further
            // change: changes at 0, 50 and 100 ms give one tick near 400 ms.
            if (_thumbSizeDebounceTimer == null)
            {
                _thumbSizeDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _thumbSizeDebounceTimer.Tick += ThumbSizeDebounceTimer_Tick;
            }
            _thumbSizeDebounceTimer.Stop();
            _thumbSizeDebounceTimer.Start();
        }
        /// <summary>
        /// Filters _vm.Pages rather than enumerating the set, so the result is in document order,
        /// not click order. Pages still in _selectie but no longer in _vm.Pages are dropped.
        /// </summary>
        private List<PdfPageItem> PaginiSelectate() => (from p in _vm.Pages
                                                        where _selectie.Contains(p)
                                                        select p).ToList();
        private List<PdfPageItem> PaginiSelectateSauToate() => (_selectie.Count > 0) ? PaginiSelectate() : _vm.Pages.ToList();
        /// <summary>
        /// With a selection, this is the slot after the last selected page in document order;
        /// otherwise it is the end. For example, with six pages and pages 1 and 3 selected,
        /// FindLastIndex gives 3, so the position is 4.
        /// </summary>
        private int PozitieInserareImplicita => (_selectie.Count > 0) ? (_vm.Pages.FindLastIndex(_selectie.Contains) + 1) : _vm.Pages.Count;
        /// <summary>
        /// Also moves the anchor, so a later Shift-click extends from this page.
        /// </summary>
        private void SelecteazaDoar(PdfPageItem pagina)
        {
            _selectie.Clear();
            _selectie.Add(pagina);
            _ancoraSelectie = pagina;
            ActualizeazaSelectiaVizuala();
        }
        /// <summary>
        /// Remove returns false when the page is absent, so one call both tests and deselects. The
        /// anchor moves to the page even when it was just deselected.
        /// </summary>
        private void ComutaSelectia(PdfPageItem pagina)
        {
            if (!_selectie.Remove(pagina))
            {
                _selectie.Add(pagina);
            }
            _ancoraSelectie = pagina;
            ActualizeazaSelectiaVizuala();
        }
        /// <summary>
        /// Selects every page between the anchor and the clicked page inclusive, in either
        /// direction, while leaving the anchor in place. With the anchor at 5, a click on 2 selects
        /// 2 to 5, and a following click on 7 selects 5 to 7. If there is no anchor, or it is no
        /// longer in Pages (IndexOf returns -1), only the clicked page is selected.
        /// </summary>
        private void SelecteazaInterval(PdfPageItem pagina)
        {
            int inceput = (_ancoraSelectie != null) ? _vm.Pages.IndexOf(_ancoraSelectie) : -1;
            int sfarsit = _vm.Pages.IndexOf(pagina);
            if (inceput < 0)
            {
                inceput = sfarsit;
            }
            _selectie.Clear();
            for (int i = Math.Min(inceput, sfarsit); i <= Math.Max(inceput, sfarsit); i++)
            {
                _selectie.Add(_vm.Pages[i]);
            }
            ActualizeazaSelectiaVizuala();
        }
        private void SelecteazaTot()
        {
            _selectie.Clear();
            _selectie.UnionWith(_vm.Pages);
            ActualizeazaSelectiaVizuala();
        }
        /// <summary>
        /// Returns early when nothing is selected, which skips a needless repaint.
        /// </summary>
        private void DeselecteazaTot()
        {
            if (_selectie.Count == 0)
            {
                return;
            }
            _selectie.Clear();
            ActualizeazaSelectiaVizuala();
        }
        private void SelecteazaPagini(IEnumerable<PdfPageItem> pagini)
        {
            _selectie.Clear();
            _selectie.UnionWith(pagini);
            ActualizeazaSelectiaVizuala();
        }
        /// <summary>
        /// Selected frames get a 3-pixel border with padding 2, and others get 1 with padding 4.
        /// Border plus padding is 5 in both cases, so the page image does not shift when selection
        /// toggles.
        /// </summary>
        private void ActualizeazaSelectiaVizuala()
        {
            Brush culoareSelectie = (Brush)FindResource(Texte.CheieCuloareAccent());
            SolidColorBrush culoareNormala = new SolidColorBrush(Color.FromRgb(61, 69, 61));
            foreach (var pereche in _cadreMiniaturi)
            {
                PdfPageItem pagina;
                Border cadru;
                (pagina, cadru) = (pereche.Key, pereche.Value);
                bool selectata = _selectie.Contains(pagina);
                cadru.BorderBrush = (selectata ? culoareSelectie : culoareNormala);
                cadru.BorderThickness = new Thickness(selectata ? 3 : 1);
                cadru.Padding = new Thickness(selectata ? 2 : 4);
            }
            bool areSelectie = _selectie.Count > 0;
            UIElement[] array = new UIElement[6] { btnSelRotStanga, btnSelRotDreapta, btnSelSterge, btnSelDuplica, btnSelExtrage, btnSelInlocuieste };
            foreach (UIElement buton in array)
            {
                buton.IsEnabled = areSelectie;
            }
            // The hint line belongs to organize mode, so other modes keep their own text. The
            // count picks singular or plural wording, for example "1 … page" versus "3 … pages".
            if (_mod == ModEditor.Organizare)
            {
                txtHint.Text = (areSelectie ? (_selectie.Count + Texte.IndiciuSeparator() + ((_selectie.Count == 1) ? Texte.PaginaSingular() : Texte.PaginiPlural()) + Texte.IndiciuSelectieSufix()) : Texte.IndiciuFaraSelectie());
            }
        }
        /// <summary>
        /// A double-click opens the page in annotation mode instead of selecting. Ctrl is tested
        /// before Shift, so Ctrl+Shift toggles. A plain press on an already selected page leaves
        /// the selection intact so the whole group can be dragged. _selectatLaApasare = false then
        /// defers the collapse to a single page until the mouse is released.
        /// </summary>
        private void Miniatura_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border cadru && cadru.Tag is PdfPageItem pagina))
            {
                return;
            }
            Focus();
            if (e.ClickCount == 2)
            {
                DeschidePaginaInAdnotare(pagina);
                e.Handled = true;
                return;
            }
            _dragStartPoint = e.GetPosition(this);
            _dragSource = cadru;
            _paginaApasata = pagina;
            _selectatLaApasare = true;
            ModifierKeys modificatori = Keyboard.Modifiers;
            if ((modificatori & ModifierKeys.Control) != 0)
            {
                ComutaSelectia(pagina);
            }
            else if ((modificatori & ModifierKeys.Shift) != 0)
            {
                SelecteazaInterval(pagina);
            }
            else if (!_selectie.Contains(pagina))
            {
                SelecteazaDoar(pagina);
            }
            else
            {
                _selectatLaApasare = false;
            }
            e.Handled = true;
        }
        /// <summary>
        /// The drag starts only once the pointer has moved farther than the system drag threshold
        /// on either axis. DoDragDrop blocks until the drop ends, so _isDragging stays true for the
        /// whole drag. Clearing _dragSource afterwards stops further moves from starting a second
        /// drag before the next press.
        /// </summary>
        private void Miniatura_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _dragSource == null || _selectie.Count == 0)
            {
                return;
            }
            Vector deplasare = e.GetPosition(this) - _dragStartPoint;
            if (Math.Abs(deplasare.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(deplasare.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                _isDragging = true;
                // The payload is the selected pages in document order, under a private format name
                // that OverviewScroll_DragOver checks for.
                DragDrop.DoDragDrop(_dragSource, new DataObject("VelviLin.PdfPaginiInterne", PaginiSelectate()), DragDropEffects.Move);
                _isDragging = false;
                _dragSource = null;
            }
        }
        /// <summary>
        /// Finishes the deferred plain click. With three pages selected, pressing and releasing one
        /// of them without moving or modifiers leaves only that page selected. A drag, a press that
        /// already changed selection, or a release over another page keeps the group.
        /// </summary>
        private void Miniatura_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging && !_selectatLaApasare && sender is Border cadru && cadru.Tag is PdfPageItem pagina && pagina == _paginaApasata && Keyboard.Modifiers == ModifierKeys.None)
            {
                SelecteazaDoar(pagina);
            }
            _dragSource = null;
            _paginaApasata = null;
        }
        /// <summary>
        /// This is a tunnelling handler, so it runs before the thumbnail handlers. It walks up the
        /// visual tree from the clicked element. Thumbnail frames and split strips both match
        /// Border with a PdfPageItem tag. Those, and scrollbars, keep the selection, while a click
        /// reaching overviewScroll itself (empty space) clears it.
        /// </summary>
        private void OverviewScroll_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            for (DependencyObject dependencyObject = e.OriginalSource as DependencyObject; dependencyObject != null; dependencyObject = VisualTreeHelper.GetParent(dependencyObject))
            {
                if (dependencyObject is Border { Tag: PdfPageItem })
                {
                    return;
                }
                if (dependencyObject is System.Windows.Controls.Primitives.ScrollBar)
                {
                    return;
                }
                if (dependencyObject == overviewScroll)
                {
                    break;
                }
            }
            DeselecteazaTot();
        }
        /// <summary>
        /// Drag and drop and the background-click handler are attached to the scroll viewer in
        /// code. Drops anywhere in the scrolled area, including its margins, therefore reach
        /// ThumbnailPanel_Drop.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            overviewScroll.AllowDrop = true;
            overviewScroll.DragOver += OverviewScroll_DragOver;
            overviewScroll.Drop += ThumbnailPanel_Drop;
            overviewScroll.DragLeave += ThumbnailPanel_DragLeave;
            overviewScroll.PreviewMouseLeftButtonDown += OverviewScroll_PreviewMouseLeftButtonDown;
        }
        /// <summary>
        /// Keeps only paths ending in .pdf, ignoring case, so {"a.PDF", "b.txt"} gives ["a.PDF"].
        /// Data that is not a file drop gives an empty list.
        /// </summary>
        private static List<string> FisierePdfTrase(DragEventArgs e)
        {
            return e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] fisiere ? fisiere.Where((string pa) => pa.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).ToList() : new List<string>();
        }
        /// <summary>
        /// Internal pages take precedence: when their format is present, files are not inspected.
        /// Pages get Move, PDF files Copy, and anything else None. The indicator is shown only for
        /// accepted data. The event is always marked handled.
        /// </summary>
        private void OverviewScroll_DragOver(object sender, DragEventArgs e)
        {
            bool paginiInterne = e.Data.GetDataPresent("VelviLin.PdfPaginiInterne");
            bool fisiere = !paginiInterne && FisierePdfTrase(e).Count > 0;
            e.Effects = ((paginiInterne ? DragDropEffects.Move : (fisiere ? DragDropEffects.Copy : DragDropEffects.None)));
            if (paginiInterne || fisiere)
            {
                AfiseazaIndicatorInserare(IndexInserarePentruPunct(e.GetPosition(thumbnailPanel)));
            }
            e.Handled = true;
        }
        /// <summary>
        /// Returns true when the pages form one unbroken run and the target lies inside it or at
        /// either edge, so moving would not change the order. For indices 3, 4 and 5, positions 3
        /// to 6 give true and 7 gives false. Indices 2 and 4 are not contiguous, so the result is
        /// false. The list must be non-empty, because First and Last throw on an empty sequence.
        /// </summary>
        private bool MutareFaraEfect(List<PdfPageItem> pagini, int pozitie)
        {
            List<int> list = (from p in pagini
                              select _vm.Pages.IndexOf(p) into i
                              orderby i
                              select i).ToList();
            return list.Last() - list.First() + 1 == list.Count && pozitie >= list.First() && pozitie <= list.Last() + 1;
        }
        /// <summary>
        /// Counts only StackPanel children, so other children such as the indicator Border do not
        /// shift the numbering. A point in the left half of a panel's row band returns that panel's
        /// index. A point in the right half falls to the next panel on the row, since that panel's
        /// midpoint lies further right. For example, the right half of panel 2 gives 3. The first
        /// panel starting below the point also stops the scan, and a point past all panels gives
        /// the panel count, meaning the end.
        /// </summary>
        private int IndexInserarePentruPunct(Point punct)
        {
            int num = 0;
            foreach (StackPanel item in thumbnailPanel.Children.OfType<StackPanel>())
            {
                Point point = item.TranslatePoint(new Point(0.0, 0.0), thumbnailPanel);
                if (punct.Y >= point.Y && punct.Y <= point.Y + item.ActualHeight && punct.X < point.X + item.ActualWidth / 2.0)
                {
                    return num;
                }
                if (punct.Y < point.Y)
                {
                    return num;
                }
                num++;
            }
            return num;
        }
        /// <summary>
        /// Skips rebuilding when pozitie equals IndexMiniatura of the first Border child (or -1
        /// when there is none). Otherwise it removes any old indicator and inserts a new one at
        /// pozitie, or appends it when pozitie is past the end. The string Tag is what
        /// AscundeIndicatorInserare matches on later.
        /// </summary>
        private void AfiseazaIndicatorInserare(int pozitie)
        {
            if ((from b in thumbnailPanel.Children.OfType<Border>()
                 select IndexMiniatura(b)).DefaultIfEmpty(-1).First() == pozitie)
            {
                return;
            }
            AscundeIndicatorInserare();
            Border indicator = new Border
            {
                Width = 3.0,
                Height = 100.0,
                Background = (Brush)FindResource(Texte.CheieCuloareAccent()),
                VerticalAlignment = VerticalAlignment.Center,
                Tag = Texte.EtichetaIndicatorInserare()
            };
            if (pozitie < thumbnailPanel.Children.Count)
            {
                thumbnailPanel.Children.Insert(pozitie, indicator);
            }
            else
            {
                thumbnailPanel.Children.Add(indicator);
            }
        }
        private void AscundeIndicatorInserare()
        {
            // Walks backwards so RemoveAt does not shift the children still to be visited, and
            // every tagged indicator is removed, not just the first.
            for (int num = thumbnailPanel.Children.Count - 1; num >= 0; num--)
            {
                if (thumbnailPanel.Children[num] is Border border && border.Tag is string text && text == Texte.EtichetaIndicatorInserare())
                {
                    thumbnailPanel.Children.RemoveAt(num);
                }
            }
        }
        /// <summary>
        /// The Click lambda captures actiune. The gesture text falls back to Texte.TastaImplicita
        /// when no key is given.
        /// </summary>
        private MenuItem CreeazaElementMeniu(string text, Action actiune, bool activ = true, string tasta = null)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = text;
            menuItem.IsEnabled = activ;
            menuItem.InputGestureText = tasta ?? Texte.TastaImplicita();
            menuItem.Click += (s, e) => actiune();
            return menuItem;
        }
        /// <summary>
        /// Labels say "current page" when at most one page is selected, otherwise they include the
        /// count, for example prefix + 3 + suffix. ActiuneMeniuPagina1 is offered only in the
        /// single-page case.
        /// </summary>
        private ContextMenu CreeazaMeniuContextPagina(PdfPageItem pagina)
        {
            int count = _selectie.Count;
            string text = ((count <= 1) ? Texte.TextPaginaCurenta() : (Texte.PrefixNumarPagini() + count + Texte.SufixNumarPagini()));
            ContextMenu contextMenu = new ContextMenu();
            if (count <= 1)
            {
                contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiunePagina1(), () => ActiuneMeniuPagina1(pagina)));
            }
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.PrefixActiunePagina2() + text + Texte.SufixActiunePagina2(), () => ActiuneMeniuPagina2(pagina)));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.PrefixActiunePagina2() + text + Texte.SufixActiunePagina3(), () => ActiuneMeniuPagina3(pagina)));
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaStergere() + text, StergeSelectia, true, "Delete"));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaDuplicare() + text, DuplicaSelectia));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.PrefixActiunePagina4() + text + Texte.SufixActiunePagina4(), () => ActiuneMeniuPagina4(pagina)));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.PrefixActiunePagina5() + text + Texte.SufixActiunePagina5(), () => ActiuneMeniuPagina5(pagina)));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.PrefixActiunePagina6() + text + Texte.SufixActiunePagina6(), () => ActiuneMeniuPagina6(pagina)));
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneComunaA(), () => ActiuneMeniuPagina7(pagina)));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneComunaB(), () => ActiuneMeniuPagina8(pagina)));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiunePagina9(), () => ActiuneMeniuPagina9(pagina)));
            contextMenu.Items.Add(new Separator());
            MenuItem menuItem = new MenuItem();
            menuItem.Header = Texte.EtichetaInserare();
            // The index is fixed when the menu is built. The delegate returns that stored value,
            // so the insert goes after the clicked page as it stood when the menu opened.
            int index = _vm.Pages.IndexOf(pagina) + 1;
            foreach (MenuItem item in ElementeMeniuInserare(() => index))
            {
                menuItem.Items.Add(item);
            }
            contextMenu.Items.Add(menuItem);
            // The split toggle is disabled on the last page, since no page follows it to split
            // from.
            contextMenu.Items.Add(CreeazaElementMeniu(pagina.SplitDupa ? Texte.EtichetaEliminaSplit() : Texte.EtichetaAdaugaSplit(), () => ComutaSplitDupa(pagina), _vm.Pages.IndexOf(pagina) < _vm.Pages.Count - 1));
            return contextMenu;
        }
        private void BtnInsereaza_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu
            {
                PlacementTarget = (UIElement)sender,
                Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint
            };
            // The property itself is wrapped in the delegate, so the position is computed from the
            // selection whenever the delegate is invoked, not when the menu is built.
            foreach (MenuItem item in ElementeMeniuInserare(() => PozitieInserareImplicita))
            {
                contextMenu.Items.Add(item);
            }
            contextMenu.IsOpen = true;
        }
        private void BtnMaiMulte_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.PlacementTarget = (UIElement)sender;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneDocument1(), ActiuneMeniuDocument1));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneDocument2(), ActiuneMeniuDocument2));
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneComunaA(), ActiuneMeniuDocument3));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneComunaB(), ActiuneMeniuDocument4));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneDocument5(), ActiuneMeniuDocument5));
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneDocument6(), ActiuneMeniuDocument6));
            contextMenu.Items.Add(CreeazaElementMeniu(Texte.EtichetaActiuneDocument7(), ActiuneMeniuDocument7));
            contextMenu.IsOpen = true;
        }
        private void BtnSelRotStanga_Click(object sender, RoutedEventArgs e)
        {
            RotesteSelectia(-90);
        }
        private void BtnSelRotDreapta_Click(object sender, RoutedEventArgs e)
        {
            RotesteSelectia(90);
        }
        private void BtnSelSterge_Click(object sender, RoutedEventArgs e)
        {
            StergeSelectia();
        }
        private void BtnSelDuplica_Click(object sender, RoutedEventArgs e)
        {
            DuplicaSelectia();
        }
        private void BtnSelExtrage_Click(object sender, RoutedEventArgs e)
        {
            ExtrageSelectia(false);
        }
        private void BtnSelInlocuieste_Click(object sender, RoutedEventArgs e)
        {
            InlocuiestePaginile();
        }
        /// <summary>
        /// Does nothing with an empty selection. Otherwise it rotates by the given degrees (-90 or
        /// 90 from the buttons) and refreshes.
        /// </summary>
        private void RotesteSelectia(int grade)
        {
            List<PdfPageItem> list = PaginiSelectate();
            if (list.Count != 0)
            {
                _vm.CommandManager.Execute(new RotatePagesCommand(list, grade));
                ActualizeazaDupaModificare();
            }
        }
        /// <summary>
        /// Refuses to remove every page and shows a yellow status instead, so at least one page
        /// always remains. After removal the selection is cleared, because the removed pages no
        /// longer exist in Pages.
        /// </summary>
        private void StergeSelectia()
        {
            List<PdfPageItem> list = PaginiSelectate();
            if (list.Count == 0)
            {
                return;
            }
            if (list.Count >= _vm.Pages.Count)
            {
                VelviLin.Helpers.MessageManager.SendStatus(Texte.MesajNuSePotStergeToate(), Brushes.Yellow);
                return;
            }
            _vm.CommandManager.Execute(new RemovePagesCommand(_vm.Pages, list));
            _selectie.Clear();
            ActualizeazaDupaModificare();
            VelviLin.Helpers.MessageManager.SendStatus(Texte.MesajStergerePrefix() + ((list.Count == 1) ? Texte.MesajStergereOPagina() : (list.Count + Texte.MesajStergereSufixNumar())) + Texte.MesajStergereSufix(), Brushes.Green);
        }
        /// <summary>
        /// Clones the selected pages and inserts them as one consecutive block right after the last
        /// selected page in document order. Selection then moves to the copies. With pages 1 and 3
        /// selected, the clones land at 4 and 5.
        /// </summary>
        private void DuplicaSelectia()
        {
            List<PdfPageItem> list = PaginiSelectate();
            if (list.Count != 0)
            {
                List<PdfPageItem> list2 = list.Select((PdfPageItem p) => p.Clone()).ToList();
                int pozitie = _vm.Pages.IndexOf(list[list.Count - 1]) + 1;
                _vm.CommandManager.Execute(new InsertPagesCommand(_vm.Pages, pozitie, list2));
                ActualizeazaDupaModificare();
                SelecteazaPagini(list2);
            }
        }
        /// <summary>
        /// The snapshot is taken on the calling thread before Task.Run, so the background work sees
        /// the pages as they were when the call was made. An unmodified document is read straight
        /// from disk instead of being rebuilt.
        /// </summary>
        private Task<byte[]> ObtineOctetiDocument()
        {
            var instantaneu = _vm.IsModified ? _vm.InstantaneuPentruScriere() : null;
            return Task.Run(delegate
            {
                if (instantaneu == null)
                {
                    return File.ReadAllBytes(_vm.FilePath);
                }
                return _vm.ConstruiesteDocument(instantaneu, false, false);
            });
        }
        /// <summary>
        /// File name without its extension, so "raport.pdf" gives "raport".
        /// </summary>
        private string NumeBaza => Path.GetFileNameWithoutExtension(_vm.FileName);
        private string DirectorDocument => Path.GetDirectoryName(_vm.FilePath);
    }
}
