/*
 * WPF converters and template selectors for the CGXML editor's bindings. A problem's NivelProblema
 * is mapped to a brush, a glyph and a border thickness, plain values to visibility or a negated
 * bool, and entities and fields to data templates. Brushes and templates are looked up when the
 * conversion runs, so a missing resource yields Transparent or null instead of an exception. Only
 * InversBool converts back; the others return Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VelviLin.Core.CgxmlEditor;
using static baa.cal;

namespace VelviLin.Content.Cgxml
{
    /// <summary>Pensula din resursele aplicației pentru nivelul problemei; transparent altfel.</summary>
    public sealed class NivelLaPensula : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NivelProblema n)
            {
                // A level outside the three named cases gets no key and ends at Transparent.
                string? cheie = n switch
                {
                    NivelProblema.Eroare => wZ(),
                    NivelProblema.Avertisment => Sw(),
                    NivelProblema.Informare => aby(),
                    _ => null
                };
                // A null Application.Current, a missing key or a resource that is not a Brush all
                // fall through to Transparent.
                if (cheie != null && (Application.Current?.TryFindResource(cheie) as System.Windows.Media.Brush) is { } p) return p;
            }
            return System.Windows.Media.Brushes.Transparent;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Glifa afișată pentru nivelul problemei.</summary>
    public sealed class NivelLaGlif : IValueConverter
    {
        /// <summary>
        /// Unknown levels and values that are not a NivelProblema share the last literal.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is NivelProblema n ? n switch
            {
                NivelProblema.Eroare => @"",
                NivelProblema.Avertisment => @"",
                NivelProblema.Informare => @"",
                _ => @""
            } : @"";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Vizibil când valoarea nu e „nimic"; cu parametrul de inversare, pe dos.</summary>
    public sealed class VizibilDaca : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: null, false, "" or "  ", 0 and an empty collection all give false; any
            // other object, such as a double 0.0, gives true.
            bool exista = value switch
            {
                null => false,
                bool b => b,
                string s => !string.IsNullOrWhiteSpace(s),
                int i => i != 0,
                System.Collections.ICollection col => col.Count > 0,
                _ => true
            };
            // Only a string parameter equal to the value returned by EC() inverts the result; any
            // other parameter is ignored.
            if (parameter is string cheie && cheie == EC()) exista = !exista;
            return exista ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Grosimea ramei din panou: mai groasă la erori și avertismente.</summary>
    public sealed class NivelLaGrosime : IValueConverter
    {
        /// <summary>
        /// Eroare and Avertisment get 2; Informare, other levels and values that are not a level
        /// get 1.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is NivelProblema n && n is NivelProblema.Eroare or NivelProblema.Avertisment ? new Thickness(2) : new Thickness(1);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>Șablonul paginii, căutat în resurse după tipul entității.</summary>
    public sealed class SelectorPagina : DataTemplateSelector
    {
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // A null template leaves WPF to use its default presentation.
            if (item is not EntitateVM e || container is not FrameworkElement el) return null;
            string cheie = e.Tip switch
            {
                TipEntitate.Document => aVE(),
                TipEntitate.Teren => aVe(),
                TipEntitate.Plan => aVF(),
                TipEntitate.GrupParcele => aVf(),
                TipEntitate.Parcela => aVG(),
                TipEntitate.GrupCladiri => aVg(),
                TipEntitate.Cladire => aVH(),
                TipEntitate.GrupInscrieri => aVh(),
                TipEntitate.Inscriere => aVI(),
                TipEntitate.Persoana => aVi(),
                _ => aVE()
            };
            // TryFindResource searches from the container up to application resources, so a
            // template defined closer to the page takes precedence. An unlisted Tip falls back to
            // the Document key.
            return el.TryFindResource(cheie) as DataTemplate;
        }
    }

    /// <summary>Negația unei valori bool.</summary>
    public sealed class InversBool : IValueConverter
    {
        /// <summary>
        /// Anything that is not true, null included, becomes true. The same rule applies in both
        /// directions, so a two-way binding works.
        /// </summary>
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>Cadrul fiecărui câmp; CampBifa primește cadrul lui.</summary>
    public sealed class SelectorCadruCamp : DataTemplateSelector
    {
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (container is not FrameworkElement el) return null;
            // CampBifa gets its own frame; every other item, including a null one, gets the common
            // frame.
            var cheie = item is CampBifa ? aVj() : aVJ();
            return el.TryFindResource(cheie) as DataTemplate;
        }
    }

    /// <summary>Editorul câmpului, după tipul lui.</summary>
    public sealed class SelectorEditorCamp : DataTemplateSelector
    {
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (container is not FrameworkElement el) return null;
            // Multi-line CampText is checked before the switch, because the CampText case would
            // otherwise catch it. Unknown field types get a null key and therefore no template.
            var cheie = (item as CampText)?.Multilinie == true ? aVK() : item switch
            {
                CampText => aVk(),
                CampBifa => aVL(),
                CampLista => aVl(),
                CampData => aVM(),
                CampOptiuni => aVm(),
                _ => null
            };
            return cheie == null ? null : el.TryFindResource(cheie) as DataTemplate;
        }
    }
}
