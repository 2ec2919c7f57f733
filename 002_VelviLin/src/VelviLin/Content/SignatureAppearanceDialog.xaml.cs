/*
 * Edits a signature's reason, location and text lines, and redraws a small preview on every text
 * change. The constructor fills the three text boxes from a SignatureAppearanceConfig and draws
 * the preview once. UpdatePreview rebuilds the whole canvas each time: a background, then an
 * optional watermark centred at 90% of the height, then the non-blank lines stacked from the top.
 * On OK, the trimmed reason and location and the non-blank lines are copied to the Result
 * properties before the dialog closes with DialogResult true.
 */
using VelviLin.Core.PdfEditor;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FontFamily = System.Windows.Media.FontFamily;
using Canvas = System.Windows.Controls.Canvas;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace VelviLin.Content
{
    public partial class SignatureAppearanceDialog : MetroWindow
    {
        /// <summary>
        /// These keep their initial empty values unless btnOk_Click has run.
        /// </summary>
        public List<string> ResultLines { get; private set; } = new();
        public string ResultReason { get; private set; } = "";
        public string ResultLocation { get; private set; } = "";

        public SignatureAppearanceDialog(SignatureAppearanceConfig config)
        {
            InitializeComponent();
            txtReason.Text = config.Reason;
            txtLocation.Text = config.Location;
            // Lines are joined with \n here, and the splits in UpdatePreview and btnOk_Click
            // reverse this, also stripping a trailing \r left by Windows line endings.
            txtLines.Text = string.Join("\n", config.Lines);
            // Draws the preview for the loaded config before the window is shown.
            UpdatePreview();
            txtReason.Focus();
        }

        private void TextChanged(object sender, TextChangedEventArgs e) => UpdatePreview();

        private void UpdatePreview()
        {
            // The canvas is rebuilt from scratch on each keystroke, so clearing first prevents
            // stacked copies.
            previewCanvas.Children.Clear();

            // Fundal
            previewCanvas.Children.Add(new Rectangle
            {
                Width = previewCanvas.Width,
                Height = previewCanvas.Height,
                Fill = Brushes.WhiteSmoke,
                Stroke = Brushes.DarkSlateGray,
                StrokeThickness = 1
            });

            // Watermark
            string wmPath = PdfSigningHelper.SignatureWatermarkImagePath;
            if (!string.IsNullOrEmpty(wmPath) && File.Exists(wmPath))
            {
                try
                {
                    var wmBitmap = new BitmapImage(new Uri(wmPath));
                    // Width follows the bitmap's aspect ratio from the scaled height: a 200×100
                    // image on a 60-unit canvas gets wmH 54 and wmW 108, and both offsets centre
                    // it, going negative when it is wider than the canvas.
                    double ratio = (double)wmBitmap.PixelWidth / wmBitmap.PixelHeight;
                    double wmH = previewCanvas.Height * 0.9;
                    double wmW = wmH * ratio;
                    Image wmImg = new Image { Source = wmBitmap, Width = wmW, Height = wmH };
                    Canvas.SetLeft(wmImg, (previewCanvas.Width - wmW) / 2);
                    Canvas.SetTop(wmImg, (previewCanvas.Height - wmH) / 2);
                    previewCanvas.Children.Add(wmImg);
                }
                catch { /* watermark erronat, continuam fara */ }
            }

            // This uses the same filtering as btnOk_Click, but the date placeholder is replaced
            // with the current time for display only; ResultLines keeps the placeholder text.
            var lines = (txtLines.Text ?? "")
                .Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Replace("{date:dd.MM.yyyy HH:mm}", System.DateTime.Now.ToString("dd.MM.yyyy HH:mm"))) // Replace for preview
                .ToList();

            // Lines start 6 units from the top and step down 14 units each; nothing stops lines
            // below the canvas bottom from being added.
            double y = 6;
            foreach (var line in lines)
            {
                TextBlock tb = new TextBlock
                {
                    Text = line,
                    FontFamily = new FontFamily("Courier New"),
                    FontSize = 11,
                    Foreground = Brushes.Black
                };
                Canvas.SetLeft(tb, 6);
                Canvas.SetTop(tb, y);
                previewCanvas.Children.Add(tb);
                y += 14;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty lines box gives an empty ResultLines, because blank lines are dropped.
            ResultReason = txtReason.Text.Trim();
            ResultLocation = txtLocation.Text.Trim();
            ResultLines = txtLines.Text.Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .ToList();
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
