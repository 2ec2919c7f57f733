using System.Windows;

namespace VelviLin
{
    /// <summary>Construirea ferestrei principale.</summary>
    public partial class MainWindow
    {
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
