/*
 * Supports the PDF editor view with a toolbar fit test, a bulk show/hide setter, a debounced
 * search trigger and two small records for page images and selected annotations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;
using Microsoft.Win32;

namespace VelviLin.Content
{
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        private bool BaraIncape()
        {
            barUnelte.UpdateLayout();

            // Measuring with unlimited space yields the width the toolbar would take if
            // unconstrained.
            barUnelte.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // For example, a desired width of 620 against 600 available returns false.
            return barUnelte.DesiredSize.Width <= barUnelte.ActualWidth;
        }

        internal static void SeteazaVizibilitate(IEnumerable<FrameworkElement> elemente, bool vizibil)
        {
            foreach (FrameworkElement element in elemente)
            {
                element.Visibility = vizibil ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void TemporizatorCautare_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each timer start trigger at most one search.
            _temporizatorCautare.Stop();

            // The search task is not awaited.
            _ = CautaAsync(false);
        }

        private sealed record ImaginePagina(byte[] Octeti, int Latime, int Inaltime);

        private sealed record AdnotareSelectata(PdfPageItem Pagina, Adnotare Adnotare, AdnotareStraina Straina);
    }
}
