namespace VelviLin.Core.DxfEditor
{
    /// <summary>Constantele de afișare ale editorului DXF.</summary>
    internal static class AppConstants
    {
        /// <summary>Fontul cu care se măsoară și se desenează textele desenului.</summary>
        public const string FontConsolas = "Consolas";
    }
}
