/*
 * Confirmation dialog for deleting a layer: it shows the object count, types and any set states,
 * and records in Mod whether to delete the objects or move them to layer 0.
 */
using System.Collections.Generic;
using System.Windows;
using VelviLin.Core.DxfEditor.Commands;

namespace VelviLin.Content;

/// <summary>
/// Dialogul de confirmare pentru stergerea unui layer.
/// </summary>
public partial class StergeLayerDialog : Window
{
    public StergeLayerDialog(string layerName, int obiecte, string tipuri, IReadOnlyList<string> stari)
    {
        InitializeComponent();
        txtTitlu.Text = "Stergi layerul " + layerName + ".";

        // For an empty layer there is nothing to move, so the move button is hidden and the delete
        // button drops the "with everything" wording.
        if (obiecte > 0)
        {
            txtContinut.Text = $"Layerul contine {obiecte} obiect(e) ({tipuri}).";
            btnCuObiecte.Content = "Sterge layerul cu tot";
        }
        else
        {
            txtContinut.Text = "Layerul este gol.";
            btnCuObiecte.Content = "Sterge layerul";
            btnMuta.Visibility = Visibility.Collapsed;
        }

        if (stari.Count > 0)
        {
            txtStari.Text = "Layerul are stari setate: " + string.Join(", ", stari) +
                            "\n(comanda layerul sterge nu permite; asistentul curata)";
            txtStari.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Stays null when the user cancels or closes the window; set only by the two delete choices.
    /// </summary>
    public ModStergereLayer? Mod { get; private set; }

    private void StergeCuTot_Click(object d, RoutedEventArgs e)
    {
        Mod = ModStergereLayer.CuEntitati;
        // Setting DialogResult on a window opened with ShowDialog also closes it.
        DialogResult = true;
    }

    private void MutaPeLayer0_Click(object d, RoutedEventArgs e)
    {
        Mod = ModStergereLayer.MutaPeLayer0;
        DialogResult = true;
    }

    private void Renunta_Click(object d, RoutedEventArgs e) => DialogResult = false;
}
