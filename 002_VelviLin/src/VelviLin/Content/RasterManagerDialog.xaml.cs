/*
 * Lets the user edit the raster group list held by a RasterLayerService before it is applied. The
 * dialog copies the service's groups into observable row objects, and all later work changes only
 * those rows: adding files checked for a world file, removing groups or tiles, resetting
 * visibility and opacity, editing tile placement and reordering by drag and drop. Save builds
 * fresh RasterGroup and RasterTile objects from the rows in their current order and passes them to
 * ApplyGroups. Cancel closes without calling the service, so the row edits are dropped.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core.DxfEditor.Raster;
using Microsoft.Win32;

namespace VelviLin.Content;

public partial class RasterManagerDialog : Window
{
    /// <summary>
    /// Read for the initial groups, file errors, cached sources and persisted values, and written
    /// only once, by OnSave.
    /// </summary>
    private readonly RasterLayerService _service;
    /// <summary>
    /// Working copy bound to the group list; its order is the order that gets saved.
    /// </summary>
    private readonly ObservableCollection<RasterGroupRow> _rows = new();

    public RasterManagerDialog(RasterLayerService service)
    {
        InitializeComponent();
        _service = service;
        itemsGroups.ItemsSource = _rows;
        // Subscribed before LoadRows so that each Clear and Add while loading, and each later add
        // or remove of a group, updates the empty-list text. Adding or removing tiles does not
        // raise this event.
        _rows.CollectionChanged += (_, _) => RefreshEmptyState();
        LoadRows();
        RefreshScopeText();
        RefreshEmptyState();
    }

    /// <summary>
    /// Rebuilds every row from the service. The visibility and opacity shown come from
    /// EffectiveVisible and EffectiveOpacity, not straight from the group fields.
    /// </summary>
    private void LoadRows()
    {
        _rows.Clear();
        foreach (RasterGroup group in _service.Groups)
        {
            RasterGroupRow row = new()
            {
                Id = group.Id,
                Name = group.Name,
                Visible = _service.EffectiveVisible(group),
                Opacity = _service.EffectiveOpacity(group),
            };
            foreach (RasterTile tile in group.Tiles)
            {
                // Each tile row holds its owning group row, which removal and same-group
                // reordering depend on, plus any load error the service has recorded for that
                // path.
                row.Tiles.Add(new RasterTileRow(tile.Path, row, _service.GetFileError(tile.Path))
                {
                    Visible = tile.Visible,
                    Rotation = tile.Rotation,
                    Crop = tile.Crop,
                    Skew = tile.Skew,
                });
            }
            _rows.Add(row);
        }
    }

    private void RefreshScopeText()
    {
        // Shows the reset-district button only while a district scope is active.
        if (RasterConfigStore.HasDistrict)
        {
            txtScope.Text = "Scop districtual: " + RasterConfigStore.DistrictName + ".";
            btnResetDistrict.Visibility = Visibility.Visible;
        }
        else
        {
            txtScope.Text = "Scop: configurare implicită (toate planurile).";
            btnResetDistrict.Visibility = Visibility.Collapsed;
        }
    }

    private void RefreshEmptyState()
    {
        txtEmpty.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // ------------------------------------------------------------- Adăugare

    private void OnAddGroupFromFiles(object sender, RoutedEventArgs e)
    {
        string[]? files = PickFiles("Selectează planurile vectoriale (DXF/DWG) și/sau rasterele georeferite (GeoTIFF/JPG cu world file) de adăugat — DWG/DXF cad automat ca plan georeferit");
        if (files is null)
        {
            return;
        }

        // A selection with no acceptable files creates no group, which also guarantees
        // SuggestGroupName a non-empty list.
        List<string> accepted = FilterAcceptedFiles(files, out List<string> rejected);
        if (accepted.Count == 0)
        {
            ReportRejected(rejected, "Niciunul dintre fișierele selectate nu are format acceptat (DWG/DXF de cale ferată georeferit sau raster georeferit).");
            return;
        }

        RasterGroupRow group = new()
        {
            Name = SuggestGroupName(accepted),
            Visible = true,
            Opacity = 1.0,
        };
        foreach (string path in accepted)
        {
            // New tiles start with no file error, because FilterAcceptedFiles has already checked
            // their world files.
            group.Tiles.Add(new RasterTileRow(path, group, null));
        }
        _rows.Add(group);
        txtHint.Text = $"S-au adăugat {accepted.Count} fișiere într-un grup nou. Poziționarea fină (rotire, tăiere) o faceți din pagina „Poziționare”.";
        // Passing a null headline means the warning appears only if some files were rejected.
        ReportRejected(rejected, null);
    }

    private void OnAddFilesToGroup(object sender, RoutedEventArgs e)
    {
        // Sender's DataContext is the group row of the button that was clicked; any other context
        // is ignored.
        if ((sender as FrameworkElement)?.DataContext is not RasterGroupRow group)
        {
            return;
        }

        string[]? files = PickFiles($"Fișiere de adăugat în grupul „{group.Name}” — DWG/DXF (cad automat georeferit) sau raster cu world file");
        if (files is null)
        {
            return;
        }

        List<string> accepted = FilterAcceptedFiles(files, out List<string> rejected);
        int added = 0;
        foreach (string path in accepted)
        {
            // Case-insensitive path match, so a file already in the group is skipped. Because each
            // added tile joins group.Tiles straight away, a path picked twice in one selection is
            // also added only once.
            if (group.Tiles.Any(t => string.Equals(t.Path, path, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            group.Tiles.Add(new RasterTileRow(path, group, null));
            added++;
        }
        txtHint.Text = added > 0
            ? $"S-au adăugat {added} fișiere în grupul „{group.Name}”. Poziționarea fină (rotire, tăiere) o faceți din pagina „Poziționare”."
            : "Niciun fișier nou adăugat (posibil duplicate sau format neacceptat).";
        ReportRejected(rejected, null);
    }

    private void OnRemoveTile(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not RasterTileRow tile)
        {
            return;
        }
        tile.Owner.Tiles.Remove(tile);
    }

    private void OnRemoveGroup(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not RasterGroupRow group)
        {
            return;
        }
        _rows.Remove(group);
        txtHint.Text = $"Grupul „{group.Name}” a fost eliminat.";
    }

    private void OnResetGroupEdits(object sender, RoutedEventArgs e)
    {
        // Lookup of the service's current groups by Id with ordinal matching; rows added in this
        // session have no match and are left untouched.
        Dictionary<string, RasterGroup> current = _service.Groups.ToDictionary(g => g.Id, StringComparer.Ordinal);
        int changed = 0;
        foreach (RasterGroupRow row in _rows)
        {
            if (!current.TryGetValue(row.Id, out RasterGroup? persisted))
            {
                continue;
            }
            // The row's opacity is compared with the clamped persisted value within 1e-6, so tiny
            // floating-point differences do not count as an edit. Tile lists and tile settings are
            // not reset here.
            double persistedOpacity = RasterConfigStore.ClampOpacity(persisted.Opacity);
            if (row.Visible != persisted.Visible || !(Math.Abs(row.Opacity - persistedOpacity) < 0.000001))
            {
                row.Visible = persisted.Visible;
                row.Opacity = persistedOpacity;
                changed++;
            }
        }
        txtHint.Text = changed > 0
            ? $"{changed} grupuri au fost readuse la vizibilitatea și opacitatea din configurarea curentă."
            : "Nu există modificări de ne-salvat.";
    }

    private void OnTileSettings(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not RasterTileRow tile)
        {
            return;
        }

        // Prefers the source the service already has open, and opens the file directly only when
        // the service has none for this path.
        RasterSource? source = _service.GetSource(tile.Path);
        if (source is null)
        {
            string? openError;
            source = RasterSource.TryOpen(tile.Path, null, out openError);
            if (source is null)
            {
                MessageBox.Show(
                    "Fișierul nu a putut fi deschis pentru ajustarea poziționării: " + Path.GetFileName(tile.Path) + ".\n" + openError,
                    "Axiom", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        // The editor starts from the row's current crop, rotation and skew, so a second edit
        // builds on the first before Save.
        RasterTileEditorDialog dialog = new(source, tile.Crop, tile.Rotation, tile.Skew) { Owner = this };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // The results are written only to the row; the service sees them only when OnSave runs.
        tile.Crop = dialog.ResultCrop;
        tile.Rotation = dialog.ResultRotation;
        tile.Skew = dialog.ResultSkew;
        txtHint.Text = tile.IsEdited
            ? $"Poziționare aplicată pentru {tile.FileName}: clic-dreapta pe hartă. Pentru a memora permanent, apăsați „Salvează”."
            : $"Poziționarea pentru {tile.FileName} a fost resetată: clic-dreapta pe hartă.";
    }

    // --------------------------------------- Reordonare cu drag & drop

    // DragDrop-ul WPF raportează decalaje mici (câțiva pixeli) la un clic normal;
    // pragul înainte ca manevra să pornească, pentru a diferenția un simplu clic.
    private const string DragFormat = "VelviLin.RasterRow";
    /// <summary>
    /// Row data context captured on mouse down; a drag starts only once the pointer has moved past
    /// the system minimum drag distance.
    /// </summary>
    private object? _dragCandidate;
    private Point _dragStart;
    /// <summary>
    /// Border currently drawn as the drop marker, together with the brush and thickness it had
    /// before, so ClearDropIndicator can restore it.
    /// </summary>
    private Border? _dropIndicator;
    private Brush? _dropOriginalBrush;
    private Thickness _dropOriginalThickness;

    private void OnRowMouseDown(object sender, MouseButtonEventArgs e)
    {
        _dragCandidate = (sender as FrameworkElement)?.DataContext;
        _dragStart = e.GetPosition(null);
    }

    private void OnRowMouseMove(object sender, MouseEventArgs e)
    {
        if (_dragCandidate is null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }
        Point position = e.GetPosition(null);
        if (Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }
        object dragged = _dragCandidate;
        // Cleared before DoDragDrop so mouse moves after the drag ends cannot start a new one
        // until the next mouse down.
        _dragCandidate = null;
        DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DragFormat, dragged), DragDropEffects.Move);
        // DoDragDrop blocks until the drag ends; this call removes the marker even when the drop
        // lands outside any row.
        ClearDropIndicator();
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }
        // For an invalid target the event stays unhandled and no marker is drawn.
        if (!CanDrop(GetDragged(e), border.DataContext))
        {
            return;
        }

        // Pointer in the lower half of the row means insert after it, the upper half means before
        // it. OnDrop repeats the same test, so the marker matches where the item lands.
        bool after = e.GetPosition(border).Y > border.ActualHeight / 2.0;
        ShowDropIndicator(border, after);
        e.Effects = DragDropEffects.Move;
        e.Handled = true;
    }

    private void OnDragLeave(object sender, DragEventArgs e)
    {
        // Only leaving the border that carries the marker clears it; leave events from other
        // borders are ignored.
        if (sender == _dropIndicator)
        {
            ClearDropIndicator();
        }
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        // Marker is removed first so it never stays behind, even when the drop is rejected below.
        ClearDropIndicator();
        if (sender is not Border border)
        {
            return;
        }
        object? dragged = GetDragged(e);
        object? target = border.DataContext;
        if (!CanDrop(dragged, target))
        {
            return;
        }

        bool after = e.GetPosition(border).Y > border.ActualHeight / 2.0;
        if (dragged is RasterGroupRow draggedGroup && target is RasterGroupRow targetGroup)
        {
            MoveItem(_rows, draggedGroup, targetGroup, after);
            txtHint.Text = "S-a reordonat grupul. Apăsați „Salvează” pentru a memora ordinea în districtul selectat.";
        }
        else if (dragged is RasterTileRow draggedTile && target is RasterTileRow targetTile)
        {
            MoveItem(targetTile.Owner.Tiles, draggedTile, targetTile, after);
            txtHint.Text = "S-a reordonat fișierul din grupul curent. Apăsați „Salvează” pentru a memora ordinea în districtul selectat.";
        }
        e.Handled = true;
    }

    private static object? GetDragged(DragEventArgs e)
        => e.Data.GetDataPresent(DragFormat) ? e.Data.GetData(DragFormat) : null;

    /// <summary>
    /// Groups can go only onto other groups, and tiles only onto tiles of the same group; dropping
    /// an item on itself or with no payload is refused.
    /// </summary>
    private static bool CanDrop(object? dragged, object? target)
    {
        if (dragged is null || target is null || ReferenceEquals(dragged, target))
        {
            return false;
        }
        return dragged switch
        {
            RasterGroupRow => target is RasterGroupRow,
            RasterTileRow tile => target is RasterTileRow other && ReferenceEquals(tile.Owner, other.Owner),
            _ => false,
        };
    }

    /// <summary>
    /// Turns "before or after target" into a final index for ObservableCollection.Move. Example
    /// with [A,B,C,D]: drag A (0) after C (2) gives to=3, which is past from, so it becomes 2 and
    /// the list reads [B,C,A,D]. Drag D (3) before B (1) gives to=1 and the list reads [A,D,B,C].
    /// </summary>
    private static void MoveItem<T>(ObservableCollection<T> collection, T dragged, T target, bool after)
    {
        int from = collection.IndexOf(dragged);
        int over = collection.IndexOf(target);
        if (from < 0 || over < 0)
        {
            return;
        }
        // The decrement makes up for the slot freed by taking the item out ahead of the target.
        int to = over + (after ? 1 : 0);
        if (to > from)
        {
            to--;
        }
        // Clamp keeps "after the last item" inside the valid range; when nothing changes, Move is
        // not called at all.
        to = Math.Clamp(to, 0, collection.Count - 1);
        if (to != from)
        {
            collection.Move(from, to);
        }
    }

    private void ShowDropIndicator(Border border, bool after)
    {
        // Saves the original look only when the marker moves to a new border, so repeated DragOver
        // calls on the same row never record the marker's own colors as the original.
        if (!ReferenceEquals(border, _dropIndicator))
        {
            ClearDropIndicator();
            _dropIndicator = border;
            _dropOriginalBrush = border.BorderBrush;
            _dropOriginalThickness = border.BorderThickness;
        }
        border.BorderBrush = (Brush?)TryFindResource("GeoAccentBrush") ?? Brushes.LimeGreen;
        // A thicker bottom edge marks insert-after and a thicker top edge marks insert-before; the
        // brush falls back to LimeGreen if the theme resource is missing.
        border.BorderThickness = after ? new Thickness(1, 0, 1, 2) : new Thickness(1, 2, 1, 0);
    }

    private void ClearDropIndicator()
    {
        if (_dropIndicator is null)
        {
            return;
        }
        _dropIndicator.BorderBrush = _dropOriginalBrush;
        _dropIndicator.BorderThickness = _dropOriginalThickness;
        _dropIndicator = null;
    }

    // ----------------------------------------------------------- Helpers

    // Dialog multi-select dedicat fișierelor-sursă.
    private static string[]? PickFiles(string title)
    {
        OpenFileDialog dialog = new()
        {
            Title = title,
            Filter = "Planuri vectoriale și rastere georeferite|*.dwg;*.dxf;*.tif;*.tiff;*.jpg;*.jpeg|Toate fișierele|*.*",
            Multiselect = true,
        };
        // Returns null when the dialog is cancelled, which every caller treats as "do nothing".
        return dialog.ShowDialog() != true ? null : dialog.FileNames;
    }

    // Acceptă doar fișierele cu extensie admisă și world file valid;
    // celelalte sunt raportate împreună cu motivul respingerii.
    private static List<string> FilterAcceptedFiles(IEnumerable<string> files, out List<string> rejected)
    {
        List<string> accepted = new();
        rejected = new List<string>();
        foreach (string file in files)
        {
            // The picker's formats pass (DWG, DXF and the TIFF/JPG images the loader decodes). Each
            // accepted file also needs a world file that loads.
            string extension = Path.GetExtension(file);
            // Extension check is case-insensitive and runs before any world-file lookup, so
            // unsupported files are never probed on disk.
            if (!new[] { ".dwg", ".dxf", ".tif", ".tiff", ".jpg", ".jpeg" }.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                rejected.Add(Path.GetFileName(file) + " (format neacceptat în sursele de montaj)");
                continue;
            }

            string? worldFile = RasterGeoReference.FindWorldFile(file);
            if (worldFile is null)
            {
                rejected.Add(Path.GetFileName(file) + " (fără world file)");
                continue;
            }
            // A world file that exists but cannot be loaded is rejected separately, and the
            // message names both files.
            if (RasterGeoReference.TryLoad(worldFile) is null)
            {
                rejected.Add(Path.GetFileName(file) + " (world file invalid: " + Path.GetFileName(worldFile) + ")");
                continue;
            }
            accepted.Add(file);
        }
        return accepted;
    }

    /// <summary>
    /// The default headline says world files are missing, but each listed entry carries its own
    /// reason. At most 15 names are shown: with 20 rejections the message lists 15 and ends with a
    /// line noting the other 5.
    /// </summary>
    private static void ReportRejected(List<string> rejected, string? headline)
    {
        if (rejected.Count == 0 && headline is null)
        {
            return;
        }
        string message = headline ?? $"{rejected.Count} fișiere respinse (lipsește world file georeferit):";
        if (rejected.Count > 0)
        {
            List<string> first = rejected.Take(15).ToList();
            message += Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, first);
            if (rejected.Count > first.Count)
            {
                message += $"{Environment.NewLine}… și încă {rejected.Count - first.Count}.";
            }
        }
        MessageBox.Show(message, "Axiom", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private static string SuggestGroupName(List<string> accepted)
    {
        // Callers pass a non-empty list. If every file shares one folder, that folder's name is
        // proposed; a mixed selection or a path with no folder gets the generic name.
        string? folder = Path.GetDirectoryName(accepted[0]);
        if (string.IsNullOrEmpty(folder))
        {
            return "Grup nou";
        }
        bool sameFolder = accepted.All(f => string.Equals(Path.GetDirectoryName(f), folder, StringComparison.OrdinalIgnoreCase));
        if (!sameFolder)
        {
            return "Grup nou";
        }
        string base_ = new DirectoryInfo(folder).Name;
        return string.IsNullOrWhiteSpace(base_) ? "Grup nou" : base_;
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        // New model objects are built from the rows, so row order, including any drag reordering,
        // becomes the saved group and tile order, and later changes to the rows never reach the
        // service.
        List<RasterGroup> groups = _rows.Select(r => new RasterGroup
        {
            Id = r.Id,
            Name = r.Name,
            Visible = r.Visible,
            Opacity = r.Opacity,
            Tiles = r.Tiles.Select(t => new RasterTile
            {
                Path = t.Path,
                Visible = t.Visible,
                Rotation = t.Rotation,
                Crop = t.Crop,
                Skew = t.Skew,
            }).ToList(),
        }).ToList();
        _service.ApplyGroups(groups);
        // Setting DialogResult lets a caller using ShowDialog tell whether the changes were
        // applied.
        DialogResult = true;
        Close();
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        // Nothing is sent to the service, so every row change made in this session is discarded.
        DialogResult = false;
        Close();
    }
}
