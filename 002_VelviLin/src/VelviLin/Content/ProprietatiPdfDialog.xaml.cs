/*
 * Shows a read-only table of properties for the open PDF, built from the view model and its base
 * document. The constructor adds rows in display order into the grid tabel, in three groups: file
 * and page facts, the Info metadata, then encryption, signature and edit state. Fixed-height
 * spacer rows separate the groups. Rand appends one grid row per call and places a label and a
 * selectable value box in it, so each row's position follows the order of the calls.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Motor;
using MahApps.Metro.Controls;

namespace VelviLin.Content;

/// <summary>Dialog cu proprietăţile fişierului PDF deschis: general, metadate
/// (Info) şi starea de securitate a documentului.</summary>
public partial class ProprietatiPdfDialog : MetroWindow
{
    public ProprietatiPdfDialog(PdfEditorViewModel vm, PdfPageItem? pagina, int index)
    {
        InitializeComponent();
        DocumentPdfium doc = vm.DocumentBaza;
        string cale = vm.FilePath ?? string.Empty;
        // The size of the file on disk wins; if the path does not exist (including the empty path
        // used when FilePath is null), it falls back to the length of the in-memory content, then
        // to 0.
        long marime = File.Exists(cale) ? new FileInfo(cale).Length : vm.ContinutBaza?.Length ?? 0;

        // An empty name or folder is not shown as blank, since Rand replaces null or whitespace
        // values with the "(necunoscut)" placeholder.
        Rand("Denumire:", Path.GetFileName(cale));
        Rand("Locaţie:", Path.GetDirectoryName(cale) ?? string.Empty);
        Rand("Dimensiune:", ProprietatiPdf.MarimeFisier(marime));
        Rand("Versiune PDF:", doc.VersiunePdf);
        Rand("Număr de pagini:", vm.PageCount.ToString());
        // The index is zero-based but is shown one-based, so index 0 is labelled as page 1.
        if (pagina is not null)
            Rand($"Dimensiune pagina {index + 1}", ProprietatiPdf.Dimensiuni(pagina.MarimePuncte));
        Separator();

        // These are the standard PDF Info keys; a missing or blank entry shows the placeholder.
        Rand("Titlu:", doc.Metadate("Title"));
        Rand("Autor:", doc.Metadate("Author"));
        Rand("Subiect:", doc.Metadate("Subject"));
        Rand("Cuvinte cheie:", doc.Metadate("Keywords"));
        Rand("Creator:", doc.Metadate("Creator"));
        Rand("Producător:", doc.Metadate("Producer"));
        // The raw date strings pass through DataLizibila before display.
        Rand("Creat:", ProprietatiPdf.DataLizibila(doc.Metadate("CreationDate")));
        Rand("Modificat:", ProprietatiPdf.DataLizibila(doc.Metadate("ModDate")));
        Separator();

        Rand("Protecţie:", vm.EsteCriptat ? "Criptat" : "Necriptat");
        // A count of zero is shown as a sentence instead of the digit 0.
        Rand("Semnături:", vm.NumarSemnaturi == 0
            ? "Nu conţine semnături digitale"
            : vm.NumarSemnaturi.ToString());
        Rand("Modificări:", vm.IsModified ? "Document modificat, nesalvat" : "Neschimbat");
    }

    /// <summary>Adaugă un rând „etichetă — valoare" în tabel. Valoarea e
    /// într-un TextBox read-only: selectabilă, copiabilă şi încadrată pe
    /// mai multe rânduri când e prea lungă.</summary>
    private void Rand(string eticheta, string? valoare)
    {
        // The new row's index is the row count taken before adding, and spacer rows count too. For
        // example, six rows plus one spacer give the next row index 7.
        int rand = tabel.RowDefinitions.Count;
        tabel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var titlu = new TextBlock
        {
            Text = eticheta,
            FontSize = 12,
            Margin = new Thickness(0, 3, 8, 3),
            Foreground = (Brush)FindResource("MahApps.Brushes.ThemeForeground")
        };
        // The value box has no border and a transparent background, so it reads like plain text.
        var textBox = new TextBox
        {
            Text = string.IsNullOrWhiteSpace(valoare) ? "(necunoscut)" : valoare,
            FontSize = 12,
            IsReadOnly = true,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 3, 0, 3),
            Padding = new Thickness(0),
            Foreground = (Brush)FindResource("MahApps.Brushes.Gray3")
        };

        Grid.SetRow(titlu, rand);
        Grid.SetRow(textBox, rand);
        // The label stays in the default column 0, and the value goes in column 1.
        Grid.SetColumn(textBox, 1);
        tabel.Children.Add(titlu);
        tabel.Children.Add(textBox);
    }

    /// <summary>Spaţiu vertical ÎNTRE rândurile tabelului.</summary>
    private void Separator() =>
        tabel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

    private void OnInchide(object sender, RoutedEventArgs e) => Close();
}
