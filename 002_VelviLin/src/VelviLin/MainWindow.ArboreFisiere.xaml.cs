/*
 * Drives the file tree panel of the main window: it starts renames, creates folders, copies paths,
 * opens items in the shell, builds the context menu, keeps the tree in step with the disk and
 * handles multi-selection. All of this works over shared state: `_treeRoot`, the `_selectedItems`
 * set, the keyboard-current `_currentItem`, the range anchor `_lastClickedItem`, and the press
 * state (`_pressedItem`, `_dragStart`, `_deferredSingleSelect`) carried from mouse-down to
 * mouse-up. After any change on disk, `FixupTreeStructure` synchronizes a folder and then
 * `PurgeSelectionState` drops selection references to nodes that are no longer attached under the
 * root. Selection set from code raises `_selectingFromCode`, so `OnTreeSelectionChanged` does not
 * treat it as a user action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Content;
using VelviLin.Content.Cgxml;
using VelviLin.Core.FileTree;
using VelviLin.Helpers;
using MahApps.Metro.Controls;

namespace VelviLin
{
    public partial class MainWindow : MetroWindow
    {
        // ── Renaming ────────────────────────────────────────────

        private void OnRenameTextBoxChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is queued on the dispatcher at Input priority instead of being taken inside
            // the change notification. Because of that delay, `FocusRenameTextBox` checks its
            // conditions again when it runs.
            if (sender is TextBox { IsVisible: true } tb)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () => FocusRenameTextBox(tb));
        }

        private static void FocusRenameTextBox(TextBox tb)
        {
            // Between queueing and running, the box may have been hidden or the rename ended, so
            // both conditions are tested again here.
            if (tb is not { IsVisible: true, DataContext: FileTreeItem { IsRenaming: true } item })
                return;

            // Clears any error left from an earlier rename attempt before editing starts.
            SetRenameError(tb, null);
            tb.Focus();

            if (!item.IsDirectory)
            {
                // For files only the part before the extension is selected, so typing keeps the
                // extension. For example, "plan.dxf" gives length 4 and selects "plan". The length
                // comes from `RenameText`, not from the name on disk.
                var nameLen = Path.GetFileNameWithoutExtension(item.RenameText).Length;
                tb.Select(0, nameLen);
                return;
            }

            // Folders have no extension to protect, so the whole name is selected.
            tb.SelectAll();
        }

        // ── Create folder ──────────────────────────────────────

        private void CreateFolder()
        {
            // With no tree loaded there is no folder to create into.
            if (_treeRoot == null)
                return;

            var parent = GetContextMenuTargetFolder();
            // A null path means the service created nothing, and the method stops without a
            // message.
            var path = _fileTreeService.CreateFolder(parent.FullPath, Strings.NewFolderName);
            if (path == null)
                return;

            // The parent is expanded and synchronized first so the new folder's node exists;
            // `FindItemByPath` only walks nodes that are already built.
            parent.IsExpanded = true;
            FixupTreeStructure(parent);

            var created = FindItemByPath(path);
            if (created == null)
                return;

            // The new folder becomes the only selection and goes straight into rename mode, so the
            // user names it at once.
            SelectSingle(created);
            RenameItem();
        }

        // ── Copy directory path to clipboard ─────────────────

        private void CopyPaths()
        {
            // `GetSelectedOrCurrent` keeps only selected items that are attached and visible, in
            // on-screen order.
            var paths = GetSelectedOrCurrent()
                .Select(item => item.FullPath)
                .ToList();

            // Falls back to the current item when no visible selection remains, for example when
            // the selected items sit inside a collapsed folder.
            if (paths.Count == 0 && _currentItem != null)
                paths.Add(_currentItem.FullPath);

            if (paths.Count == 0)
                return;

            try
            {
                // Paths are written one per line. The status shows the path itself for one item
                // and only a count for several.
                Clipboard.SetText(string.Join(Environment.NewLine, paths));
                var feedback = paths.Count == 1
                    ? Strings.PathCopied + paths[0]
                    : $"{paths.Count}{Strings.PathsCopied}";
                MessageManager.SendStatus(feedback, Brushes.Green);
            }
            catch (ExternalException) // clipboard occupied by another process
            {
                MessageManager.SendStatus(Strings.ClipboardBusy, Brushes.Orange);
            }
        }

        // ── Show in Explorer ────────────────────────────────

        private static void ShowInExplorer(FileTreeItem item)
        {
            try
            {
                // Folders are opened directly; files open their parent folder with the file
                // highlighted through `/select`. Paths are quoted so that spaces survive.
                if (item.IsDirectory)
                    Process.Start("explorer.exe", "\"" + item.FullPath + "\"");
                else
                    Process.Start("explorer.exe", "/select,\"" + item.FullPath + "\"");
            }
            catch (Exception ex)
            {
                // Launch failures only reach the status bar; nothing is rethrown.
                MessageManager.SendStatus(Strings.ExplorerError + ex.Message, Brushes.Red);
            }
        }

        private static void OpenFile(string fullPath)
        {
            try
            {
                // `UseShellExecute` lets Windows open the file with its associated program, which
                // a direct process start of a document path would not do.
                Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus(Strings.OpenFileError + Path.GetFileName(fullPath) + Strings.Colon + ex.Message, Brushes.Red);
            }
        }

        /// <summary>
        /// Files that pass this test get the two editor entries in the context menu instead of the
        /// plain shell open.
        /// </summary>
        private static bool IsEditableFile(string fullPath) =>
            fullPath.EndsWith(Strings.Extdsend, StringComparison.OrdinalIgnoreCase)
            || GazdaDxf.EsteDesen(fullPath)
            || GazdaCgxml.EsteCgxml(fullPath);

        private void FocusCurrentItem()
        {
            // The current item is reselected only while it is still attached under the root, so a
            // node dropped by a sync is not brought back.
            if (_currentItem != null && IsItemInsideRoot(_currentItem))
                SelectFileTreeItem(_currentItem, true);
        }


        /// <summary>
        /// Each pair holds a display name and the string returned by a `DesenTemplates` method,
        /// which `BlankDrawingTemplates` compares against file paths. The list is empty when no
        /// district is open or no district path is configured.
        /// </summary>
        private List<(string name, string template)> QueryDrawingTemplates()
        {
            var list = new List<(string name, string template)>();

            if (!_districtOpen || string.IsNullOrEmpty(ConfigLoader.Config.districtPath))
                return list;

            // Each template function is called while the list is being built, so the values
            // reflect the configuration at that moment.
            void Add(Func<string> template, string name)
            {
                list.Add((name, template()));
            }

            Add(DesenTemplates.Plansa_A, Strings.ActPlansaA);
            Add(DesenTemplates.Plansa_A_Alba, Strings.PlansaA);
            Add(DesenTemplates.Plansa_A3, Strings.ActPlansaA3);
            Add(DesenTemplates.Plansa_A3_Alba, Strings.PlansaA3);
            Add(DesenTemplates.Plansa_A4, Strings.ActPlansaA4);
            Add(DesenTemplates.Plansa_A4_Alba, Strings.PlansaA4);
            Add(DesenTemplates.Plansa_Extra, Strings.PlansaExtra);

            return list;
        }

        private List<(string name, string template)> BlankDrawingTemplates(IEnumerable<string> existingNames)
        {
            // The paths are enumerated once into a list because they are searched once per
            // template. `List.Contains` compares strings exactly and case-sensitively.
            var existing = existingNames.ToList();
            // Keeps only templates whose file is among the given paths; an empty
            // result means the caller shows no prompt.
            return QueryDrawingTemplates()
                .Where(entry => existing.Contains(entry.template))
                .ToList();
        }

        /// <summary>
        /// The prompt is assembled from fragments: the names (shortened by `JoinNames`), the
        /// singular or plural subject and verb chosen from `files.Count`, and the caller's noun in
        /// the middle.
        /// </summary>
        private static string BuildDeletePrompt(List<(string name, string template)> files, string noun)
        {
            return Strings.DoYouWantToDelete + JoinNames(files.Select(f => f.name)) + Strings.Interrogation
                   + (files.Count == 1 ? Strings.DeleteSubjectOne : Strings.DeleteSubjectMany) + Strings.DeletePromptIn + noun
                   + Strings.PointNamedName + (files.Count == 1 ? Strings.DeleteVerbOne : Strings.DeleteVerbMany) + Strings.ArePointNamedNames;
        }

        /// <summary>
        /// Returns true without any dialog when none of the given paths is a template file.
        /// Otherwise the answer is Yes only if the user picks Yes, and the default button is No.
        /// </summary>
        private bool ConfirmDeleteIfExists(IEnumerable<string> pathsOnDisk, string noun)
        {
            var files = BlankDrawingTemplates(pathsOnDisk);
            if (files.Count == 0)
                return true;

            return MessageBox.Show(
                       this,
                       BuildDeletePrompt(files, noun) + Strings.DeleteOriginal,
                       Strings.DeleteTitle,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Warning,
                       MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// 1 gives `FileCountOne`; 5 gives "5" followed by `FileCountPlural`.
        /// </summary>
        private static string FileCountLabel(int count) =>
            count == 1 ? Strings.FileCountOne : $"{count}{Strings.FileCountPlural}";

        /// <summary>
        /// Up to four names are listed in full. Longer lists show three names, then the suffix and
        /// the remaining count; for example, 7 names show three plus a count of 4.
        /// </summary>
        private static string JoinNames(IEnumerable<string> names)
        {
            var list = names.ToList();
            if (list.Count <= 4)
                return string.Join(Strings.CommaSeparator, list);

            return string.Join(Strings.CommaSeparator, list.Take(3)) + Strings.MoreFilesSuffix + (list.Count - 3);
        }

        private void OnTreeContextMenuOpened(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // The menu content is rebuilt on every opening. When there is no tree or no menu,
            // marking the event handled stops the menu from appearing.
            if (_treeRoot == null || treeDistrict.ContextMenu is not { } menu)
            {
                e.Handled = true; // no ContextMenu → do not open
                return;
            }

            // A rename in progress is ended first, so menu commands see the tree rather than a
            // half-edited name.
            if (_renamingItem != null)
                EndRename(_renamingItem, false);

            // Old entries are cleared so the enabled states always match the selection at the
            // moment of opening.
            menu.Items.Clear();
            var selected = GetSelectedOrCurrent();
            var singleTarget = selected.Count == 1 ? selected[0] : null;
            // If any selected item fails `IsRenameDeleteEligible`, Copy and Rename are disabled
            // for the whole selection.
            bool anyProtected = selected.Any(item => !IsRenameDeleteEligible(item));
            int selectedFileCount = selected.Count(item => !item.IsDirectory);

            // 0 ─ Open file
            if (singleTarget is { IsDirectory: false })
            {
                var fileTarget = singleTarget;
                // Editable files get two entries, one opening read-only and one in the editor; any
                // other file gets a single shell open.
                if (IsEditableFile(fileTarget.FullPath))
                {
                    menu.Items.AddWithIcon(Strings.Open, Strings.OpenSubtitle, true,
                        () => OpenActEditor(fileTarget, edit: false));
                    menu.Items.AddWithIcon(Strings.OpenInActEditor, null, true,
                        () => OpenActEditor(fileTarget, edit: true));
                }
                else
                {
                    menu.Items.AddWithIcon(Strings.Open, Strings.OpenSubtitle, true,
                        () => OpenFile(fileTarget.FullPath));
                }

                menu.Items.AddSeparator();
            }

            // 1 ─ New folder
            menu.Items.AddWithIcon(Strings.NewFolder, Strings.NewFolderShortcut, true, CreateFolder);
            menu.Items.AddSeparator();

            // 2 ─ Copy / Paste
            menu.Items.AddWithIcon(Strings.Copy, Strings.CopyShortcut, selected.Count > 0 && !anyProtected, Copy);
            // Unlike Copy, Paste is enabled for any non-empty selection, including protected
            // items.
            menu.Items.AddWithIcon(Strings.Paste, Strings.PasteShortcut, selected.Count > 0, Paste);
            menu.Items.AddWithIcon(Strings.Delete, Strings.DeleteShortcut, CanDeleteSelection(), () => Delete());
            menu.Items.AddSeparator();

            // "Rename" only for a single file or folder — not with multiple selection
            menu.Items.AddWithIcon(Strings.Rename, Strings.RenameSubtitle,
                singleTarget != null && !anyProtected, RenameItem);

            // Folders are not counted, so Merge appears only when at least two files are selected.
            if (selectedFileCount >= 2)
                menu.Items.AddWithIcon(Strings.MergeFiles, null, true, MergeFiles);

            // ── Additional destinations ──────────────────────────────────────
            menu.Items.AddSeparator();

            menu.Items.AddWithIcon(Strings.CopyFullPath, Strings.CopyFullPathSubtitle, true, CopyPaths);

            // The target is the single selected item, or the root when nothing is selected. With
            // several items selected it is null, and the entry is disabled.
            var explorerTarget = singleTarget ?? (selected.Count == 0 ? _treeRoot : null);
            menu.Items.AddWithIcon(Strings.ShowInExplorer, null, explorerTarget != null,
                () => ShowInExplorer(explorerTarget));
            menu.Items.AddSeparator();

            // 4 ─ Refresh tree
            menu.Items.AddWithIcon(Strings.RefreshHeader, Strings.RefreshSubtitle, true, RefreshFileTree);
        }

        private void SelectFolderInTree(string folderPath)
        {
            // Choosing the folder that is already the root only resynchronizes it, which keeps
            // expansion and selection.
            if (_treeRoot != null && SamePath(_treeRoot.FullPath, folderPath))
            {
                FixupTreeStructure(_treeRoot);
                return;
            }

            // A new root makes every old node obsolete, so selection, anchor and current item are
            // all reset.
            ClearMultiSelection();
            _lastClickedItem = null;
            _currentItem = null;

            // The root is wrapped in a one-element collection so it shows as the single top node
            // of the TreeView.
            _treeRoot = FileTreeService.BuildTree(folderPath);
            _treeRoot.IsExpanded = true;
            treeDistrict.ItemsSource = new ObservableCollection<FileTreeItem> { _treeRoot };
        }

        public void RefreshFileTree()
        {
            if (_treeRoot != null)
                FixupTreeStructure(_treeRoot);
        }

        private void OnRefreshExecuted(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshFileTree();
            RefreshCgxmlList();
        }

        /// <summary>
        /// Synchronizing comes first because it may detach nodes, and the purge that follows checks
        /// attachment.
        /// </summary>
        private void FixupTreeStructure(FileTreeItem? folderInTree)
        {
            if (folderInTree == null || _treeRoot == null)
                return;

            FileTreeService.Synchronize(folderInTree);
            PurgeSelectionState();
        }

        private void RefreshParentFolder(string path)
        {
            // The trailing separator is trimmed first so that "C:\a\b\" yields "C:\a" rather than
            // "C:\a\b". A drive root yields null, and then nothing is refreshed.
            var parentPath = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(path));
            if (parentPath != null)
            {
                // `FindTreeItem` may return the nearest built ancestor instead of the exact
                // folder; that ancestor is synchronized instead.
                var parentFolder = FindTreeItem(parentPath);
                if (parentFolder != null)
                    FixupTreeStructure(parentFolder);
            }
        }

        /// <summary>
        /// Both paths are made absolute, trimmed of trailing separators and compared ignoring case,
        /// so "C:\A\" equals "c:\a".
        /// </summary>
        private static bool SamePath(string first, string second) =>
            string.Equals(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(first)),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(second)),
                StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Each item maps to itself if it is a folder, otherwise to its parent. If exactly one
        /// distinct folder results it is returned; otherwise the root is returned. For example, two
        /// files in one folder give that folder, while items from two folders, or no items, give
        /// the root.
        /// </summary>
        private FileTreeItem GetCommonFolder(IEnumerable<FileTreeItem> items)
        {
            var folders = items
                .Select(item => item.IsDirectory ? item : item.Parent)
                .Where(folder => folder != null)
                .Distinct()
                .ToList();

            return folders.Count == 1 ? folders[0] : _treeRoot;
        }

        /// <summary>
        /// Turns `FindTreeItem`'s nearest-ancestor result into an exact lookup: the method returns
        /// null unless the node's path is the requested one.
        /// </summary>
        private FileTreeItem? FindItemByPath(string fullPath)
        {
            var item = FindTreeItem(fullPath);
            return item != null && SamePath(item.FullPath, fullPath) ? item : null;
        }

        /// <summary>
        /// Walks down from the root through the already built nodes toward the given path
        /// and returns the deepest node reached.
        /// </summary>
        private FileTreeItem? FindTreeItem(string fullPath)
        {
            // Paths outside the root give null instead of the root.
            if (_treeRoot == null || !FileTreeService.IsSameOrInside(fullPath, _treeRoot.FullPath))
                return null;

            var node = _treeRoot;
            // Each step descends into the built folder child that contains the target. For
            // example, with root C:\d, target C:\d\a\b and only "a" built, the walk stops at "a".
            while (!SamePath(node.FullPath, fullPath))
            {
                var child = node.Children.FirstOrDefault(c => c.IsDirectory && FileTreeService.IsSameOrInside(fullPath, c.FullPath));
                if (child == null)
                    break;
                node = child;
            }

            return node;
        }

        /// <summary>
        /// A node counts as attached only if every link up to the root is still in its parent's
        /// `Children`. A node removed by a sync, or a chain ending without reaching the root, gives
        /// false.
        /// </summary>
        private bool IsItemInsideRoot(FileTreeItem item)
        {
            for (var node = item; node != null; node = node.Parent)
            {
                if (ReferenceEquals(node, _treeRoot))
                    return true;

                if (node.Parent == null || !node.Parent.Children.Contains(node))
                    return false;
            }

            return false;
        }

        // ── Selection (multi + single) ──────────────────────────

        private List<FileTreeItem> GetVisibleItems()
        {
            // The walk is pre-order and skips the children of collapsed folders, which matches the
            // on-screen top-to-bottom order used for range selection and sorting.
            var list = new List<FileTreeItem>();
            if (_treeRoot != null)
                CollectVisibleTreeItems(_treeRoot);
            return list;

            void CollectVisibleTreeItems(FileTreeItem node)
            {
                list.Add(node);
                if (!node.IsExpanded)
                    return;

                foreach (var child in node.Children)
                    CollectVisibleTreeItems(child);
            }
        }

        /// <summary>
        /// Flags are reset before the set is emptied so that no item keeps its highlight.
        /// </summary>
        private void ClearMultiSelection()
        {
            foreach (var item in _selectedItems)
                item.IsMultiSelected = false;

            _selectedItems.Clear();
        }

        /// <summary>
        /// Besides replacing the selection, this moves the range anchor to the item.
        /// </summary>
        private void SelectSingle(FileTreeItem item)
        {
            ClearMultiSelection();
            item.IsMultiSelected = true;
            _selectedItems.Add(item);
            _lastClickedItem = item;
        }

        /// <summary>
        /// Ctrl-click toggles the item. The anchor moves to it even when the click removes it from
        /// the selection.
        /// </summary>
        private void AddToSelection(FileTreeItem item)
        {
            if (_selectedItems.Contains(item))
            {
                item.IsMultiSelected = false;
                _selectedItems.Remove(item);
            }
            else
            {
                item.IsMultiSelected = true;
                _selectedItems.Add(item);
            }

            _lastClickedItem = item;
        }

        /// <remarks>Anchored on the selection's last anchor (<c>_lastClickedItem</c>), not selection focus.</remarks>
        private void SelectRange(FileTreeItem item)
        {
            // The range uses positions in the visible list, and the anchor does not move, so
            // repeated Shift-clicks resize from the same point. With the anchor at index 2, a
            // target at 5 selects 2..5, and a target at 0 selects 0..2.
            var visible = GetVisibleItems();
            var anchorIndex = _lastClickedItem != null ? visible.IndexOf(_lastClickedItem) : -1;
            var targetIndex = visible.IndexOf(item);

            // If the anchor is missing or hidden in a collapsed folder, the click behaves as a
            // plain single select.
            if (anchorIndex < 0 || targetIndex < 0)
            {
                SelectSingle(item);
                return;
            }

            ClearMultiSelection();
            for (var i = Math.Min(anchorIndex, targetIndex); i <= Math.Max(anchorIndex, targetIndex); i++)
            {
                visible[i].IsMultiSelected = true;
                _selectedItems.Add(visible[i]);
            }
        }

        /// <summary>
        /// The anchor becomes the first given item, or null when the list is empty.
        /// </summary>
        private void ReplaceSelection(IReadOnlyList<FileTreeItem> items)
        {
            ClearMultiSelection();
            foreach (var item in items)
            {
                item.IsMultiSelected = true;
                _selectedItems.Add(item);
            }

            _lastClickedItem = items.FirstOrDefault();
        }

        /// <summary>Keeps selection/current coherent after moves or renames.</summary>
        private void PurgeSelectionState()
        {
            // The stale items are copied to a list first because removing from `_selectedItems`
            // while enumerating it would throw.
            foreach (var stale in _selectedItems.Where(item => !IsItemInsideRoot(item)).ToList())
            {
                stale.IsMultiSelected = false;
                _selectedItems.Remove(stale);
            }

            if (_lastClickedItem != null && !IsItemInsideRoot(_lastClickedItem))
                _lastClickedItem = null;

            // Clearing through `SetCurrentFromCode` also resets the old item's `IsSelected` flag.
            if (_currentItem != null && !IsItemInsideRoot(_currentItem))
                SetCurrentFromCode(null);
        }

        private List<FileTreeItem> GetSelectedOrCurrent()
        {
            // Selected items inside collapsed folders are left out, and the rest are sorted by
            // on-screen position.
            var selected = _selectedItems.Where(IsItemInsideRoot).ToList();
            var visible = GetVisibleItems();

            return selected
                .Where(visible.Contains)
                .OrderBy(visible.IndexOf)
                .ToList();
        }

        // ── Sincronizare selecție (click ↔ cod) ────────────────

        private void SetCurrentFromCode(FileTreeItem item, TreeViewItem viewContainer = null)
        {
            // The flag makes `OnTreeSelectionChanged` ignore the `IsSelected` changes made here.
            // The finally block lowers it even if focusing throws.
            _selectingFromCode = true;
            try
            {
                if (_currentItem != null && !ReferenceEquals(_currentItem, item))
                    _currentItem.IsSelected = false;

                _currentItem = item;
                if (item != null)
                    item.IsSelected = true;

                // Keyboard focus moves only when a container is passed in.
                if (viewContainer is not { } container)
                    return;

                container.Focus();
            }
            finally
            {
                _selectingFromCode = false;
            }
        }

        private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignores changes raised from code, values that are not tree items, and reselection of
            // the current item.
            if (_selectingFromCode || e.NewValue is not FileTreeItem item || ReferenceEquals(item, _currentItem))
                return;

            if (_currentItem != null)
                _currentItem.IsSelected = false;

            _currentItem = item;

            // This path also covers keyboard navigation. Shift extends a range, plain movement
            // selects the item alone, and Ctrl leaves the multi-selection unchanged.
            var modifiers = Keyboard.Modifiers;
            if (modifiers.HasFlag(ModifierKeys.Shift))
                SelectRange(item);
            else if (!modifiers.HasFlag(ModifierKeys.Control))
                SelectSingle(item);
        }

        /// <summary>
        /// Builds the TreeViewItem containers along the item's path (each expansion
        /// lazily creates its children), brings it into view and optionally focuses it.
        /// </summary>
        private void SelectFileTreeItem(FileTreeItem item, bool focus)
        {
            // The chain is built root first; its last element is the item itself.
            var ancestors = new List<FileTreeItem>();
            for (FileTreeItem node = item; node != null; node = node.Parent)
                ancestors.Insert(0, node);

            // Expand the ancestors so each next container gets created (lazy at expansion).
            foreach (var ancestor in ancestors.Take(ancestors.Count - 1))
                ancestor.IsExpanded = true;

            // Containers are resolved level by level starting at the TreeView. The walk stops at
            // the first level where none can be produced.
            ItemsControl holder = treeDistrict;
            TreeViewItem container = null;
            foreach (var node in ancestors)
            {
                container = GetOrCreateTreeViewItemContainer(holder, node);
                if (container == null)
                    break;
                holder = container;
            }

            // Scrolling and focus happen only when the final container really belongs to the item;
            // otherwise the item just becomes current.
            if (container != null && ReferenceEquals(GetTreeItem(container), item))
            {
                container.BringIntoView();
                SetCurrentFromCode(item, focus ? container : null);
            }
            else
            {
                SetCurrentFromCode(item);
            }
        }

        /// <summary>
        /// The container is created lazily by ItemContainerGenerator; after programmatic expansion,
        /// measure/arrange creates it asynchronously — UpdateLayout forces it to be created now.
        /// </summary>
        private static TreeViewItem GetOrCreateTreeViewItemContainer(ItemsControl parent, object item)
        {
            // Fast path when the container already exists.
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                return container;

            // Template and layout are forced so the generator creates containers now. For
            // virtualized panels the index is also scrolled into view and layout runs again.
            parent.ApplyTemplate();
            parent.UpdateLayout();
            var index = parent.Items.IndexOf(item);
            if (index >= 0 && FindDescendant<VirtualizingStackPanel>(parent) is { } panel)
            {
                panel.BringIndexIntoViewPublic(index); // virtualized items need explicit bring-into-view
                parent.UpdateLayout();
            }

            return parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
        }

        /// <summary>
        /// Depth-first search of the visual tree; returns the first match or null.
        /// </summary>
        private static T FindDescendant<T>(DependencyObject parent) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                    return match;

                if (FindDescendant<T>(child) is { } deep)
                    return deep;
            }

            return null;
        }

        // ── Alegere la mouse (click, Ctrl, Shift, right-click) ──

        private static FileTreeItem GetTreeItem(TreeViewItem container)
            => container?.DataContext as FileTreeItem;

        /// <summary>
        /// Climbs the visual tree, and the logical tree for non-visual elements such as text runs,
        /// and returns the nearest enclosing `TreeViewItem`.
        /// </summary>
        private static TreeViewItem FindAncestorTreeViewItem(object source)
        {
            for (var node = source as DependencyObject; node != null;
                 node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
            {
                if (node is TreeViewItem tvi)
                    return tvi;
            }
            return null;
        }

        /// <summary>
        /// Click gets routed to the expander → its own toggle.
        /// </summary>
        private static bool IsOriginInsideToggle(MouseButtonEventArgs e)
        {
            // The walk stops at the first `TreeViewItem`, so a toggle belonging to an outer item
            // does not count.
            for (var node = e.OriginalSource as DependencyObject; node != null;
                 node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
            {
                if (node is System.Windows.Controls.Primitives.ToggleButton)
                    return true;

                if (node is TreeViewItem)
                    break;
            }
            return false;
        }

        /// <summary>
        /// Unlike the toggle check, this walk does not stop at a `TreeViewItem`, so any `ScrollBar`
        /// among the ancestors counts.
        /// </summary>
        private static bool IsOriginInsideScrollBar(object source)
        {
            for (var node = source as DependencyObject; node != null;
                 node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
            {
                if (node is System.Windows.Controls.Primitives.ScrollBar)
                    return true;
            }
            return false;
        }

        private void OnItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeViewItem container)
                return;

            // If the click is inside a child container, that child handles it (no double processing).
            if (!ReferenceEquals(FindAncestorTreeViewItem(e.OriginalSource), container))
                return;

            // Press state is recorded only for clicks whose nearest item is this container.
            var item = GetTreeItem(container);
            if (item is null)
                return;

            // Clicks inside an item being renamed are left to its text box.
            if (item.IsRenaming)
                return;

            // Expander clicks are not handled here, so the toggle still works.
            if (IsOriginInsideToggle(e))
                return;

            var modifiers = Keyboard.Modifiers;

            // Leftover state from any earlier press is cleared before this press is interpreted.
            _deferredSingleSelect = false;
            _pressedItem = null;
            _dragStart = null;

            // Double-click → expand folder or open file
            if (e.ClickCount == 2 && modifiers == ModifierKeys.None)
            {
                // A double-click without modifiers toggles a folder, or calls
                // `FileTreeItemDoubleClick` with true for a file, and selection is not changed.
                if (item.IsDirectory)
                    item.IsExpanded = !item.IsExpanded;
                else
                    FileTreeItemDoubleClick(item, true);

                e.Handled = true;
                return;
            }

            // Ctrl toggles and Shift selects a range. A plain press on an item that belongs to a
            // multi-selection is deferred to mouse-up, so the group stays selected while the
            // button is held. Any other press selects the item alone.
            if (modifiers.HasFlag(ModifierKeys.Control))
                AddToSelection(item);
            else if (modifiers.HasFlag(ModifierKeys.Shift))
                SelectRange(item);
            else if (_selectedItems.Contains(item) && _selectedItems.Count > 1)
                _deferredSingleSelect = true;
            else
                SelectSingle(item);

            // The clicked item always becomes current and focused, whatever happened to the
            // selection.
            SetCurrentFromCode(item, container);

            _pressedItem = item;
            _dragStart = e.GetPosition(treeDistrict);
            // Handling the event stops the TreeView's own click selection from overriding the
            // logic above.
            e.Handled = true;
        }

        private void OnItemPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeViewItem container)
                return;

            if (!ReferenceEquals(FindAncestorTreeViewItem(e.OriginalSource), container))
                return;

            var item = GetTreeItem(container);
            // Counts as a click only if the button is released on the same item it was pressed on.
            var press = item != null && ReferenceEquals(item, _pressedItem);

            _pressedItem = null;
            _dragStart = null;

            // A release elsewhere, during a rename or with modifiers held cancels the deferred
            // single select.
            if (!press || item.IsRenaming || Keyboard.Modifiers != ModifierKeys.None)
            {
                _deferredSingleSelect = false;
                return;
            }

            // Click simplu pe un element dintr-o selecție multiplă → rămâne doar acel element la eliberare
            if (_deferredSingleSelect)
            {
                _deferredSingleSelect = false;
                SelectSingle(item);
            }

            // A plain click release on a file also calls `FileTreeItemDoubleClick`, here with
            // false.
            if (!item.IsDirectory)
                FileTreeItemDoubleClick(item, false);
        }

        private void OnItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeViewItem container)
                return;

            if (!ReferenceEquals(FindAncestorTreeViewItem(e.OriginalSource), container))
                return;

            // Ignored during a rename, so the text box keeps its own context behavior.
            var item = GetTreeItem(container);
            if (item is null || item.IsRenaming)
                return;

            // Clic dreapta în afara selecției curente → selectare doar aceluia element
            if (!_selectedItems.Contains(item))
                SelectSingle(item);

            // A right-click inside the current selection keeps it, so the context menu acts on the
            // whole group.
            SetCurrentFromCode(item, container);
            // Handled so the TreeView does not change the selection itself.
            e.Handled = true;
        }
    }
}
