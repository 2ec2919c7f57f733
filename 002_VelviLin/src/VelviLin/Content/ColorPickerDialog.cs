using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelviLin.Content
{
    /// <summary>Alegerea unei culori RGB, cu trei cursoare și o mostră.</summary>
    public class ColorPickerDialog : Window
    {
        private readonly Slider[] _canale = new Slider[3];
        private readonly Border _mostra = new() { Height = 32, Margin = new Thickness(0, 8, 0, 8), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };

        public byte ResultR { get; private set; }
        public byte ResultG { get; private set; }
        public byte ResultB { get; private set; }

        public ColorPickerDialog()
        {
            Title = "Culoare";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panou = new StackPanel { Margin = new Thickness(12) };
            string[] nume = { "R", "G", "B" };
            for (int i = 0; i < 3; i++)
            {
                _canale[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                _canale[i].ValueChanged += (_, _) => Actualizeaza();
                var rand = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                rand.Children.Add(new TextBlock { Text = nume[i], Width = 20 });
                rand.Children.Add(_canale[i]);
                panou.Children.Add(rand);
            }
            panou.Children.Add(_mostra);
            var ok = new Button { Content = "OK", IsDefault = true, Padding = new Thickness(12, 4, 12, 4), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (_, _) => DialogResult = true;
            panou.Children.Add(ok);
            Content = panou;
        }

        public void SetColor(byte r, byte g, byte b)
        {
            _canale[0].Value = r;
            _canale[1].Value = g;
            _canale[2].Value = b;
            Actualizeaza();
        }

        private void Actualizeaza()
        {
            (ResultR, ResultG, ResultB) = ((byte)_canale[0].Value, (byte)_canale[1].Value, (byte)_canale[2].Value);
            _mostra.Background = new SolidColorBrush(Color.FromRgb(ResultR, ResultG, ResultB));
        }
    }
}
