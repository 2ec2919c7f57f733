/*
 * Lets the user step through a list of page chunks from a temporary PDF one at a time, naming each
 * one, marking it for deletion or splitting it in two. The dialog works on the caller's own list:
 * splits replace and insert entries in it, and ResultChunks returns that same list. LoadChunk is
 * the hub that every navigation path goes through. It first writes the text box back into the
 * chunk at _currentIndex, then refreshes the header, split combo, page preview, sidebar and status
 * line for the new index. Save sets Confirmed and a true dialog result, after a warning if any
 * chunk that is not deleted has no name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using VelviLin.Core.PdfEditor;

namespace PDFManager
{
    /// <summary>
    /// Dialogul de denumire manuala a chunk-urilor PDF.
    /// </summary>
    public partial class PdfManualNamingDialog : Window
    {
        /// <summary>
        /// Set only by the save and cancel buttons; it stays false if the window is closed any
        /// other way.
        /// </summary>
        public bool Confirmed { get; private set; }
        /// <summary>
        /// Exposes the same list object that was passed to the constructor, so it reflects every
        /// split and edit made in the dialog.
        /// </summary>
        public IReadOnlyList<PdfChunk> ResultChunks => _chunks;

        /// <summary>
        /// Path of the PDF whose pages are rendered; PageIndices values are zero-based page numbers
        /// in this file.
        /// </summary>
        private readonly string _tempPdfPath;
        private readonly List<PdfChunk> _chunks;
        private int _currentIndex;
        /// <summary>
        /// Whether the preview shows every page of the chunk, with split gaps between them, or only
        /// the first page; it is copied from the expand toggle.
        /// </summary>
        private bool _expanded;

        public PdfManualNamingDialog(string tempPdfPath, List<PdfChunk> chunks)
        {
            InitializeComponent();
            _tempPdfPath = tempPdfPath;
            _chunks = chunks;
            _currentIndex = -1;
            // _currentIndex starts out of range because LoadChunk first saves txtName into the
            // chunk at that index, and nothing has been shown yet.
            LoadChunk(0);
        }

        // ────────────────── Navigare ──────────────────

        private void LoadChunk(int index)
        {
            // Out-of-range requests, such as Prev on the first chunk or an empty list at
            // construction, return before anything is saved or redrawn.
            if (index < 0 || index >= _chunks.Count) return;

            // Save name of current chunk before switching
            SaveCurrentName();

            _currentIndex = index;
            var chunk = _chunks[_currentIndex];

            // Info header
            txtChunkInfo.Text = $"Fragmentul {_currentIndex + 1} / {_chunks.Count}";
            // Page labels are one-based: PageIndices {4, 5, 6} gives "Paginile 5–7 (3 pagini)". A
            // chunk with no pages falls into the plural branch and shows 0–0.
            int first = chunk.PageIndices.Count > 0 ? chunk.PageIndices[0] + 1 : 0;
            int last = chunk.PageIndices.Count > 0 ? chunk.PageIndices[^1] + 1 : 0;
            txtPageRange.Text = chunk.PageIndices.Count == 1
                ? $"Pagina {first}"
                : $"Paginile {first}–{last}  ({chunk.PageIndices.Count} pagini)";

            // Name
            txtName.Text = chunk.Name ?? "";
            txtName.Focus();

            // Delete toggle
            chkDelete.IsChecked = chunk.MarkedForDeletion;

            // Nav buttons
            btnPrev.IsEnabled = _currentIndex > 0;
            btnNext.IsEnabled = _currentIndex < _chunks.Count - 1;

            // Split-after combo
            PopulateSplitCombo(chunk);

            // Preview
            _expanded = btnExpand.IsChecked == true;
            RenderPreview(chunk);

            // Sidebar
            UpdateSidebarHighlight();
            UpdateStatus();
        }

        /// <summary>
        /// Typing alone never updates the chunk, so this must run before _currentIndex changes or
        /// before the list is read.
        /// </summary>
        private void SaveCurrentName()
        {
            if (_currentIndex >= 0 && _currentIndex < _chunks.Count)
                _chunks[_currentIndex].Name = txtName.Text.Trim();
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
            => LoadChunk(_currentIndex - 1);

        private void BtnNext_Click(object sender, RoutedEventArgs e)
            => LoadChunk(_currentIndex + 1);

        private void TxtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SaveCurrentName();
                // On the last chunk Enter only saves the name; marking the key handled stops it
                // from reaching other handlers.
                if (_currentIndex < _chunks.Count - 1)
                    LoadChunk(_currentIndex + 1);
                e.Handled = true;
            }
        }

        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Reads the toggle's new state and rebuilds only the preview; the button caption is
            // changed only here.
            _expanded = btnExpand.IsChecked == true;
            btnExpand.Content = _expanded ? "▲ primul" : "▼ toate";
            RenderPreview(_chunks[_currentIndex]);
        }

        // ────────────────── Render preview ──────────────────

        private void RenderPreview(PdfChunk chunk)
        {
            // The preview is rebuilt from scratch on every call, so gaps and labels never pile up
            // across chunks.
            previewStack.Children.Clear();

            if (chunk.PageIndices.Count == 0)
            {
                txtPreviewInfo.Text = "Fara pagini";
                return;
            }

            // Collapsed mode renders just the first page of the chunk.
            IEnumerable<int> pagesToRender = _expanded ? chunk.PageIndices : new[] { chunk.PageIndices[0] };

            txtPreviewInfo.Text = _expanded
                ? $"{chunk.PageIndices.Count} pagini  —  toate randate"
                : "Prima pagina  —  restul paginilor ascunse";

            int drawn = 0;
            foreach (var pageIdx in pagesToRender)
            {
                // Renders at a width of 600, which matches the Image MaxWidth below.
                var bmp = PdfPageRenderer.RenderPageToWidth(_tempPdfPath, pageIdx, 600);
                // A page that fails to render still counts as drawn, so the next page still gets a
                // gap and gap tags stay aligned with positions in PageIndices.
                if (bmp is null) { drawn++; continue; }

                // Separator gap between consecutive pages (expanded mode only)
                if (_expanded && drawn > 0)
                {
                    // drawn equals this page's position in PageIndices, so drawn - 1 is the
                    // previous page's position. For pages {4, 5, 6}, the gap before the third page
                    // is tagged 1, and clicking it splits the chunk into {4, 5} and {6}.
                    var gapUI = CreateSplitGap(drawn - 1);
                    previewStack.Children.Add(gapUI);
                }

                // Label for each page in expanded mode
                if (_expanded)
                {
                    var label = new TextBlock
                    {
                        Text = $"Pag. PDF {pageIdx + 1}",
                        FontSize = 11,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 160)),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 4, 0, 2)
                    };
                    previewStack.Children.Add(label);
                }

                var img = new Image
                {
                    Source = bmp,
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    MaxWidth = 600,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var wrapper = new System.Windows.Controls.Border
                {
                    Child = img,
                    BorderBrush = new SolidColorBrush(Color.FromRgb(61, 69, 61)),
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                previewStack.Children.Add(wrapper);
                drawn++;
            }
        }

        /// <summary>
        /// The argument is a position within the current chunk's PageIndices, not an index into
        /// _chunks; it is stored in Tag and passed to DoSplit on click.
        /// </summary>
        private UIElement CreateSplitGap(int afterChunkIndex)
        {
            var grid = new Grid
            {
                Height = 24,
                MaxWidth = 600,
                Margin = new Thickness(0, 2, 0, 2),
                Cursor = Cursors.Hand,
                Tag = afterChunkIndex
            };

            // Background so hit-test works on transparent area
            grid.Background = Brushes.Transparent;

            var line = new Rectangle
            {
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                StrokeDashArray = new DoubleCollection { 6, 4 },
                Stroke = new SolidColorBrush(Color.FromRgb(0, 103, 79)),
                StrokeThickness = 2,
                Opacity = 0.5
            };
            grid.Children.Add(line);

            var label = new TextBlock
            {
                Text = "+ split",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 103, 79)),
                Background = new SolidColorBrush(Color.FromRgb(30, 34, 30)),
                Padding = new Thickness(6, 1, 6, 1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(label);

            grid.MouseLeftButtonDown += (_, _) =>
            {
                if (grid.Tag is int tag)
                    DoSplit(tag);
            };
            // Only the dashed line reacts to hover, going fully opaque while the pointer is over
            // the gap.
            grid.MouseEnter += (_, _) => line.Opacity = 1;
            grid.MouseLeave += (_, _) => line.Opacity = 0.5;

            return grid;
        }

        // ────────────────── Sidebar & Split ──────────────────

        private void PopulateSplitCombo(PdfChunk chunk)
        {
            cmbSplitAfter.Items.Clear();
            // Chunks with zero or one page cannot be split, so the combo is emptied and disabled.
            if (chunk.PageIndices.Count <= 1)
            {
                cmbSplitAfter.IsEnabled = false;
                return;
            }
            cmbSplitAfter.IsEnabled = true;
            // There is one entry per page except the last. For pages {4, 5, 6} the items read
            // "Pag. 5 (split #1)" and "Pag. 6 (split #2)" with Tags 0 and 1, each meaning split
            // after that position.
            for (int i = 0; i < chunk.PageIndices.Count - 1; i++)
            {
                cmbSplitAfter.Items.Add(new ComboBoxItem
                {
                    Content = $"Pag. {chunk.PageIndices[i] + 1}  (split #{i + 1})",
                    Tag = i
                });
            }
            cmbSplitAfter.SelectedIndex = 0;
        }

        private void BtnSplitAfter_Click(object sender, RoutedEventArgs e)
        {
            if (cmbSplitAfter.SelectedItem is ComboBoxItem { Tag: int splitIdx })
                DoSplit(splitIdx);
        }

        /// <summary>
        /// Replaces the current chunk with two new ones: the first keeps the pages up to and
        /// including splitAfterPageIndex plus the name, and the second gets the rest with no name.
        /// </summary>
        private void DoSplit(int splitAfterPageIndex)
        {
            // Saving first ensures that the name typed so far is copied into the first half.
            SaveCurrentName();
            var chunk = _chunks[_currentIndex];
            // Both halves must get at least one page; with 3 pages, only positions 0 and 1 pass.
            if (splitAfterPageIndex < 0 || splitAfterPageIndex >= chunk.PageIndices.Count - 1) return;

            // Neither new chunk carries over MarkedForDeletion, so both halves start unmarked.
            var newFirst = new PdfChunk
            {
                PageIndices = chunk.PageIndices.Take(splitAfterPageIndex + 1).ToList(),
                Name = chunk.Name
            };
            var newSecond = new PdfChunk
            {
                PageIndices = chunk.PageIndices.Skip(splitAfterPageIndex + 1).ToList()
            };

            _chunks[_currentIndex] = newFirst;
            _chunks.Insert(_currentIndex + 1, newSecond);

            // Reloads the same index, which now holds the first half, so the combo, preview and
            // sidebar reflect the longer list.
            LoadChunk(_currentIndex);
        }

        private void ChkDelete_Changed(object sender, RoutedEventArgs e)
        {
            _chunks[_currentIndex].MarkedForDeletion = chkDelete.IsChecked == true;
            UpdateStatus();
            UpdateSidebarHighlight();
        }

        private void UpdateSidebarHighlight()
        {
            // The handler is detached while the list is rebuilt and reselected, so setting
            // SelectedIndex does not call LoadChunk again.
            lstChunks.SelectionChanged -= LstChunks_SelectionChanged;
            lstChunks.Items.Clear();
            for (int i = 0; i < _chunks.Count; i++)
            {
                var c = _chunks[i];
                string label;
                // The deletion mark takes priority over naming, so a deleted chunk shows the trash
                // label even if it has a name.
                if (c.MarkedForDeletion)
                    label = $"🗑 [{i + 1}] {(string.IsNullOrWhiteSpace(c.Name) ? "(fara nume)" : c.Name)}";
                else if (string.IsNullOrWhiteSpace(c.Name))
                    label = $"⏳ [{i + 1}] (fara nume, {c.PageIndices.Count} pag.)";
                else
                    label = $"✅ [{i + 1}] {c.Name}  ({c.PageIndices.Count} pag.)";

                var item = new ListBoxItem { Content = label, Tag = i };
                if (i == _currentIndex) item.FontWeight = FontWeights.Bold;
                lstChunks.Items.Add(item);
            }
            lstChunks.SelectedIndex = _currentIndex;
            lstChunks.SelectionChanged += LstChunks_SelectionChanged;
        }

        /// <summary>
        /// Tag holds the list position, so picking an entry jumps straight to that chunk, and
        /// LoadChunk saves the current name first.
        /// </summary>
        private void LstChunks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstChunks.SelectedItem is ListBoxItem { Tag: int idx })
                LoadChunk(idx);
        }

        private void UpdateStatus()
        {
            int total = _chunks.Count;
            // Deleted chunks never count as named. For example, 5 chunks with 2 named, 1 deleted
            // and 2 blank give 5 | 2 | 1 | 2.
            int named = _chunks.Count(c => !c.MarkedForDeletion && !string.IsNullOrWhiteSpace(c.Name));
            int deleted = _chunks.Count(c => c.MarkedForDeletion);
            int unnamed = total - named - deleted;
            txtStatus.Text = $"{total} fragmente  |  {named} denumite  |  {deleted} șterse  |  {unnamed} fără nume";
        }

        // ────────────────── Save / Cancel ──────────────────

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Captures any text still in the box before unnamed chunks are counted.
            SaveCurrentName();
            var unnamed = _chunks.Where(c => !c.MarkedForDeletion && string.IsNullOrWhiteSpace(c.Name)).ToList();
            if (unnamed.Count > 0)
            {
                var answer = MessageBox.Show(
                    $"{unnamed.Count} fragmente nu au denumire si vor fi marcate ca fals pozitive.\n\nContinui salvarea?",
                    "Confirmare", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // Answering No returns early and leaves the dialog open with no result set.
                if (answer != MessageBoxResult.Yes) return;
            }
            Confirmed = true;
            // Setting DialogResult closes a window shown with ShowDialog, and the caller then
            // reads ResultChunks.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed = false;
            DialogResult = false;
        }
    }

    /// <summary>
    /// Holds zero-based page indices from the temporary PDF, an optional name and a deletion flag.
    /// Name stays null until the dialog saves a name into it.
    /// </summary>
    public class PdfChunk
    {
        public List<int> PageIndices { get; set; } = new List<int>();
        public string Name { get; set; }
        public bool MarkedForDeletion { get; set; }
    }
}
