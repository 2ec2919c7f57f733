using System.Windows;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Rezultatul unui check snap (punct apropiat față de un vertex sau o muchie).</summary>
    public class SnapResult
    {
        /// <summary>
        /// Snapped position, which can differ from the original point by Distance.
        /// </summary>
        public Point Point { get; set; }
        public SnapType Type { get; set; }
        /// <summary>Distanța față de punctul original.</summary>
        public double Distance { get; set; }
    }
}
