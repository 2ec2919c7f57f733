using System.Windows;
using System.Windows.Controls;

namespace VelviLin.Content;

/// <summary>
/// Cadrul comun al unui modul: butoanele din stânga, bara de file (<see cref="BaraFile"/>),
/// gazda documentului activ, panoul de încărcare și mesajul afișat când nu e deschis niciun document.
/// </summary>
public partial class CadruGazda : UserControl
{
    public CadruGazda()
    {
        InitializeComponent();
    }

    /// <summary>Banda de file (<see cref="BaraFile"/>) a cadrului.</summary>
    public BaraFile Bara => bara;

    /// <summary>Gazda documentului activ.</summary>
    public ContentControl Continut => continut;

    public StackPanel PanouIncarcare => panouIncarcare;
    public TextBlock TextIncarcare => txtIncarcare;
    public TextBlock TextGol => txtGol;

    /// <summary>
    /// Adaugă un buton în banda de butoane a cadrului — glif + text; <paramref name="meniu"/> =
    /// butonul deschide un meniu (afișează un indicator în dreapta textului).
    /// </summary>
    public Button AdaugaButon(string glif, string text, string tooltip, RoutedEventHandler click,
        bool meniu = false)
    {
        // Button content is the glyph, then the text, then an optional menu indicator in that
        // order.
        var continut = new StackPanel { Orientation = Orientation.Horizontal };
        continut.Children.Add(new TextBlock
        {
            Text = glif, FontFamily = new System.Windows.Media.FontFamily(Pictograme.Familie),
            FontSize = 13, VerticalAlignment = VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 0, 4, 0)
        });
        continut.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        // The indicator only marks the button visually. The click handler must open the menu
        // itself.
        if (meniu)
            continut.Children.Add(new TextBlock
            {
                Text = Pictograme.Deschide, FontFamily = new System.Windows.Media.FontFamily(Pictograme.Familie),
                FontSize = 8, VerticalAlignment = VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(4, 0, 0, 0)
            });
        var buton = new Button
        {
            Content = continut, ToolTip = tooltip, Style = (System.Windows.Style)Resources["StaticMenu"]
        };
        buton.Click += click;
        // Buttons are appended left to right in call order. There is no removal method, so each
        // call adds a new button.
        butoane.Children.Add(buton);
        return buton;
    }
}
