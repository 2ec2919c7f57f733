/*
 * Lets the user pick how PDFs are processed: clicking the automatic or manual card records that
 * mode and closes with a true result, while cancel records Cancelled and closes with false.
 */
using System.Windows;
using System.Windows.Input;

namespace PDFManager
{
    public partial class PdfUnifyModeSelectDialog : Window
    {
        /// <summary>
        /// Defaults to Automatic, the enum's first value, if the window closes without any handler
        /// running, so only the dialog result tells that case apart.
        /// </summary>
        public PdfProcessingMode SelectedMode { get; private set; }

        public PdfUnifyModeSelectDialog() => InitializeComponent();

        private void CardAuto_Click(object sender, MouseButtonEventArgs e)
        {
            SelectedMode = PdfProcessingMode.Automatic;
            DialogResult = true;
        }

        private void CardManual_Click(object sender, MouseButtonEventArgs e)
        {
            SelectedMode = PdfProcessingMode.Manual;
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedMode = PdfProcessingMode.Cancelled;
            DialogResult = false;
        }
    }

    public enum PdfProcessingMode { Automatic, Manual, Cancelled }
}
