using System.Collections.Generic;
using System.Text.Json;

namespace VelviLin.Core.DxfEditor.Raster
{
    /// <summary>
    /// Override districte per grup: bool?/double? null = fără override pe acest câmp
    /// (efectivul moștenește valoarea de bază din grup).
    /// </summary>
    public sealed class RasterGroupOverride
    {
        /// <summary>
        /// Null keeps the group's base value. A set value wins even when it equals the base.
        /// </summary>
        public bool? Visible { get; set; }
        public double? Opacity { get; set; }   // 0..1
    }

    /// <summary>
    /// Configurația globală: lista de grupuri cu valorile de bază Visible și Opacity.
    /// </summary>
    public sealed class RasterGlobalConfig
    {
        public List<RasterGroup> Groups { get; set; } = [];
    }

    /// <summary>
    /// Configurația per district: override-urile per grup, după Id-ul grupului.
    /// </summary>
    public sealed class RasterDistrictConfig
    {
        /// <summary>
        /// Keyed by RasterGroup.Id. ApplyGroups always writes Visible and Opacity together when
        /// either differs from the base.
        /// </summary>
        public Dictionary<string, RasterGroupOverride> Overrides { get; set; } = [];
    }
}
