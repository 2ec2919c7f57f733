using System.Windows.Controls;
using VelviLin.Core.PdfEditor;
using MahApps.Metro.Controls.Dialogs;

namespace VelviLin.Content;

/// <summary>
/// Dialog position picker for inserting pages into a PDF.
/// Shows all current pages and lets the user choose where to insert.
/// </summary>
public partial class InsertPositionDialog
{
    private readonly int _paginiSursa;

    /// <summary>0-based display index of the chosen insert position.</summary>
    public int SelectedDisplayIndex { get; private set; } = -1;

    /// <summary>
    /// Paginile documentului-sursă pentru inserare parțială, sau null dacă
    /// se inserează tot.
    /// </summary>
    public List<int> PaginiAlese { get; private set; }

    /// <param name="currentPageCount">Total number of pages currently in the document.</param>
    /// <param name="headerText">Text shown at the top of the dialog.</param>
    /// <param name="pozitieImplicita">Indexul de afișare preselectat (0 = înainte de primul, currentPageCount = după ultimul); implicit la final.</param>
    public InsertPositionDialog(int currentPageCount, string headerText, int pozitieImplicita = -1,
                                int paginiSursa = 0, bool faraPozitie = false)
    {
        InitializeComponent();
        txtHeader.Text = headerText;
        _paginiSursa = paginiSursa;

        // Build position list: index 0 = before page 1, ..., currentPageCount = after last page
        var positions = new List<string> { baa.cal.aQT() };
        for (var i = 1; i <= currentPageCount; i++) positions.Add(baa.cal.ME() + i);

        cmbPosition.ItemsSource = positions;
        // The default of -1 selects the last entry, "after the last page". Larger values are
        // clamped, e.g. 5 pages give 6 entries, so anything above 5 becomes 5.
        cmbPosition.SelectedIndex = pozitieImplicita >= 0
            ? Math.Min(pozitieImplicita, positions.Count - 1)
            : positions.Count - 1;

        // With the position panel hidden, SelectedDisplayIndex is still read from the preselected
        // combo entry.
        if (faraPozitie)
        {
            panouPozitie.Visibility = System.Windows.Visibility.Collapsed;
            btnOk.Content = baa.cal.aQt();
            Title = baa.cal.aQU();
        }

        if (paginiSursa > 0)
        {
            panouPagini.Visibility = System.Windows.Visibility.Visible;
            rbToate.Content = paginiSursa == 1
                ? baa.cal.aQV()
                : baa.cal.aQu() + paginiSursa + baa.cal.Mc();
        }
    }

    /// <summary>
    /// Focusing the range box selects the range option, so typing a range is enough to choose it.
    /// </summary>
    private void Interval_GotFocus(object d, System.Windows.RoutedEventArgs e) => rbInterval.IsChecked = true;

    private void Ok_Click(object d, System.Windows.RoutedEventArgs e)
    {
        // PaginiAlese stays null when every page is taken or when there are no source pages.
        if (_paginiSursa > 0 && rbInterval.IsChecked == true)
        {
            PaginiAlese = TiparirePdf.IntervalPagini(txtInterval.Text, _paginiSursa);
            // A null result means the range text was rejected. The dialog stays open and shows the
            // valid page count.
            if (PaginiAlese == null)
            {
                txtEroare.Text = baa.cal.aQv() + _paginiSursa + baa.cal.aQW();
                txtEroare.Visibility = System.Windows.Visibility.Visible;
                return;
            }
        }
        SelectedDisplayIndex = cmbPosition.SelectedIndex;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object d, System.Windows.RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
