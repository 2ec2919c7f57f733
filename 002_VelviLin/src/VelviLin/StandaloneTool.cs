using System.Windows;

namespace VelviLin
{
    /// <summary>Un instrument din meniul „Unelte individuale”: ce fișiere deschide și cum.</summary>
    public sealed class StandaloneTool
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
        public Func<string, UIElement> OpenFile { get; init; } = null!;

        /// <summary>Gazda deja creată a instrumentului, afișată fără dialog; null dacă nu există încă.</summary>
        public Func<UIElement?>? GazdaDeschisa { get; init; }
    }
}
