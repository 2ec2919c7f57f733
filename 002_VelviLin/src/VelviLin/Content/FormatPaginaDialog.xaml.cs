/*
 * Fills the combo box from Formate in table order, so the selected index reads the chosen size
 * straight back in Aplica_Click. Landscape swaps width and height. The caller reads Format,
 * NumeFormat, DupaOrientare and DoarSelectate once DialogResult is true.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Formatul paginii: dimensiunea la care să fie scalate paginile, orientarea
/// și dacă se aplică doar paginilor selectate sau tuturor.</summary>
public partial class FormatPaginaDialog : MetroWindow
{
    /// <summary>
    /// Sizes are in points (1/72 inch). A4 at 595.28 × 841.89 pt is 210 × 297 mm.
    /// </summary>
    private static readonly (string Nume, double Latime, double Inaltime)[] Formate =
    [
        ("A4", 595.28, 841.89),
        ("A3", 841.89, 1190.55),
        ("A5", 419.53, 595.28),
        ("A2", 1190.55, 1683.78),
        ("A1", 1683.78, 2383.94),
        ("A0", 2383.94, 3370.39),
        ("Letter", 612, 792),
        ("Legal", 612, 1008)
    ];

    public System.Windows.Size Format { get; private set; }
    public bool DupaOrientare { get; private set; }
    public bool DoarSelectate { get; private set; }
    public string NumeFormat { get; private set; } = "";

    public FormatPaginaDialog(int selectate, int total)
    {
        InitializeComponent();
        foreach (var (nume, w, h) in Formate)
            cmbFormat.Items.Add($"{nume}   {w * 25.4 / 72:0} × {h * 25.4 / 72:0} mm");
        cmbFormat.SelectedIndex = 0;
        rbSelectate.Content = selectate > 0 ? $"Obiectele selectate ({selectate})" : "Obiectele selectate (nici unul)";
        rbSelectate.IsEnabled = selectate > 0;
        rbToate.Content = $"Toate paginile ({total})";
        (selectate > 0 ? rbSelectate : rbToate).IsChecked = true;
    }

    private void Aplica_Click(object sender, RoutedEventArgs e)
    {
        var (nume, latime, inaltime) = Formate[cmbFormat.SelectedIndex];
        NumeFormat = nume;
        // Only passed back to the caller; Format is computed the same way whatever this holds.
        DupaOrientare = rbDupaPagina.IsChecked == true;
        // Landscape swaps the pair, so A4 becomes 841.89 × 595.28.
        Format = rbPeisaj.IsChecked == true ? new System.Windows.Size(inaltime, latime) : new System.Windows.Size(latime, inaltime);
        DoarSelectate = rbSelectate.IsChecked == true;
        DialogResult = true;
        Close();
    }

    private void Anuleaza_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
