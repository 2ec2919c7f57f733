/*
 * Asks for a compression level before the document is shrunk, and shows the current size. Optiuni
 * starts at Medie and holds the user's choice only after OnOk sets DialogResult to true; callers
 * read it once the dialog has closed.
 */
using System.Windows;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Alegerea nivelului de compresie pentru reducerea mărimii
/// documentului.</summary>
public partial class ReducereMarimeDialog : MetroWindow
{
    public OptiuniCompresie Optiuni { get; private set; } = OptiuniCompresie.Medie;

    public ReducereMarimeDialog(long marimeCurenta)
    {
        InitializeComponent();
        txtMarime.Text = $"Documentul curent are {ProprietatiPdf.MarimeFisier(marimeCurenta)}.";
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // Usoara is checked first, then Puternica; if neither is checked, the choice is Medie.
        Optiuni = rbUsoara.IsChecked == true ? OptiuniCompresie.Usoara
                : rbPuternica.IsChecked == true ? OptiuniCompresie.Puternica
                : OptiuniCompresie.Medie;
        DialogResult = true;
        Close();
    }

    private void OnAnuleaza(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
