using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VelviLin.Core.DxfEditor.Raster
{
    /// <summary>
    /// Planșa raster «RASTER».
    ///
    /// Un fragment raster (imagine + fișier de calibrare) e citit doar pentru
    /// georeferențiere; geometria desenată e un <see cref="RasterDrawItem"/> — 4 colțuri
    /// în lume + bitmap.
    ///
    /// Decodarea e ASINCRONĂ: BuildFrame întoarce doar ce e deja decodat, iar sursele și
    /// decodările noi se cer pe fundal; la terminare se cere re-desenarea prin onReady.
    /// Rezoluția cerută e proporțională cu zoom-ul ecranului.
    /// </summary>
    public sealed class RasterLayerService
    {
        // Plafon memorie pentru poze decodate: peste el se retrag întâi cele nefolosite
        // în frame-ul curent.
        private const long MemoryBudgetBytes = 512L * 1024 * 1024;

        /// <summary>
        /// Guards the configs and the three caches. Disk access and saving run outside it, so
        /// frames are not blocked by I/O.
        /// </summary>
        private readonly object _lock = new();
        private RasterGlobalConfig _global = new();
        private RasterDistrictConfig _district = new();

        /// <summary>
        /// Keyed by KeyOf, so one file opened with different skews has one source per skew.
        /// </summary>
        private readonly Dictionary<string, RasterSource> _sources =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by the plain path, so one failure blocks every skew variant of that file. The
        /// entry stays until a successful open or a purge.
        /// </summary>
        private readonly Dictionary<string, string> _failed =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys whose open is already queued. This stops later frames from queueing the same file
        /// again.
        /// </summary>
        private readonly HashSet<string> _opening = new(StringComparer.OrdinalIgnoreCase);

        // Cadru LRU: incrementat la fiecare BuildFrame — sursele atinse în cadrul curent
        // nu sunt candidate la eliberarea memoriei.
        private long _frame;

        // Cheia de cache a unei surse: la sursa cu drepturare poza desenată e alt bitmap,
        // deci cheia include semnătura drepturării.
        private static string KeyOf(RasterTile t) =>
            t.Skew is null ? t.Path : t.Path + "|w|" + t.Skew.Signature();

        public IReadOnlyList<RasterGroup> Groups
        {
            // Returns a copy so callers can enumerate without the lock. The group objects
            // themselves are shared.
            get { lock (_lock) return _global.Groups.ToList(); }
        }

        public bool HasVisibleContent
        {
            get { lock (_lock) return _global.Groups.Any(g => EffectiveVisible(g) && g.Tiles.Any(t => t.Visible)); }
        }

        public void Reload()
        {
            lock (_lock)
            {
                _global = RasterConfigStore.LoadGlobal();
                _district = RasterConfigStore.LoadDistrict();
            }
        }

        // Vizibilitatea / opacitatea EFECTIVE (override districte > valoare de bază).

        public bool EffectiveVisible(RasterGroup group)
        {
            // The override wins only when its own field is set.
            if (_district.Overrides.TryGetValue(group.Id, out var ov) && ov.Visible is { } v)
                return v;
            return group.Visible;
        }

        public double EffectiveOpacity(RasterGroup group)
        {
            if (_district.Overrides.TryGetValue(group.Id, out var ov) && ov.Opacity is { } v)
                return RasterConfigStore.ClampOpacity(v);
            return RasterConfigStore.ClampOpacity(group.Opacity);
        }

        public bool IsOverridden(RasterGroup group) => _district.Overrides.ContainsKey(group.Id);

        /// <summary>
        /// Salvează lista editată. Fără district activ toate câmpurile se persistă direct.
        /// În district activ câmpurile de bază (Visible/Opacity) ale grupurilor existente
        /// rămân cele globale; diferențele față de bază merg în overrides.
        /// </summary>
        public void ApplyGroups(List<RasterGroup> edited)
        {
            lock (_lock)
            {
                bool district = RasterConfigStore.HasDistrict;
                // Ids are matched ordinally here, while paths elsewhere ignore case.
                var oldById = _global.Groups.ToDictionary(g => g.Id, StringComparer.Ordinal);
                var newGlobal = new RasterGlobalConfig();
                var newDistrict = new RasterDistrictConfig();
                foreach (RasterGroup e in edited)
                {
                    var ng = new RasterGroup
                    {
                        Id = e.Id,
                        Name = string.IsNullOrWhiteSpace(e.Name) ? "RASTER" : e.Name.Trim(),
                        Tiles = e.Tiles.ToList(),
                    };
                    double opacity = RasterConfigStore.ClampOpacity(e.Opacity);
                    // A group new to the global list has no base yet, so in district mode its
                    // edited values become the base.
                    if (district && oldById.TryGetValue(e.Id, out RasterGroup? old))
                    {
                        // Existing groups keep their global base values. The edit is expressed
                        // only as an override.
                        ng.Visible = old.Visible;
                        ng.Opacity = RasterConfigStore.ClampOpacity(old.Opacity);
                        // The 1e-6 tolerance stops floating-point noise from creating an override.
                        // When either field differs, both are stored.
                        if (e.Visible != ng.Visible
                            || Math.Abs(opacity - ng.Opacity) > 1e-6)
                            newDistrict.Overrides[ng.Id] = new RasterGroupOverride
                            {
                                Visible = e.Visible,
                                Opacity = opacity,
                            };
                    }
                    else { ng.Visible = e.Visible; ng.Opacity = opacity; }
                    newGlobal.Groups.Add(ng);
                }
                // Overrides are rebuilt from scratch. An earlier override for a group now equal to
                // its base is dropped.
                _global = newGlobal; _district = newDistrict;
                // Cached sources and errors of tiles removed by the edit are freed here.
                PurgeUnreferenced();
            }
            // Saved after the lock is released, so the file write does not block BuildFrame.
            RasterConfigStore.SaveGlobal(_global);
            if (RasterConfigStore.HasDistrict)
                RasterConfigStore.SaveDistrict(_district);
        }

        public void ResetDistrictOverrides()
        {
            lock (_lock) { _district = new RasterDistrictConfig(); }
            RasterConfigStore.ClearDistrict();
        }

        /// <summary>
        /// Itemii pentru cadru. Accesul la disc e amânat: sursele necunoscute se deschid
        /// pe fundal; erorile de citire se memorează și nu se re-încearcă.
        /// Poza e cerută la rezoluția nevoii de ecran; decodarea lipsă pornește asincron,
        /// iar onReady cere re-desenarea.
        /// </summary>
        public List<RasterDrawItem> BuildFrame(
            double viewMinX, double viewMinY, double viewMaxX, double viewMaxY,
            double zoomLevel, Action onReady)
        {
            var items = new List<RasterDrawItem>();
            var toOpen = new List<OpenRequest>();
            lock (_lock)
            {
                // Incremented before any GetImage call, so every source used in this frame gets
                // LastUsedFrame == _frame and TrimMemory excludes it.
                _frame++;
                // Groups and tiles are walked in reverse. Items therefore come out last-to-first
                // relative to the stored lists.
                for (int gi = _global.Groups.Count - 1; gi >= 0; gi--)
                {
                    RasterGroup group = _global.Groups[gi];
                    if (!EffectiveVisible(group)) continue;
                    double opac = EffectiveOpacity(group);
                    for (int ti = group.Tiles.Count - 1; ti >= 0; ti--)
                    {
                        RasterTile tile = group.Tiles[ti];
                        if (!tile.Visible) continue;
                        string key = KeyOf(tile);
                        if (!_sources.TryGetValue(key, out RasterSource? src))
                        {
                            // Sursa nu e încă deschisă: se cere deschiderea pe fundal.
                            if (!_failed.ContainsKey(tile.Path) && _opening.Add(key))
                                toOpen.Add(new OpenRequest(key, tile.Path, tile.Skew));
                            // The tile is absent from this frame. onReady triggers the redraw that
                            // shows it once the open finishes.
                            continue;
                        }
                        RasterTileGeometry geom = RasterTileGeometry.For(src, tile);
                        if (!geom.IntersectsViewport(viewMinX, viewMinY, viewMaxX, viewMaxY))
                            continue;
                        // Nevoia la ecran = lățimea fragmentului × zoom (px/metru).
                        double needWpx = geom.FootprintWidth * zoomLevel;
                        // Sub un pixel pe ecran fragmentul e invizibil.
                        if (needWpx < 1) continue;
                        // This may return an older, lower-resolution bitmap, or null, while a
                        // better decode runs.
                        BitmapSource? img = src.GetImage(needWpx, _frame, onReady);
                        if (img is null) continue;
                        items.Add(new RasterDrawItem
                        {
                            Image = img,
                            CornerNW = geom.CornerNW, CornerNE = geom.CornerNE,
                            CornerSE = geom.CornerSE, CornerSW = geom.CornerSW,
                            Opacity = opac,
                            WorldClip = geom.WorldClip,
                        });
                    }
                }
                // Trimming runs after all GetImage calls, so the sources of this frame are already
                // marked as used.
                TrimMemory();
            }
            if (toOpen.Count > 0)
                System.Threading.ThreadPool.QueueUserWorkItem(_ => OpenSources(toOpen, onReady));
            return items;
        }

        /// <summary>
        /// Deschide sursele cerute (pe fundal) și cere re-desenarea. Sursele se publică
        /// în _sources, erorile în _failed.
        /// </summary>
        private void OpenSources(List<OpenRequest> requests, Action onReady)
        {
            bool any = false;
            foreach (OpenRequest req in requests)
            {
                // The disk read happens outside the lock. Only publishing the result is locked.
                RasterSource? src = RasterSource.TryOpen(req.Path, req.Skew, out string error);
                lock (_lock)
                {
                    // The pending mark is cleared in both outcomes. A failure then blocks retries
                    // through _failed.
                    _opening.Remove(req.Key);
                    if (src is not null) { _sources[req.Key] = src; _failed.Remove(req.Path); any = true; }
                    else _failed[req.Path] = error;
                }
            }
            // A redraw is requested only if something new opened. Failures alone never trigger it.
            if (any)
                onReady();
        }

        /// <summary>
        /// Peste plafon se eliberează bitmapurile surselor nefolosite în cadrul curent,
        /// începând cu cele folosite cel mai demult.
        /// </summary>
        private void TrimMemory()
        {
            // Only decoded bitmaps are counted. Headers and geometry are not.
            long total = _sources.Values.Sum(s => s.CachedBytes);
            if (total <= MemoryBudgetBytes) return;
            foreach (RasterSource s in _sources.Values
                                         .Where(s => s.LastUsedFrame < _frame && s.CachedBytes > 0)
                                         .OrderBy(s => s.LastUsedFrame))
            {
                long freed = s.CachedBytes;
                s.ReleaseImage();
                total -= freed;
                if (total <= MemoryBudgetBytes) break;
            }
        }

        /// <summary>
        /// Scoate din buffer sursele și erorile care nu mai sunt referite de niciun fragment.
        /// </summary>
        private void PurgeUnreferenced()
        {
            // Sources are matched by key, which includes the skew, while errors are matched by
            // plain path.
            var referencedKeys = _global.Groups.SelectMany(g => g.Tiles).Select(KeyOf)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var referencedPaths = _global.Groups.SelectMany(g => g.Tiles).Select(t => t.Path)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (string key in _sources.Keys.Where(k => !referencedKeys.Contains(k)).ToList())
                _sources.Remove(key);
            foreach (string path in _failed.Keys.Where(p => !referencedPaths.Contains(p)).ToList())
                _failed.Remove(path);
        }

        /// <summary>Eroarea de citire memorată pentru acest fragment.</summary>
        public string? GetFileError(string path)
        {
            lock (_lock) return _failed.TryGetValue(path, out string? e) ? e : null;
        }

        /// <summary>Sursa deschisă deja (sau null) — fără acces la disc în firul de apel.</summary>
        public RasterSource? GetSource(string path)
        {
            lock (_lock) return _sources.TryGetValue(path, out RasterSource? s) ? s : null;
        }

        /// <summary>
        /// Sursa fragmentului, sincron (caller-ul rulează într-un task de fundal): o deschide
        /// de pe disc dacă nu e în buffer. Null + eroarea în out dacă nu se poate.
        /// </summary>
        public RasterSource? DeschideSursa(RasterTile tile, out string? eroare)
        {
            eroare = string.Empty;
            string key = KeyOf(tile);
            lock (_lock)
            {
                // The cache is checked first, and any stored error is returned without touching
                // the disk.
                if (_sources.TryGetValue(key, out RasterSource? s)) return s;
                if (_failed.TryGetValue(tile.Path, out string? e)) { eroare = e; return null; }
            }
            // Opened without the lock, so a background open of the same key may finish first.
            RasterSource? src = RasterSource.TryOpen(tile.Path, tile.Skew, out string err);
            lock (_lock)
            {
                if (src is null) { _failed[tile.Path] = err; eroare = err; return null; }
                // Dacă între timp sursa a fost deschisă pe fundal, se păstrează aceea.
                return _sources.TryGetValue(key, out RasterSource? exista) ? exista : _sources[key] = src;
            }
        }

        /// <summary>Deschide pe fundal sursele fragmentelor vizibile din grupurile vizibile.</summary>
        public void PrefetchVisible(Action onReady)
        {
            var toOpen = new List<OpenRequest>();
            lock (_lock)
            {
                // Ignores the viewport, so every visible tile is opened. Only headers are read
                // here, not pixels.
                foreach (RasterGroup group in _global.Groups.Where(EffectiveVisible))
                    foreach (RasterTile tile in group.Tiles.Where(t => t.Visible))
                    {
                        string key = KeyOf(tile);
                        if (!_sources.ContainsKey(key) && !_failed.ContainsKey(tile.Path) && _opening.Add(key))
                            toOpen.Add(new OpenRequest(key, tile.Path, tile.Skew));
                    }
            }
            if (toOpen.Count > 0)
                System.Threading.ThreadPool.QueueUserWorkItem(_ => OpenSources(toOpen, onReady));
        }

        /// <summary>
        /// Key can differ from Path when a skew is present, so both are carried.
        /// </summary>
        private readonly record struct OpenRequest(string Key, string Path, RasterSkew? Skew);
    }
}
