using netDxf.Tables;
using System.Windows.Media;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Reprezintă un layer DXF declarat în fișier (poate să nu aibă entități proprii).
    /// </summary>
    public class EditorLayer
    {
        /// <summary>
        /// Compared against the reference prefix and drawing name in Descriere without regard to
        /// case.
        /// </summary>
        public string Name { get; set; } = "";
        public Color Color { get; set; } = Colors.White;
        public bool IsVisible { get; set; } = true;

        public bool IsLocked { get; set; }

        public bool IsActive { get; set; }

        /// <summary>Referința spațială atașată layer-ului; poate fi <c>null</c>.</summary>
        public SectorReferit? Referinta { get; set; }

        /// <summary>
        /// Zero is valid: a layer may be declared in the file with no entities of its own.
        /// </summary>
        public int EntityCount { get; set; }
        public string? ConfigLayerKey { get; set; }
        public string NumeInDesen { get; set; } = "";

        /// <summary>Numele de afișare: numele layer-ului, completat cu
        /// <see cref="NumeInDesen"/> când numele nu are forma prefix + nume din desen.</summary>
        public string Descriere
        {
            // With no reference attached the bare layer name is always returned.
            get
            {
                // For example, prefix "A" and drawing name "Drum" match a layer named "a_drum" and
                // show just the name; any other name gets both parts.
                if (Referinta != null &&
                    !string.Equals(Name,
                        Referinta.Prefix + "_" + NumeInDesen,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return $"{Name} – {NumeInDesen} – QGIS";
                }
                return Name;
            }
        }
    }
}
