/*
 * A WPF dialog that collects settings for building adeverință notes: the source, an act number and
 * date, the search scope and whether to make individual PDFs. Radio-button events show, hide,
 * enable or dim the act panels. The date box rewrites typed digits into dd/MM/yyyy shape. OK
 * checks the act fields only for the Inscrieri source with a specific act, then fills Result.
 * Result stays null after Cancel, so callers should read it only when ShowDialog returns true.
 */
using MahApps.Metro.Controls;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PDFManager
{
    public partial class NotaAdeverintaSettingsDialog : MetroWindow
    {
        public NotaAdeverintaSettings Result { get; private set; }

        /// <summary>
        /// Set while the handler writes txtDataAct.Text, because that write raises TextChanged
        /// again.
        /// </summary>
        private bool _suppressDateFormatting;

        public NotaAdeverintaSettingsDialog()
        {
            InitializeComponent();
            rdoActSpecific.Checked += UpdateControlStates;
            rdoToateAdv.Checked += UpdateControlStates;
            rdoSourceDosar.Checked += UpdateSourceUi;
            rdoSourceInscrieri.Checked += UpdateSourceUi;
            // Run once after wiring so the panels match the radio states set in XAML before any
            // Checked event fires.
            UpdateControlStates();
            UpdateSourceUi();
        }

        private void UpdateControlStates(object sender, RoutedEventArgs e) => UpdateControlStates();

        private void UpdateSourceUi(object sender, RoutedEventArgs e) => UpdateSourceUi();

        private void UpdateControlStates()
        {
            // Returns early if the panel field is not assigned yet.
            if (panelActSpecific == null)
                return;
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked.
            bool actSpecific = rdoActSpecific.IsChecked == true;
            panelActSpecific.IsEnabled = actSpecific;
            panelActSpecific.Opacity = actSpecific ? 1.0 : 0.4;
        }

        private void UpdateSourceUi()
        {
            // The act-specific and search-mode sections apply only to the Inscrieri source.
            var visibility = rdoSourceInscrieri.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            hdrActSpecific.Visibility = visibility;
            panelActSpecific.Visibility = visibility;
            hdrModCautare.Visibility = visibility;
            panelModCautare.Visibility = visibility;
        }

        private void TxtDataAct_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressDateFormatting)
                return;

            // Non-digits are dropped and at most eight digits are kept. For example, "1203a20245"
            // becomes "12032024" and is shown as "12/03/2024", while "123" is shown as "12/3".
            var digits = new string(txtDataAct.Text.ToCharArray().Where(char.IsDigit).ToArray());
            if (digits.Length > 8)
                digits = digits.Substring(0, 8);

            var formatted = digits;
            if (digits.Length > 4)
            {
                formatted = digits.Substring(0, 2) + "/" + digits.Substring(2, 2) + "/" + digits.Substring(4);
            }
            else if (digits.Length > 2)
            {
                formatted = digits.Substring(0, 2) + "/" + digits.Substring(2);
            }

            _suppressDateFormatting = true;
            txtDataAct.Text = formatted;
            // Replacing Text resets the caret, so it is moved to the end to let typing continue.
            txtDataAct.CaretIndex = txtDataAct.Text.Length;
            _suppressDateFormatting = false;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            bool fromInscrieri = rdoSourceInscrieri.IsChecked == true;
            bool searchAllAdv = rdoToateAdv.IsChecked == true;

            // In every other case NrAct and DataAct are passed on unchecked and may be empty.
            if (fromInscrieri && !searchAllAdv)
            {
                if (string.IsNullOrWhiteSpace(txtNrAct.Text))
                {
                    MessageBox.Show("Introduceți nr. act.", "Parametru lipsă", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The exact pattern also rejects impossible dates such as 31/02/2024.
                if (!DateTime.TryParseExact(txtDataAct.Text.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    MessageBox.Show("Format dată invalid (zz/ll/aaaa).", "Format dată", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            Result = new NotaAdeverintaSettings
            {
                Source = rdoSourceDosar.IsChecked == true ? AdeverintaSource.Dosar : AdeverintaSource.Inscrieri,
                NrAct = txtNrAct.Text.Trim(),
                DataAct = txtDataAct.Text.Trim(),
                SearchAllAdv = searchAllAdv,
                GenerateIndividualPdfs = chkGenerateIndividual.IsChecked == true
            };
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public enum AdeverintaSource { Dosar, Inscrieri }

    public class NotaAdeverintaSettings
    {
        public AdeverintaSource Source { get; set; }
        public string NrAct { get; set; }
        public string DataAct { get; set; }
        public bool SearchAllAdv { get; set; }
        public bool GenerateIndividualPdfs { get; set; }
    }
}
