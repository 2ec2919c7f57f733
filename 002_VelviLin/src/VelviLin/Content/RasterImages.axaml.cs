/*
 * View-model rows for a raster panel: a group row owns an observable list of tile rows and
 * rebuilds its one-line summary whenever the list or any tile changes. The group subscribes to
 * each added tile's PropertyChanged and unsubscribes from removed tiles, so any tile edit, hide or
 * rotation refreshes TilesSummary. Tile rows keep path, owning group and load error fixed after
 * construction. Rotation, crop and skew are editable and re-raise the derived Display and
 * StatusBrush properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using VelviLin.Core.DxfEditor.Raster;

namespace VelviLin.Content;

/// <summary>
/// Un grup de rasterizari: unul sau mai multe tile-uri.
/// </summary>
public sealed class RasterGroupRow : INotifyPropertyChanged
{
    private string _name = "Raster";
    private bool _visible = true;
    private double _opacity = 1.0;

    /// <summary>
    /// A new group gets a 32-hex-digit id with no dashes; the setter lets a stored id replace it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public ObservableCollection<RasterTileRow> Tiles { get; } = new();

    public RasterGroupRow()
    {
        // Wired in the constructor so that every tile added through the collection, including the
        // first, gets its change handler attached.
        Tiles.CollectionChanged += TilesChanged;
    }

    public string Name
    {
        get => _name;
        set { if (_name != value) { _name = value; OnPropertyChanged(); } }
    }

    /// <summary>Vizibilitatea grupului.</summary>
    public bool Visible
    {
        get => _visible;
        set { if (_visible != value) { _visible = value; OnPropertyChanged(); } }
    }

    /// <summary>Opacitatea comuna a grupului [0,1].</summary>
    public double Opacity
    {
        get => _opacity;
        set
        {
            // Differences below 1e-9 count as equal, so tiny slider jitter raises no change
            // events.
            if (Math.Abs(_opacity - value) < 1e-9) return;
            _opacity = value;
            OnPropertyChanged(nameof(Opacity));
            // OpacityText derives from Opacity, so it has to be announced with it or bound labels
            // stay stale.
            OnPropertyChanged(nameof(OpacityText));
        }
    }

    /// <summary>
    /// Scales to a whole percent, e.g. 0.456 → 45.6 → rounds to 46 → "46%".
    /// </summary>
    public string OpacityText => $"{(int)Math.Round(Opacity * 100)}%";

    public string TilesSummary
    {
        // Example: 3 tiles with 1 hidden, 2 edited and none failed gives "3 tile-uri · 1 ascuns ·
        // 2 editate". Segments with a zero count are left out.
        get
        {
            int nr = Tiles.Count;
            string rez = $"{nr} {(nr == 1 ? "tile" : "tile-uri")}";
            int ascunse = Tiles.Count(d => !d.Visible);
            if (ascunse > 0) rez += $" · {ascunse} {(ascunse == 1 ? "ascuns" : "ascunse")}";
            int edit = Tiles.Count(d => d.IsEdited);
            if (edit > 0) rez += $" · {edit} {(edit == 1 ? "editat" : "editate")}";
            int err = Tiles.Count(d => d.Error != null);
            if (err > 0) rez += $" · {err} cu eroare";
            return rez;
        }
    }

    /// <summary>
    /// Moves the tile subscription from removed items to added items, then refreshes the summary
    /// because the count changed.
    /// </summary>
    private void TilesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
            foreach (RasterTileRow d in e.OldItems) d.PropertyChanged -= TilePropertyChanged;
        if (e.NewItems != null)
            foreach (RasterTileRow d in e.NewItems) d.PropertyChanged += TilePropertyChanged;
        OnPropertyChanged(nameof(TilesSummary));
    }

    /// <summary>
    /// Any tile property change re-raises the summary. This also covers IsEdited, which tiles never
    /// announce themselves but which follows from Rotation, Crop and Skew.
    /// </summary>
    private void TilePropertyChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(TilesSummary));

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string property = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}

/// <summary>O rasterizare (un tile al grupului).</summary>
public sealed class RasterTileRow : INotifyPropertyChanged
{
    private double _rotation;
    private RasterCrop _crop;
    private RasterSkew _skew;
    private bool _visible = true;

    /// <summary>
    /// error is stored as given; a non-null value marks the tile as unreadable in Display,
    /// StatusBrush and the group's error count.
    /// </summary>
    public RasterTileRow(string path, RasterGroupRow owner, string error)
    {
        Path = path;
        Owner = owner;
        Error = error;
    }

    /// <summary>Calea absoluta a fisierului.</summary>
    public string Path { get; }

    /// <summary>Grupul din care face parte tile-ul.</summary>
    public RasterGroupRow Owner { get; }

    /// <summary>Mesaj de eroare daca fisierul nu s-a putut citi; altfel null.</summary>
    public string Error { get; }

    /// <summary>
    /// Qualified as System.IO.Path because the Path property hides the type name inside this class.
    /// </summary>
    public string FileName => System.IO.Path.GetFileName(Path);

    public bool Visible
    {
        get => _visible;
        set { if (_visible != value) { _visible = value; OnPropertyChanged(); } }
    }

    public double Rotation
    {
        get => _rotation;
        set
        {
            // Same 1e-9 tolerance as the group opacity. A real change also refreshes Display and
            // StatusBrush, which both read this tile's state.
            if (Math.Abs(_rotation - value) < 1e-9) return;
            _rotation = value;
            OnPropertyChanged(nameof(Rotation));
            OnPropertyChanged(nameof(Display));
            OnPropertyChanged(nameof(StatusBrush));
        }
    }

    /// <summary>Decuparea (null = fara).</summary>
    public RasterCrop Crop
    {
        get => _crop;
        // No equality check here: every assignment, even the same value, raises all three
        // notifications.
        set { _crop = value; OnPropertyChanged(); OnPropertyChanged(nameof(Display)); OnPropertyChanged(nameof(StatusBrush)); }
    }

    /// <summary>Intinderea perspectivei / deformarea libera (null = fara).</summary>
    public RasterSkew Skew
    {
        get => _skew;
        set { _skew = value; OnPropertyChanged(nameof(Skew)); OnPropertyChanged(nameof(Display)); OnPropertyChanged(nameof(StatusBrush)); }
    }

    /// <summary>True daca exista decupare, deformare sau rotire.</summary>
    public bool IsEdited => Crop != null || Skew != null || Math.Abs(Rotation) > 0.05;

    /// <summary>Textul afisat: numele fisierului si editarile aplicate.</summary>
    public string Display
    {
        get
        {
            // Marks are appended in a fixed order: # for crop, ~ for skew, the angle, then the
            // error. Example: crop plus 12.5° gives "a.jp2 — #, 12.5°".
            var parti = new List<string>();
            if (Crop != null) parti.Add("#");
            if (Skew != null) parti.Add("~");
            if (Math.Abs(Rotation) > 0.05) parti.Add(FormattableString.Invariant($"{Rotation:0.##}°"));
            if (Error != null) parti.Add(Error);
            return parti.Count > 0 ? FileName + " — " + string.Join(", ", parti) : FileName;
        }
    }

    /// <summary>Culoarea bulinei de stare: succes sau eroare.</summary>
    public System.Windows.Media.Brush StatusBrush
        => System.Windows.Application.Current?.TryFindResource(
               Error == null ? "Status.Success" : "Status.Error") as System.Windows.Media.Brush
           ?? System.Windows.Media.Brushes.Gray;

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string property = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}
