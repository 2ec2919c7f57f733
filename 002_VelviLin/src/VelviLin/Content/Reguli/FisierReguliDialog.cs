using System;
using System.Windows;
using MahApps.Metro.Controls;
using RuleEngine;

namespace VelviLin.Content.Reguli;

/// <summary>
/// Dialogul pentru crearea sau redenumirea unui set de reguli.
/// La creare, setul poate porni gol sau ca și copie a unui set existent.
/// </summary>
public partial class FisierReguliDialog : MetroWindow
{
    private readonly string _folderSector;
    private readonly ModFisierReguli _mod;
    private readonly SetReguli? _redenumit;

    public string Nume { get; private set; } = null!;
    public string? Descriere { get; private set; }
    /// <summary>
    /// Setul copiat — <c>null</c> = set gol sau redenumire.
    /// </summary>
    public SetReguli? Sursa { get; private set; }
    /// <summary>Starea opțiunii de oprire a originalului, pentru un set sursă de la server.</summary>
    public bool OpresteOriginalul { get; private set; }

    /// <param name="seturi">Seturile care se pot copia (la redenumire: null).</param>
    /// <param name="sursa">Setul propus ca sursă a copiei, sau setul redenumit.</param>
    public FisierReguliDialog(string folderSector, ModFisierReguli mod, List<SetReguli>? seturi,
        SetReguli? sursa, string? descriere)
    {
        InitializeComponent();
        _folderSector = folderSector;
        _mod = mod;
        _redenumit = mod == ModFisierReguli.Redenumire ? sursa : null;

        // doar seturile citite fără eroare pot fi copiate
        foreach (var set in (seturi ?? new List<SetReguli>()).Where(s => s.Continut != null))
            cmbSursa.Items.Add(new SursaItem(set, set.Sursa == SursaSetReguli.Server ? set.Nume + " (server)" : set.Nume));

        txtIntro.Text = mod switch
        {
            ModFisierReguli.Redenumire => $"Numele nou al setului „{sursa?.Nume}”.",
            ModFisierReguli.Copie => "Setul nou pornește ca o copie a setului ales.",
            _ => "Setul nou se creează în folderul sectorului."
        };
        pnlSursa.Visibility = mod == ModFisierReguli.Redenumire ? Visibility.Collapsed : Visibility.Visible;
        txtDescriere.Text = descriere ?? "";
        if (mod == ModFisierReguli.Redenumire)
            txtNume.Text = sursa?.Nume ?? "";
        else
        {
            var propus = cmbSursa.Items.OfType<SursaItem>().FirstOrDefault(i => ReferenceEquals(i.Set, sursa));
            cmbSursa.SelectedItem = propus;
            txtNume.Text = SeturiReguli.NumeLiber(_folderSector,
                propus != null ? propus.Set.Nume + FisiereReguli.Original : FisiereReguli.Prefix);
            (propus != null ? rbCopie : rbGol).IsChecked = true;
        }
        ActualizeazăStare();
    }

    /// <summary>Sursa aleasă la cazul „copiază”, sau <c>null</c> (gol / redenumire).</summary>
    private SetReguli? SursaAleasa =>
        rbCopie.IsChecked == true ? (cmbSursa.SelectedItem as SursaItem)?.Set : null;

    private void RbSursa_Checked(object sender, RoutedEventArgs e)
        => ActualizeazăStare();

    private void CmbSursa_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Copia unui set sugerează numele originalului urmat de sufix
        // — dar numai dacă utilizatorul nu a ales el un nume.
        if (_mod != ModFisierReguli.Redenumire && SursaAleasa is { } sursa
            && IsLoaded
            && (txtNume.Text.EndsWith(FisiereReguli.Original, StringComparison.Ordinal)
                || txtNume.Text.StartsWith(FisiereReguli.Prefix, StringComparison.Ordinal)))
        {
            // The suggested name is passed through NumeLiber so the copy gets a name not already
            // taken in this sector folder. IsLoaded keeps selection changes made during setup from
            // overwriting the initial name.
            txtNume.Text = SeturiReguli.NumeLiber(_folderSector, sursa.Nume + FisiereReguli.Original);
        }

        ActualizeazăStare();
    }

    /// <summary>Activează alegerea sursei și opțiunea de oprire a originalului.</summary>
    private void ActualizeazăStare()
    {
        // Handlers can run while the XAML is still loading, before later controls are assigned, so
        // this returns until they exist.
        if (cmbSursa == null || pnlOriginal == null)
            return;
        cmbSursa.IsEnabled = rbCopie.IsChecked == true;
        var srv = SursaAleasa;
        // Opțiunea apare doar dacă sursa e un set provenit de la server.
        pnlOriginal.Visibility = _mod != ModFisierReguli.Redenumire && srv is { Sursa: SursaSetReguli.Server }
            ? Visibility.Visible
            : Visibility.Collapsed;
        // A source that is not active cannot be switched off, so the box is disabled and cleared.
        // A tick left from an earlier source is therefore never submitted.
        chkOpresteOriginalul.IsEnabled = srv?.Activ ?? false;
        if (srv is { Activ: false })
            chkOpresteOriginalul.IsChecked = false;
        ActualizeazăValidare();
    }

    private void TxtNume_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        => ActualizeazăValidare();

    private void ActualizeazăValidare()
    {
        if (txtProblemaNume == null)
            return;
        var problema = SeturiReguli.ProblemaNume(_folderSector, txtNume.Text, _redenumit?.Cale);
        txtProblemaNume.Text = problema ?? "";
        txtProblemaNume.Visibility = problema == null ? Visibility.Collapsed : Visibility.Visible;
        // OK needs a valid name. When copying, it also needs a chosen source. A rename ignores the
        // source choice.
        btnOk.IsEnabled = problema == null
            && ((rbCopie.IsChecked != true || SursaAleasa != null) || _mod == ModFisierReguli.Redenumire);
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        Nume = txtNume.Text.Trim();
        Descriere = string.IsNullOrWhiteSpace(txtDescriere.Text) ? null : txtDescriere.Text.Trim();
        // A rename never carries a source, even if the copy option was left selected.
        Sursa = _mod == ModFisierReguli.Redenumire ? null : SursaAleasa;
        // This is true only for a server source, so a checkbox left ticked for another kind of set
        // has no effect.
        OpresteOriginalul = Sursa is { Sursa: SursaSetReguli.Server }
            && chkOpresteOriginalul.IsChecked == true;
        DialogResult = true;
    }

    /// <summary>Intrarea din combo: setul și eticheta afișată.</summary>
    private sealed record SursaItem(SetReguli Set, string Text)
    {
        /// <summary>
        /// The ComboBox shows items through ToString, so this supplies the visible label.
        /// </summary>
        public override string ToString() => Text;
    }
}
