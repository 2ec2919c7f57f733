using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace VelviLin
{
    /// <summary>Cadrul ferestrei principale: construirea, instanța curentă și barele de mesaje.</summary>
    public partial class MainWindow
    {
        /// <summary>Fereastra deschisă; MessageManager scrie în barele ei.</summary>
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

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            DataContext = this;
            ConstruiesteMeniulUneltelor();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ = VerificaDupaIncarcareAsync();
        }
    }
}
