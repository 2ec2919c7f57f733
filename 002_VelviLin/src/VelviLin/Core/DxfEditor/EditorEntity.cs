using System.Windows;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Entitate vectorială plasată pe canvas-ul editorului.
    /// </summary>
    public class EditorEntity
    {
        /// <summary>
        /// Null when the entity has no backing netDxf object; callers must check before reading
        /// geometry.
        /// </summary>
        public EntityObject? DxfEntity { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHovered { get; set; }

        /// <summary>Numele layer-ului curent al entității.</summary>
        public string LayerName { get; set; } = "";

        /// <summary>Referința spațială atașată entității; poate fi <c>null</c>.</summary>
        public SectorReferit? Referinta { get; set; }

        /// <summary>
        /// Separate from selection and hover so a preview can highlight entities without changing
        /// what is selected.
        /// </summary>
        public bool IsPreviewHighlighted { get; set; }

        /// <summary>Bounding box-ul entității.</summary>
        public Rect Bounds { get; set; }

        /// <summary>Layer-ul editorului pe care stă entitatea.</summary>
        public EditorLayer Layer { get; set; }

        public EditorEntityKind Kind { get; set; }

        /// <summary>Entitatea de care e ancorat un text; <c>null</c> pentru un text liber.</summary>
        public EntityObject? TextAnchor { get; set; }
    }
}
