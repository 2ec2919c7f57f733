// Stand-in for MahApps.Metro's ProgressRing: a turning arc drawn in plain WPF while IsActive is true.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, (d, e) => ((ProgressRing)d).Actualizeaza()));

        private readonly RotateTransform _rotatie = new RotateTransform();

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public ProgressRing()
        {
            RenderTransform = _rotatie;
            RenderTransformOrigin = new Point(0.5, 0.5);
            Loaded += (s, e) => Actualizeaza();
            Unloaded += (s, e) => _rotatie.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        private void Actualizeaza()
        {
            var rotire = IsActive && IsLoaded
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever }
                : null;
            _rotatie.BeginAnimation(RotateTransform.AngleProperty, rotire);
            InvalidateVisual();
        }

        /// <summary>
        /// The ring is a three-quarter arc drawn in code in the Foreground brush, a tenth of the
        /// shorter side thick and at least 2, where MahApps builds its ring from a control
        /// template.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double latura = Math.Min(ActualWidth, ActualHeight);
            if (!IsActive || latura <= 0) return;

            double grosime = Math.Max(2, latura / 10);
            double raza = (latura - grosime) / 2;
            var centru = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new StreamGeometry();
            using (var g = arc.Open())
            {
                g.BeginFigure(new Point(centru.X, centru.Y - raza), false, false);
                g.ArcTo(new Point(centru.X - raza, centru.Y), new Size(raza, raza), 0, true, SweepDirection.Clockwise, true, false);
            }
            arc.Freeze();
            dc.DrawGeometry(null, new Pen(Foreground, grosime) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, arc);
        }
    }
}
