using System;
using System.Windows;
using System.Windows.Controls;

namespace VelviLin
{
    /// <summary>
    /// Interaction logic for UnelteDocumenteView.xaml
    /// </summary>
    public partial class UnelteDocumenteView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first so the XAML Click bindings to these handlers are
        /// wired up.
        /// </summary>
        public UnelteDocumenteView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each handler only forwards to MainWindow.Instance, so the main window must exist before
        /// any button here is clicked.
        /// </summary>
        private void btnGenerareCGinf_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.GenereazaCGAuto();
        }

        private void btnActualizeazaSchitaNL_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ActualizeazaGeometrie();
        }

        /// <summary>
        /// async void is required by the WPF Click signature; an exception thrown after the await
        /// is not caught here and surfaces on the UI dispatcher.
        /// </summary>
        private async void btnActualizeazaIntravilan_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.Instance.ActualizeazaIntravilanAsync();
        }

        private async void btnReincarcaCG_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.Instance.ReincarcaCGAsync();
        }

        private void btnImportaIE_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ImportaIE();
        }

        private void btnExecutaPreseturi_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ExecutaPreseturi();
        }

        private async void btnOffsetIDcgxml_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.Instance.OffsetIdCgxmlAsync();
        }
    }
}
