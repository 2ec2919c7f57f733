/*
 * Shows the given summary lines in a modal window and records whether the user accepted them, in
 * both Confirmed and the dialog result.
 */
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;

namespace VelviLin
{
    public partial class ImportAdvConfirmDialog : MetroWindow
    {
        /// <summary>
        /// Stays false when the window is closed by any route other than Da_Click.
        /// </summary>
        public bool Confirmed { get; private set; } = false;

        public ImportAdvConfirmDialog(List<string> summaryLines)
        {
            InitializeComponent();
            lstChanges.ItemsSource = summaryLines;
        }

        private void Da_Click(object sender, RoutedEventArgs e)
        {
            Confirmed = true;
            DialogResult = true;
            Close();
        }

        private void Nu_Click(object sender, RoutedEventArgs e)
        {
            Confirmed = false;
            DialogResult = false;
            Close();
        }
    }
}
