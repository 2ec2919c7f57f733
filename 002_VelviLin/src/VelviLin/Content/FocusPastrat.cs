/*
 * Euristică zonă focus: determină dacă focusul tastaturii e în cadrul DataTemplate-ului unui răspuns.
 * Decorează DataTemplate cu {c:FocusPastrat Zona=True} pentru a marca zonele în care focusul se păstrează.
 * Traversează atât arborele vizual cât și logic (inclusiv elementele non-vizuale).
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace VelviLin.Content;

public static class FocusPastrat
{
    public static bool GetZona(DependencyObject element) => (bool)element.GetValue(ZonaProperty);

    public static void SetZona(DependencyObject element, bool valoare) => element.SetValue(ZonaProperty, valoare);

    /// <summary>
    /// The default is false, so only elements marked explicitly count as zones.
    /// </summary>
    public static readonly DependencyProperty ZonaProperty = DependencyProperty.RegisterAttached(baa.cal.NH(), typeof(bool), typeof(FocusPastrat), new(false));

    /// <summary>Pornește de la focus și urcă în arborele vizual + logic în căutarea unui ascendent marcat cu Zona=True.</summary>
    public static bool EsteInZona()
    {
        // With no focused element, or one that is not a DependencyObject, the method returns
        // false.
        if (Keyboard.FocusedElement is DependencyObject element)
        {
            // The loop stops at the first marked ancestor, or at the root, where both helpers
            // return null.
            while (element is not null)
            {
                if (GetZona(element))
                    return true;

                // VisualTreeHelper.GetParent throws for elements that are not Visual or Visual3D,
                // so content elements climb only the logical tree. When a visual has no visual
                // parent, the logical parent keeps the walk going past that break.
                element = element is Visual or Visual3D
                ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
            }
        }

        return false;
    }
}
