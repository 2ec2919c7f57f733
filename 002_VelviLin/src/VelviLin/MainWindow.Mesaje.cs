using System.Collections.ObjectModel;
using System.Windows.Media;

namespace VelviLin
{
    /// <summary>Bara de stare și bara de mesaje ale ferestrei principale, în care scrie MessageManager.</summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>Fereastra deschisă; fără ea, MessageManager nu afișează nimic.</summary>
        public static MainWindow? Instance { get; private set; }

        public ObservableCollection<ColoredMessage> StatusBarMessages { get; } = new();
        public ObservableCollection<ColoredMessage> MessageBarMessages { get; } = new();

        /// <summary>Un mesaj al barelor: textul, pensula din paletă și simbolul nuanței.</summary>
        public sealed class ColoredMessage
        {
            public string Text { get; set; } = "";
            public Brush Color { get; set; } = Brushes.White;
            public string Simbol { get; set; } = "";
        }
    }
}
