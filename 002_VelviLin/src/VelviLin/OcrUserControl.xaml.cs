using System.Windows;
using System.Windows.Controls;

namespace VelviLin
{
    /// <summary>
    /// Lista de imagini/pagini PDF pentru OCR — ItemsControl cu DataTemplateSelector
    /// </summary>
    public class OcrItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? ImageTemplate { get; set; }
        public DataTemplate? PdfPageTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Pattern order picks the template. An item of neither type falls through to the base
            // selector, which returns null.
            return item switch
            {
                OcrPdfPageItem => PdfPageTemplate,
                OcrImageItem => ImageTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
}
