using System.Windows;

namespace VelviLin
{
    /// <summary>Un instrument din meniul „Unelte individuale”: ce fișiere deschide și cum.</summary>
    public sealed record StandaloneTool
    {
        public string Label { get; init; } = "";

        /// <summary>Glifa din meniu (fontul <see cref="GlyphFont.Symbol"/>).</summary>
        public string Icon { get; init; } = "";

        /// <summary>Extensiile deschise, fără punct („pdf”).</summary>
        public string[] Extensii { get; init; } = [];

        public string FileDialogTitle { get; init; } = "";
        public string FileFilter { get; init; } = "";
        public bool MaiMulteFisiere { get; init; }

        /// <summary>Deschide fișierul și întoarce vederea de afișat.</summary>
        public Func<string, UIElement> OpenFile { get; init; }

        /// <summary>Gazda deja creată a instrumentului, afișată fără dialog; null dacă nu există încă.</summary>
        public Func<UIElement?>? GazdaDeschisa { get; init; }

        // Registrul: ce deschide fiecare unealtă. Deschiderea în gazdă o leagă fereastra principală (_standaloneTools).
        public static readonly StandaloneTool Pdf = new()
        {
            Label = "Editor PDF", Icon = "\uEA90", Extensii = ["pdf"],
            FileDialogTitle = "Deschide PDF", FileFilter = "Document PDF (*.pdf)|*.pdf", MaiMulteFisiere = true
        };

        public static readonly StandaloneTool Dxf = new()
        {
            Label = "Editor DXF", Icon = "\uE70F", Extensii = ["dxf", "dwg"],
            FileDialogTitle = "Deschide desen", FileFilter = "Desen (*.dxf;*.dwg)|*.dxf;*.dwg", MaiMulteFisiere = true
        };

        public static readonly StandaloneTool Cgxml = new()
        {
            Label = "Editor CGXML", Icon = "\uE943", Extensii = ["cgxml"],
            FileDialogTitle = "Deschide CGXml", FileFilter = "Document CGXml (*.cgxml)|*.cgxml", MaiMulteFisiere = true
        };

        /// <summary>Unealta care deschide extensia fișierului, sau null.</summary>
        public static StandaloneTool? PentruFisier(IEnumerable<StandaloneTool> unelte, string path)
        {
            // For "plan.DXF" this gives "DXF", matched case-insensitively. A name with no
            // extension gives an empty string.
            string ext = Path.GetExtension(path).TrimStart('.');
            // When several tools list the same extension, the first registered one wins.
            return unelte.FirstOrDefault(t => t.Extensii.Contains(ext, StringComparer.OrdinalIgnoreCase));
        }
    }
}
