// Stand-in for MahApps.Metro's TextBoxHelper: the Watermark attached property, shown as grey text over an empty TextBox.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, WatermarkSchimbat));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        private static void WatermarkSchimbat(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a TextBox shows a watermark in this stub; on a PasswordBox or ComboBox the
            // value is stored but nothing is drawn, unlike MahApps, whose styles show it on those
            // controls too.
            if (d is not TextBox tb) return;
            tb.Loaded -= Reimprospateaza;
            tb.Loaded += Reimprospateaza;
            tb.TextChanged -= Reimprospateaza;
            tb.TextChanged += Reimprospateaza;
            Reimprospateaza(tb, null);
        }

        private static void Reimprospateaza(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            var strat = AdornerLayer.GetAdornerLayer(tb);
            if (strat == null) return;
            var adorner = strat.GetAdorners(tb)?.OfType<WatermarkAdorner>().FirstOrDefault();
            if (adorner == null) strat.Add(adorner = new WatermarkAdorner(tb));
            adorner.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly TextBox _tb;

            public WatermarkAdorner(TextBox tb) : base(tb)
            {
                _tb = tb;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                string text = GetWatermark(_tb);
                if (string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(_tb.Text)) return;

                var ft = new FormattedText(text, CultureInfo.CurrentCulture, _tb.FlowDirection,
                    new Typeface(_tb.FontFamily, _tb.FontStyle, _tb.FontWeight, _tb.FontStretch),
                    _tb.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(_tb).PixelsPerDip);
                double stanga = _tb.BorderThickness.Left + _tb.Padding.Left + 2;
                ft.MaxTextWidth = System.Math.Max(1, _tb.ActualWidth - stanga - _tb.BorderThickness.Right - _tb.Padding.Right - 2);
                ft.MaxLineCount = 1;
                ft.Trimming = TextTrimming.CharacterEllipsis;
                dc.DrawText(ft, new Point(stanga, (_tb.ActualHeight - ft.Height) / 2));
            }
        }
    }
}
