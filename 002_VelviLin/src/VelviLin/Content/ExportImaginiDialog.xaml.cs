/*
 * Collects image-export options and hands them back through Jpeg, Dpi and DoarSelectate once
 * DialogResult is true.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Pentru exportul paginilor ca imagini: formatul imaginii, rezoluția în dpi și intervalul paginilor.</summary>
public partial class ExportImaginiDialog : MetroWindow
{
    /// <summary>
    /// Looked up by cmbDpi.SelectedIndex, so each entry pairs with the combo item at the same
    /// position. Index 2 is 200 dpi.
    /// </summary>
    private static readonly int[] Rezolutii = [72, 150, 200, 300, 600];

    public bool Jpeg { get; private set; }
    public int Dpi { get; private set; }
    public bool DoarSelectate { get; private set; }

    public ExportImaginiDialog(int selectate, int total)
    {
        InitializeComponent();
        cmbDpi.SelectedIndex = 2; // 200 dpi
        rbSelectate.Content = selectate > 0 ? $"Obiectele selectate ({selectate})" : "Obiectele selectate (nici unul)";
        rbSelectate.IsEnabled = selectate > 0;
        rbToate.Content = $"Toate paginile ({total})";
        (selectate > 0 ? rbSelectate : rbToate).IsChecked = true;
    }

    private void Aplica_Click(object sender, RoutedEventArgs e)
    {
        // Any choice other than the JPEG button leaves Jpeg false.
        Jpeg = rbJpeg.IsChecked == true;
        Dpi = Rezolutii[cmbDpi.SelectedIndex];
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
