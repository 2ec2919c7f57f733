using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using RuleEngine;

namespace VelviLin.Content.Reguli;

/// <summary>
/// Diferențele dintre o copie și originalul ei de la server; utilizatorul alege pe care le preia.
/// </summary>
public partial class ComparaReguliDialog : MetroWindow
{
    private readonly List<RandDiferenta> _randuri;

    /// <summary>Diferențele bifate, de aplicat pe copie.</summary>
    public List<DiferentaReguli> DiferenteAlese { get; private set; } = new();

    /// <summary>Copia se marchează la zi față de original (amprenta curentă a sursei).</summary>
    public bool MarcheazaLaZi { get; private set; }

    public ComparaReguliDialog(string numeCopie, string numeSursa, List<DiferentaReguli> diferente,
        bool sursaSchimbata, DateTime? copiatLa, bool modificabil)
    {
        InitializeComponent();
        // The copy time is left out when it is unknown; otherwise it shows as day.month.year with
        // 24-hour time.
        txtIntro.Text = $"„{numeCopie}” este o copie a setului „{numeSursa}”"
            + (copiatLa is { } la ? $", făcută la {la:dd.MM.yyyy HH:mm}" : "")
            + (sursaSchimbata ? ". Originalul s-a schimbat de atunci." : ".");
        _randuri = diferente.Select(d => new RandDiferenta(d, modificabil)).ToList();
        lstDiferente.ItemsSource = _randuri;
        txtFaraDiferente.Visibility = _randuri.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Marking the copy as up to date is proposed only when the original has changed and the
        // copy can be modified. For a read-only copy, OK is also disabled, so the dialog only
        // shows the differences.
        chkMarcheazaLaZi.IsChecked = sursaSchimbata && modificabil;
        chkMarcheazaLaZi.IsEnabled = modificabil;
        btnOk.IsEnabled = modificabil;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // The results are set only on OK; closing any other way leaves DiferenteAlese empty and
        // MarcheazaLaZi false.
        DiferenteAlese = _randuri.Where(r => r.Aleasa).Select(r => r.Diferenta).ToList();
        MarcheazaLaZi = chkMarcheazaLaZi.IsChecked == true;
        DialogResult = true;
    }

    /// <summary>Un rând al listei: diferența și bifa ei.</summary>
    public sealed class RandDiferenta
    {
        public RandDiferenta(DiferentaReguli diferenta, bool modificabil)
        {
            Diferenta = diferenta;
            Modificabil = modificabil;
        }

        public DiferentaReguli Diferenta { get; }
        public bool Modificabil { get; }
        public bool Aleasa { get; set; }
        public string Locatie => Diferenta.Locatie;

        /// <summary>
        /// DoarInCopie is summarised from the copy's node. Every other type, including a changed
        /// rule, is summarised from the server's node, which must then be non-null.
        /// </summary>
        public string Titlu => Diferenta.Tip switch
        {
            TipDiferentaReguli.DoarPeServer => "Doar în original: " + DescriereRegula.Rezumat(Diferenta.NodServer!, Diferenta.Context),
            TipDiferentaReguli.DoarInCopie => "Doar în copie (se șterge): " + DescriereRegula.Rezumat(Diferenta.NodCopie!, Diferenta.Context),
            _ => "Schimbată: " + DescriereRegula.Rezumat(Diferenta.NodServer!, Diferenta.Context)
        };
    }
}
