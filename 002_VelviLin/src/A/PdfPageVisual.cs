/*
 * Draws a PDF page's annotations by handing its own drawing context, page item and current
 * rendered size to the shared VizualizatorPdf whenever WPF renders the element.
 */
using System.Windows;
using System.Windows.Media;
using VelviLin.Content;
using VelviLin.Core.PdfEditor;

namespace A
{
    internal sealed class PdfPageVisual : FrameworkElement
    {
        private readonly VizualizatorPdf _vizualizator;
        private readonly PdfPageItem _pagina;

        public PdfPageVisual(VizualizatorPdf vizualizator, PdfPageItem pagina)
        {
            _vizualizator = vizualizator;
            _pagina = pagina;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Skips drawing until layout has given the element a positive size.
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;

            _vizualizator.DeseneazaAdnotari(dc, _pagina, new Size(ActualWidth, ActualHeight));
        }
    }
}
