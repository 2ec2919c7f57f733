namespace VelviLin.Core.DxfEditor
{
    /// <summary>Desenează pe canvas entitățile editorului DXF.</summary>
    public partial class DxfCanvasRenderer
    {
        /// <summary>Sfârșitul de paragraf al MText-ului (<c>\P</c>) se arată ca spațiu.</summary>
        public static string BaraLaSpatiu(string text) =>
            text.Replace("\\P", " ");
    }
}
