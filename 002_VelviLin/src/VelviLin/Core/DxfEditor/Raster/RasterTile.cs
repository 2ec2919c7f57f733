using System;

namespace VelviLin.Core.DxfEditor.Raster
{
    /// <summary>
    /// Un fragment de raster dintr-un grup: path + vizibilitate stocate. Vizibilitatea
    /// efectivă a grupului se obține împreună cu override-urile districte
    /// (vezi RasterGroupOverride în RasterConfig.cs).
    /// </summary>
    public sealed class RasterTile
    {
        /// <summary>
        /// Path is the cache key when there is no Skew and is always the key for read errors. The
        /// service compares paths case-insensitively.
        /// </summary>
        public string Path { get; set; } = string.Empty;
        /// <summary>
        /// A hidden tile is skipped when frames are built and is never queued for prefetch.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>Rotația simplă (persistată).</summary>
        public double Rotation { get; set; }

        /// <summary>Rama de retezare a fragmentului. Null = fragment necropat.</summary>
        public RasterCrop? Crop { get; set; }

        /// <summary>Drepturarea fragmentului. Null = fără drepturare.</summary>
        public RasterSkew? Skew { get; set; }

        /// <summary>Fragmentul are crop, rotație sau drepturare.</summary>
        public bool IsEdited => Crop is not null || Skew is not null
            || Math.Abs(Rotation) > 1e-9;
    }

    /// <summary>
    /// Grup explicit de fragmente de tip raster legate la DXF-ul curent.
    /// Serviciul construiește planșa din Tiles.
    /// </summary>
    public sealed class RasterGroup
    {
        public System.Collections.Generic.List<string>? Files { get; set; }
        /// <summary>
        /// The Id links the group to its district override, so it must stay stable across saves. A
        /// new group gets a fresh GUID as 32 hex digits without dashes.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "RASTER";
        public System.Collections.Generic.List<RasterTile> Tiles { get; set; } = [];
        public bool Visible { get; set; } = true;
        /// <summary>
        /// The value is clamped both when saved and when read as effective opacity, so out-of-range
        /// stored values are tolerated.
        /// </summary>
        public double Opacity { get; set; } = 1.0;     // 0..1
    }
}
