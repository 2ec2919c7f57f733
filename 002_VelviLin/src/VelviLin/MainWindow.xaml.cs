/*
 * Implements the main window's file-tree commands: swapping the editor views, cut, copy, paste,
 * delete, inline rename and batch rename. Cut and Copy record paths in _clipboardPaths with the
 * _clipboardIsCut flag and also publish them to the system clipboard through CommitClipboard,
 * which stores the clipboard sequence number. Paste compares that number with the current one to
 * decide whether to use the window's own list or a file list placed by another program. Rename,
 * delete and paste change files through _fileTreeService, then update the FileTreeItem nodes in
 * place, tell open editors about moved paths, and restore selection and focus.
 */
using VelviLin.Content;
using VelviLin.Core.FileTree;
using VelviLin.Helpers;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;


namespace VelviLin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Win32 counter that goes up on every change to the system clipboard; comparing it with
        /// _clipboardSequence shows whether anything has written to the clipboard since
        /// CommitClipboard.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetClipboardSequenceNumber();

        /// <summary>
        /// Each open creates a fresh view, so any state held by the view being replaced is dropped.
        /// </summary>
        private void OpenPdfEditor(object sender, RoutedEventArgs e)
        {
            mainContent.Content = new PdfEditorView();
        }

        private void OpenRuleEditor(object sender, RoutedEventArgs e)
        {
            mainContent.Content = new RuleEditorView();
        }

        private void OpenOcrProcessor(object sender, RoutedEventArgs e)
        {
            mainContent.Content = new OcrUserControl();
        }

        private void BrandsSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        // Completează cheile lipsă din fișierul de configurare și afișează lista celor adăugate.
        private void PatchConfigMissingKeys(string path)
        {
            try
            {
                // Returns the keys that PatchMissingKeys reported as added, compared against the
                // ConfigurareImplicita object.
                var missing = ConfigLoader.ConfigFormat.PatchMissingKeys(Path.Combine(path, AppStrings._m), ConfigLoader.Config.ConfigurareImplicita());
                // When nothing was added, no dialog is shown.
                if (missing.Count == 0)
                    return;

                // Each added key gets the AppStrings.H prefix, and the keys are joined with
                // AppStrings.M into one block of text for the message box.
                string list = string.Join(AppStrings.M, missing.Select(l => AppStrings.H + l));
                // Invoke marshals the MessageBox onto the window's UI thread, so this method can
                // run on a background thread.
                Dispatcher.Invoke(() => MessageBox.Show(this, $"{AppStrings.i}\n{list}"));
            }
            catch (Exception ex)
            {
                // A failure to read or patch the file is reported only as a status line, so
                // startup continues.
                MessageManager.SendStatus($"{AppStrings.I}{ex.Message}", Brushes.Yellow);
            }
        }

        #region Operații fișier — comenzi + clipboard

        /// <summary>
        /// Marks the targets as cut in the tree and publishes them with a Move marker, so a later
        /// Paste moves them instead of copying.
        /// </summary>
        private void Cut()
        {
            var targets = GetSelectedOrCurrent();
            if (targets.Count == 0)
                return;

            // A single target that IsRenameDeleteEligible rejects cancels the whole cut, so no
            // partial list is recorded.
            if (targets.Any(t => !IsRenameDeleteEligible(t)))
            {
                MessageManager.SendStatus(AppStrings.C, Brushes.Orange);
                return;
            }

            // Marks from an earlier cut are cleared first, so only the current set shows as cut.
            ClearCutMarks();
            _clipboardPaths.Clear();
            _clipboardIsCut = true;
            foreach (var item in targets)
            {
                _clipboardPaths.Add(item.FullPath);
                item.IsCut = true;
            }
            // Must run after _clipboardIsCut is set, because CommitClipboard writes the marker
            // from that flag.
            CommitClipboard(_clipboardPaths);
            MessageManager.SendStatus(FileCountLabel(_clipboardPaths.Count) + AppStrings.D, Brushes.Yellow);
        }

        /// <summary>
        /// Unlike Cut, there is no eligibility check and no node is marked, since the sources stay
        /// where they are.
        /// </summary>
        private void Copy()
        {
            var targets = GetSelectedOrCurrent();
            if (targets.Count == 0)
                return;

            ClearCutMarks();
            _clipboardPaths.Clear();
            _clipboardIsCut = false;
            foreach (var item in targets)
                _clipboardPaths.Add(item.FullPath);
            CommitClipboard(_clipboardPaths);
            MessageManager.SendStatus(FileCountLabel(_clipboardPaths.Count) + AppStrings.e, Brushes.Yellow);
        }

        /// <summary>
        /// Lipește intrările din clipboard în dosarul de destinație; după o mutare golește
        /// lista de decupare, iar dacă intrările au venit din afară golește și clipboard-ul de sistem.
        /// </summary>
        private void Paste()
        {
            // Without a loaded tree there is no destination folder.
            if (_treeRoot is null)
                return;

            // The pattern deconstructs the nullable tuple, so a null result (nothing to paste)
            // takes this branch.
            if (ResolveClipboardForPaste() is not (var paths, var isMove, var fromOwnList))
            {
                MessageManager.SendStatus(AppStrings.E, Brushes.Orange);
                return;
            }

            // The null-forgiving operator holds because ResolvePasteDestination falls back to
            // _treeRoot, which was checked above.
            PasteFiles(ResolvePasteDestination()!, paths, isMove, fromOwnList);

            // After a move the sources no longer exist, so the internal list and the cut marks are
            // cleared to stop the same paths from being pasted again.
            if (isMove)
            {
                _clipboardPaths.Clear();
                _clipboardIsCut = false;
                ClearCutMarks();
                // An external cut list is also removed from the system clipboard; a lock held by
                // another process is ignored.
                if (!fromOwnList)
                {
                    try { Clipboard.Clear(); }
                    catch (ExternalException) { }
                }
            }
        }

        /// <summary>
        /// Dosarul în care se lipește: nodul curent sau selecția unică (dosarul ei, ori
        /// părintele pentru un fișier); altfel rădăcina.
        /// </summary>
        private FileTreeItem? ResolvePasteDestination()
        {
            // An explicit current item wins; a selection counts only when exactly one node is
            // selected.
            var item = _currentItem ?? (_selectedItems.Count == 1 ? _selectedItems.First() : null);
            // Nodes outside the current root cannot be a target, so pasting falls back to the
            // root.
            if (item is null || !IsItemInsideRoot(item))
                return _treeRoot;

            if (item.IsDirectory)
                return item;

            // For a file the destination is its folder; a file with no parent falls back to the
            // root.
            return item.Parent ?? _treeRoot;
        }

        /// <summary>
        /// Copies or moves each path into downloadItem one by one; a move re-parents the existing
        /// node instead of rebuilding the branch.
        /// </summary>
        private void PasteFiles(FileTreeItem downloadItem, IReadOnlyList<string> paths, bool isMove, bool fromOwnList)
        {
            string destination = downloadItem.FullPath;
            // Paths for which IsSystemDotFile holds are dropped before any checks.
            var acceptedPaths = paths.Where(p => !IsSystemDotFile(p)).ToList();
            if (acceptedPaths.Count == 0)
            {
                MessageManager.SendStatus(AppStrings.f, Brushes.Orange);
                return;
            }

            // If any accepted path satisfies IsSourcePath, the whole move is refused before any
            // file is touched.
            if (isMove && _treeRoot != null
                       && acceptedPaths.Any(IsSourcePath))
            {
                MessageManager.SendStatus(AppStrings.n, Brushes.Orange);
                return;
            }

            // A false answer from ConfirmDeleteIfExists stops the move before the loop starts.
            if (isMove && !ConfirmDeleteIfExists(acceptedPaths, AppStrings.o))
                return;

            var resultPaths = new List<string>();
            var moved = new List<(string Old, string New)>();
            foreach (string from in acceptedPaths)
            {
                // The service returns the final path, which can differ from destination plus name,
                // or null when that entry failed; failed entries are skipped.
                string? result = isMove
                    ? _fileTreeService.Move(from, destination)
                    : _fileTreeService.Copy(from, destination);
                if (result != null)
                {
                    resultPaths.Add(result);
                    // When a move lands on the same path (for example, pasting into the folder it
                    // already sits in), the node and editors are left alone.
                    if (isMove && !SamePath(from, result))
                    {
                        // The lookup uses the old path, so it must run before SchimbaCalea changes
                        // the node's path.
                        var item = FindItemByPath(from);
                        if (item?.Parent is { } parent)
                        {
                            parent.Children.Remove(item);
                            item.Parent = downloadItem;
                            item.SchimbaCalea(result);
                            downloadItem.Children.Add(item);
                        }

                        moved.Add((from, result));
                    }
                }
            }
            // Editors are told about all moves in one call after the loop.
            if (moved.Count > 0)
                NotifyEditorPathsMoved(moved);
            // Editors under every accepted source path are closed on a move, including entries
            // whose move returned null.
            if (isMove)
                foreach (string from in acceptedPaths)
                    CloseEditorsUnder(from);

            // Runs even when nothing succeeded, so the destination's children are rebuilt after
            // any partial change.
            FixupTreeStructure(downloadItem);

            if (resultPaths.Count == 0)
                return;

            downloadItem.IsExpanded = true;
            // Paths that FindItemByPath cannot resolve are dropped by OfType, so only nodes
            // already in the tree are selected.
            var nodes = resultPaths.Select(p => FindItemByPath(p)).OfType<FileTreeItem>().ToList();
            if (nodes.Count > 0)
            {
                ReplaceSelection(nodes);
                SelectFileTreeItem(nodes[0], true);
            }

            // A single pasted item is shown only by the selection; the summary status appears only
            // for two or more.
            if (resultPaths.Count > 1)
                MessageManager.SendStatus($"{FileCountLabel(resultPaths.Count)}{AppStrings.PasteCountSeparator}{(isMove ? AppStrings.p : AppStrings.q)}{AppStrings.PasteTargetPrefix}{downloadItem.FileName}{AppStrings.PasteTargetSuffix}", Brushes.Green);
        }

        /// <summary>
        /// Cere confirmarea (Yes/No) și șterge intrările selectate: obișnuit sau definitiv.
        /// </summary>
        private void Delete(bool permanent = false)
        {
            // Asks for a Yes/No confirmation that lists linked entries, deletes through the
            // service, refreshes each affected parent folder, and moves the selection to a nearby
            // surviving node.
            var targets = GetSelectedOrCurrent();
            if (targets.Count == 0)
                return;

            // If any target is a persisted root, the whole delete is refused.
            if (targets.Any(t => t.IsPersistedRoot))
            {
                MessageManager.SendStatus(AppStrings.s, Brushes.Orange);
                return;
            }

            List<string> paths = targets.Select(t => t.FullPath).ToList();

            // One target is quoted by name; several are shown as a count.
            string subject = targets.Count != 1
                ? $"{AppStrings.DeleteCountPrefix}{targets.Count}{AppStrings.DeleteCountSuffix}"
                : AppStrings.QuoteOpen + targets[0].FileName + AppStrings.QuoteClose;

            StringBuilder message = new StringBuilder(permanent
                ? AppStrings._s + subject + AppStrings.t
                : AppStrings.u + subject + AppStrings.v);

            // Each entry is a (name, flag) pair; flagged entries are named again in a separate
            // block and make the dialog default to No.
            var entries = FindLinkedEntries(paths);
            var flagged = entries.Where(x => x.Item2).ToList();
            if (entries.Count > 0)
            {
                message.Append(AppStrings.BlockSeparator).Append(entries.Count == 1
                    ? AppStrings.QuoteOpen + entries[0].Item1 + AppStrings.EntryQuoteClose
                    : AppStrings.EntriesPrefix + JoinNames(entries.Select(x => x.Item1)) + AppStrings.EntriesSuffix);
                if (flagged.Count > 0)
                    message.Append($"{AppStrings.FlaggedPrefix}{JoinNames(flagged.Select(x => x.Item1))}{AppStrings.FlaggedSuffix}");
            }

            // The dialog defaults to No whenever the deletion is permanent or touches flagged
            // entries, so pressing Enter alone cannot confirm a risky delete.
            bool defaultNo = permanent || flagged.Count > 0;

            // Any answer other than Yes, including closing the dialog, only returns focus to the
            // current item.
            if (MessageBox.Show(this, message.ToString(), permanent
                ? AppStrings._v
                : AppStrings._w, MessageBoxButton.YesNo, MessageBoxImage.Warning,
                defaultNo ? MessageBoxResult.No : MessageBoxResult.Yes) != MessageBoxResult.Yes)
                FocusCurrentItem();
            else
            {
                // Nodul care primește selecția după ștergere: primul rămas după cele șterse,
                // altfel ultimul rămas înaintea lor.
                var visible = GetVisibleItems();
                // Example: visible A,B,C,D,E with B and C deleted gives max 2 and min 1; Skip(3)
                // picks D. Deleting D and E gives max 4, so Skip(5) is empty and Take(3) yields
                // A,B,C, giving C.
                var selectedIndExact = targets.Max(t => visible.IndexOf(t));
                var selectedIndRev = targets.Min(t => visible.IndexOf(t));
                // The neighbour is chosen before deleting, because the nodes and their indexes
                // change once the parent folders are refreshed.
                var newSelectedItem =
                        visible.Skip(selectedIndExact + 1).FirstOrDefault(v => !paths.Contains(v.FullPath))
                        ?? visible.Take(Math.Min(selectedIndRev, visible.Count)).LastOrDefault(v => !paths.Contains(v.FullPath));

                // The service receives this window's native handle before it runs Delete.
                _fileTreeService.OwnerWindow = new WindowInteropHelper(this).Handle;
                List<string> removed = _fileTreeService.Delete(paths, permanent);
                // Only paths that the service reports as removed trigger a refresh of their parent
                // folder.
                if (removed.Count > 0)
                    foreach (string path in removed)
                        RefreshParentFolder(path);
                // Editors are closed under every requested path, not only the removed ones.
                foreach (string path in paths)
                    CloseEditorsUnder(path);

                // The chosen neighbour is selected only if something was actually removed and the
                // node is still under the root; otherwise focus returns to the current item.
                if (removed.Count > 0 && newSelectedItem is { } sel && IsItemInsideRoot(sel))
                {
                    SelectSingle(sel);
                    SelectFileTreeItem(sel, true);
                }
                else
                    FocusCurrentItem();
            }
        }

        #endregion

        #region Copiere / decupare — clipboard de sistem + clipboard intern

        /// <summary>
        /// Pune căile în clipboard-ul de sistem ca listă de fișiere și reține secvența
        /// clipboard-ului de după scriere.
        /// </summary>
        private void CommitClipboard(IReadOnlyCollection<string> paths)
        {
            // Builds a DataObject holding the file-drop list plus the operation marker, so other
            // programs and TryGetExternalDropList can read the operation.
            try
            {
                var dropList = new System.Collections.Specialized.StringCollection();
                dropList.AddRange(paths.ToArray());
                var dataObject = new DataObject();
                dataObject.SetFileDropList(dropList);
                // The four-byte marker holds Move for a cut and Copy otherwise as a DragDropEffects
                // flag set; on read, only Move without Copy counts as a cut, so our own list reads
                // back with the same operation when it arrives through the external path.
                dataObject.SetData(AppStrings._x, new MemoryStream(BitConverter.GetBytes(
                    (int)(_clipboardIsCut ? DragDropEffects.Move : DragDropEffects.Copy))));
                // The second argument keeps the data on the clipboard after the application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (ExternalException)
            {
                // Un alt proces ține lacătul clipboard-ului.
            }
            // Recorded even when the write failed, so a Paste with no clipboard change since this
            // point still uses the internal list.
            _clipboardSequence = GetClipboardSequenceNumber();
        }

        /// <summary>
        /// Există ceva de lipit: lista aplicației sau o listă de fișiere în clipboard-ul de sistem.
        /// </summary>
        private bool HasClipboardContent()
        {
            // The internal list counts even if the system clipboard has since been overwritten,
            // matching the fallback in ResolveClipboardForPaste.
            if (_clipboardPaths.Count > 0)
                return true;

            try
            {
                // A clipboard locked by another process counts as empty.
                return Clipboard.ContainsFileDropList();
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        /// <summary>
        /// La Paste: folosește lista aplicației dacă mai e pusă de ea (cut sau copy),
        /// altfel drop-list-ul din clipboard-ul de sistem.
        /// </summary>
        private (List<string> Paths, bool IsMove, bool FromOwnList)? ResolveClipboardForPaste()
        {
            // The internal list is used first only while the sequence number is unchanged, meaning
            // nothing else has written to the clipboard since CommitClipboard.
            if (GetClipboardSequenceNumber() == _clipboardSequence
                && _clipboardPaths.Count > 0)
                return (_clipboardPaths.ToList(), _clipboardIsCut, true);

            // A newer file list from another program wins over the internal list.
            var fromOutside = TryGetExternalDropList();
            if (fromOutside is { } outside && outside.Paths.Count > 0)
                return (outside.Paths, outside.IsCut, false);

            // If the clipboard changed to something other than files, the internal list is still
            // pasted; only when both are empty is null returned.
            return _clipboardPaths.Count > 0
                ? (_clipboardPaths.ToList(), _clipboardIsCut, true)
                : (((List<string> Paths, bool IsMove, bool FromOwnList)?)default);
        }

        /// <summary>
        /// Lista de fișiere din clipboard-ul de sistem, cu marca de decupare. <c>null</c> dacă
        /// nu există sau clipboard-ul nu e accesibil.
        /// </summary>
        private static (List<string> Paths, bool IsCut)? TryGetExternalDropList()
        {
            // Reads the file list and, if present, the operation marker; a missing or short marker
            // leaves isCut false, so the paste is treated as a copy.
            try
            {
                if (!Clipboard.ContainsFileDropList())
                    return null;

                // The entries in the drop list are converted to a List<string>.
                var paths = Clipboard.GetFileDropList().Cast<string>().ToList();

                bool isCut = false;
                var markerStream = Clipboard.GetData(AppStrings._x) as MemoryStream;
                // The sizeof(int) length check keeps ReadExactly from running past the end of a
                // short stream.
                if (markerStream != null && markerStream.Length >= sizeof(int))
                {
                    var buffer = new byte[sizeof(int)];
                    // The stream is rewound because its position after GetData is not relied on.
                    markerStream.Position = 0;
                    markerStream.ReadExactly(buffer, 0, buffer.Length);
                    var effect = (DragDropEffects)BitConverter.ToInt32(buffer, 0);
                    isCut = effect.HasFlag(DragDropEffects.Move) && !effect.HasFlag(DragDropEffects.Copy);
                }

                return (paths, isCut);
            }
            catch (Exception ex) when (ex is ExternalException or InvalidOperationException)
            {
                return null;
            }
        }

        #endregion

        #region Redenumire inline

        /// <summary>
        /// Intră în redenumirea inline a nodului selectat (sau a celui curent, fără selecție).
        /// </summary>
        private void RenameItem()
        {
            // One selected node is renamed; with no selection the current node is used; several
            // selected nodes give null and a status message.
            var item = _selectedItems.Count == 1 ? _selectedItems.First() : _selectedItems.Count == 0 ? _currentItem : null;
            if (item is null)
            {
                MessageManager.SendStatus(AppStrings.L, Brushes.Orange);
                return;
            }

            // The root itself cannot be renamed inline.
            if (item == _treeRoot)
            {
                MessageManager.SendStatus(AppStrings._y, Brushes.Orange);
                return;
            }

            // Another box still open is cancelled without refocus, so focus moves straight to the
            // new item.
            if (_renamingItem != null && _renamingItem != item)
                CancelRename(_renamingItem, refocus: false);
            SelectSingle(item);
            SelectFileTreeItem(item, false);
            _renamingItem = item;
            item.RenameText = item.FileName;
            item.IsRenaming = true;
        }

        /// <summary>
        /// Aplică redenumirea: fișierul ajunge pe disc sub noul nume, iar nodul își reia
        /// numele de afișare. Un nume gol, neschimbat sau invalid anulează redenumirea.
        /// </summary>
        /// <param name="refocus">Readuce selecția pe nod după încheiere.</param>
        private void EndRename(FileTreeItem? item, bool refocus = true)
        {
            if (item is null || !item.IsRenaming)
                return;

            // The flags are cleared before any dialog opens, so a second call while a dialog is
            // showing returns at the IsRenaming check.
            item.IsRenaming = false;
            _renamingItem = null;

            // Surrounding spaces are trimmed, so " a.txt " counts as "a.txt" and matches an
            // unchanged name.
            string newName = item.RenameText?.Trim() ?? String.Empty;
            if (String.IsNullOrEmpty(newName) || newName == item.FileName)
            {
                CancelRename(item, refocus);
                return;
            }

            // ValidateRename returns an error message, or null when the name is accepted.
            string? error = FileTreeService.ValidateRename(item.FullPath, newName);
            if (error != null)
            {
                MessageManager.SendStatus(AppStrings.za + error, Brushes.Orange);
                CancelRename(item, refocus);
                return;
            }

            // Only for files, and extensions compare case-insensitively: "a.txt" to "b.TXT" passes
            // silently, while "a.txt" to "a.md" asks for confirmation with No as the default.
            if (!item.IsDirectory
                && !String.Equals(Path.GetExtension(item.FileName), Path.GetExtension(newName),
                                  StringComparison.OrdinalIgnoreCase)
                && MessageBox.Show(this,
                        String.Format(AppStrings.ef, item.FileName, Path.GetExtension(newName)),
                        AppStrings.eg,
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                CancelRename(item, refocus);
                return;
            }

            // The path is saved before Rename, because the old path is needed afterwards for the
            // editor notification.
            string sourcePath = item.FullPath;
            if (!ConfirmDeleteIfExists([sourcePath], AppStrings.r))
            {
                CancelRename(item, refocus);
                return;
            }

            // Rename returns the new path, or null on failure, in which case the node keeps its
            // old path.
            string? newPath = _fileTreeService.Rename(sourcePath, newName);
            // The comparison is ordinal, so a case-only rename such as "a.txt" to "A.txt" still
            // updates the node and editors.
            if (newPath != null && !String.Equals(newPath, sourcePath, StringComparison.Ordinal))
            {
                item.SchimbaCalea(newPath);
                // The parent's children are rebuilt, with the root used when the node has no
                // parent.
                FixupTreeStructure(item.Parent ?? _treeRoot);
                NotifyEditorPathsMoved([(sourcePath, newPath)]);
            }

            // Also runs after a successful rename, to reset RenameText from FileName and restore
            // focus.
            CancelRename(item, refocus);
        }

        /// <summary>
        /// Renunțare: box-ul revine la numele real.
        /// </summary>
        private void CancelRename(FileTreeItem? item, bool refocus = true)
        {
            // Safe to call after EndRename has already cleared the flags; it only resets the text
            // and focus again.
            if (item is null)
                return;

            item.IsRenaming = false;
            item.RenameText = item.FileName;
            _renamingItem = null;

            if (refocus)
                SelectFileTreeItem(item, true);
        }

        /// <summary>
        /// Enter runs the same validation as EndRename; an error keeps the box open, while an empty
        /// or unchanged name goes through EndRename, which cancels it.
        /// </summary>
        private void EditBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox { DataContext: FileTreeItem item } box)
                return;

            if (e.Key == Key.Enter)
            {
                // Un nume invalid ține box-ul deschis și marcat, în loc să anuleze redenumirea.
                string text = item.RenameText?.Trim() ?? String.Empty;
                // Empty or unchanged text skips validation, and EndRename then cancels the rename.
                string? error = text != item.FileName && text.Length > 0
                    ? FileTreeService.ValidateRename(item.FullPath, text)
                    : null;
                if (error != null)
                {
                    SetRenameError(box, error);
                    MessageManager.SendStatus(error, Brushes.Orange);
                }
                else
                    EndRename(item);
                // Marking the key as handled keeps Enter and Escape from reaching the tree view
                // behind the box.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelRename(item);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Validates while typing, so the red border appears before Enter is pressed.
        /// </summary>
        private void EditBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not TextBox { DataContext: FileTreeItem item } box || !item.IsRenaming)
                return;

            string text = box.Text.Trim();
            // Empty or unchanged text shows no error, because EndRename treats both as a cancel.
            string? error = text.Length == 0 || text == item.FileName
                ? null
                : FileTreeService.ValidateRename(item.FullPath, text);
            SetRenameError(box, error);
        }

        /// <summary>
        /// Marginea box-ului devine roșie, cu eroarea ca tooltip; fără eroare revine la
        /// resursa implicită.
        /// </summary>
        private static void SetRenameError(TextBox box, string? error)
        {
            // SetResourceReference replaces the local IndianRed value and makes the border follow
            // the theme resource again.
            if (error is null)
            {
                box.SetResourceReference(Control.BorderBrushProperty, AppStrings.ah);
                box.ToolTip = null;
            }
            else
            {
                box.BorderBrush = Brushes.IndianRed;
                box.ToolTip = error;
            }
        }

        /// <summary>
        /// Runs when the box is created for a node that is already renaming.
        /// </summary>
        private void EditBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox { DataContext: FileTreeItem item } || !item.IsRenaming)
                return;

            // Focus is deferred to Input priority so the box has been laid out before it takes
            // focus; focusing inside Loaded directly can be lost.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => FocusRenameTextBox((TextBox)sender)));
        }

        /// <summary>
        /// Any path by which the box gets focus goes through FocusRenameTextBox.
        /// </summary>
        private void EditBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box)
                FocusRenameTextBox(box);
        }

        #endregion

        #region Redenumire în serie

        /// <summary>
        /// Batch-renames two or more eligible selected items through MultiRenameDialog and the
        /// service, then updates the nodes, tree and editors.
        /// </summary>
        private void RenameMultipleItems()
        {
            // Ineligible selected items are dropped without notice; fewer than two remaining stops
            // the rename.
            var items = _selectedItems.Where(IsRenameDeleteEligible).ToList();
            if (items.Count < 2)
            {
                MessageManager.SendStatus(AppStrings.Z, Brushes.Orange);
                return;
            }

            var paths = items.Select(i => i.FullPath).ToList();

            // A false answer from ConfirmDeleteIfExists stops before the dialog opens.
            if (!ConfirmDeleteIfExists(paths, AppStrings.r))
                return;

            var dialog = new MultiRenameDialog(paths) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                var results = _fileTreeService.MultiRename(paths, dialog.Prefix, dialog.StartCounter, dialog.Increment, dialog.Padding, dialog.KeepExtension);
                if (results.Count > 0)
                {
                    // ToList finds every node by its old path before any SchimbaCalea call changes
                    // paths, so no later lookup is affected by an earlier rename.
                    var renamedItems = results.Select(r => (Item: FindItemByPath(r.Item1), New: r.Item2)).ToList();
                    foreach (var (item, np) in renamedItems)
                        item?.SchimbaCalea(np);

                    // When the items have no common folder, the whole tree from the root is
                    // rebuilt.
                    var firstParent = GetCommonFolder(items);
                    FixupTreeStructure(firstParent ?? _treeRoot);
                    NotifyEditorPathsMoved(results);
                    ReplaceSelection(renamedItems.Select(r => r.Item).OfType<FileTreeItem>().Where(IsItemInsideRoot).ToList());
                }
            }
            // Also runs when the dialog is cancelled or nothing was renamed.
            FocusCurrentItem();
        }

        #endregion

        /// <summary>
        /// Scoate marca de decupare de pe toate nodurile arborelui.
        /// </summary>
        private void ClearCutMarks()
        {
            // With no tree loaded there are no marks to clear.
            if (_treeRoot != null)
                ClearCutMarksRecursive(_treeRoot);
        }

        /// <summary>
        /// Clears the flag on this node and then recurses into every child, so the recursion depth
        /// equals the tree depth.
        /// </summary>
        private static void ClearCutMarksRecursive(FileTreeItem item)
        {
            item.IsCut = false;
            foreach (var descendant in item.Children)
                ClearCutMarksRecursive(descendant);
        }

    }
}
