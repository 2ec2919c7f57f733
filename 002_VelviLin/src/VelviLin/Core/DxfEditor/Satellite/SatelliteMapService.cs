using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelviLin.Core.DxfEditor.Raster;

namespace VelviLin.Core.DxfEditor.Satellite
{
    /// <summary>
    /// Fundalul satelit al editorului DXF. Stă în locul clientului serverului de tile-uri, care nu e disponibil aici:
    /// nivelul de zoom se calculează, dar nu se aduce niciun tile, iar editorul merge fără fundal.
    /// </summary>
    public sealed class SatelliteMapService
    {
        private const double MetriPePixelZoom0 = 156543.03392;
        private const double LatitudineRomania = 46.0;

        /// <summary>Nivelul de zoom (0-19) la care un pixel acoperă aproximativ cât acoperă viewport-ul.</summary>
        public static int CalculateZoomLevel(double latimeMetri, double latimePixeli)
        {
            if (latimeMetri <= 0 || latimePixeli <= 0) return 0;
            double metriPePixel = latimeMetri / latimePixeli;
            double zoom = Math.Log2(MetriPePixelZoom0 * Math.Cos(LatitudineRomania * Math.PI / 180) / metriPePixel);
            return Math.Clamp((int)Math.Round(zoom), 0, 19);
        }

        /// <summary>Tile-urile vizibile în viewport: fără server, nicio imagine.</summary>
        public Task<List<RasterDrawItem>> GetVisibleTilesAsync(double minX, double minY, double maxX, double maxY, int zoom)
            => Task.FromResult(new List<RasterDrawItem>());
    }
}
