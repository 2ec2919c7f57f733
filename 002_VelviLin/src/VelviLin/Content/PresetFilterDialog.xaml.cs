/*
 * Implements a dialog that chooses which documents a preset run should cover: documents with no
 * acts, documents with acts, or only those whose acts mention a chosen type. Any change to a
 * checkbox, radio button or combo box rebuilds a predicate from the current control states and
 * recounts the matching documents in the live counter. The OK button copies those same control
 * states into public properties and closes with a true DialogResult. Cancel closes with false and
 * leaves the properties at their defaults. ExportFilterDialog only holds the All/ByType mode enum
 * that the dialog reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DocumentManager;
using MahApps.Metro.Controls;

namespace VelviLin.Content
{
    public partial class PresetFilterDialog : MetroWindow
    {
        private readonly IEnumerable<CGXmlDoc> _docs;

        public bool ExecutaFaraDate { get; private set; }
        public bool ExecutaActe { get; private set; }
        public ExportFilterDialog.ActFilterMode FiltruMod { get; private set; }
        public bool TipActInclude { get; private set; } = true;
        public string TipActSelectat { get; private set; }

        public PresetFilterDialog(IEnumerable<CGXmlDoc> docs)
        {
            InitializeComponent();
            _docs = docs;

            cmbIncludeExclude.ItemsSource = new List<string> { "Include", "Exclude" };
            cmbIncludeExclude.SelectedIndex = 0;
            
            // The act types offered are the preset keys, sorted. The first one is selected only
            // when at least one preset exists.
            var tipuri = VelviLin.Services.FilterPresetService.Instance.presets.Keys.OrderBy(x => x).ToList();
            cmbTipAct.ItemsSource = tipuri;
            if (tipuri.Count > 0) cmbTipAct.SelectedIndex = 0;

            rdoToate.IsChecked = true;

            chkActe.Checked += ChkActe_Changed;
            chkActe.Unchecked += ChkActe_Changed;
            chkFaraDate.Checked += (d, e) => ActualizeazaNumar();
            chkFaraDate.Unchecked += (d, e) => ActualizeazaNumar();
            rdoToate.Checked += (d, e) => ActualizeazaNumar();
            rdoTipAct.Checked += (d, e) => ActualizeazaNumar();

            ActualizeazaNumar();
        }

        private void ChkActe_Changed(object d, RoutedEventArgs e)
        {
            // Returns early if the panel is not available, so no recount happens.
            if (panelAdv == null) return;
            bool acteChecked = chkActe.IsChecked == true;
            panelAdv.IsEnabled = acteChecked;
            panelAdv.Opacity = acteChecked ? 1.0 : 0.4;
            ActualizeazaNumar();
        }

        private void Filtru_SelectionChanged(object d, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Picking a type while "all" is checked switches to by-type mode instead. Setting
            // IsChecked raises rdoTipAct.Checked, which already recounts, so returning here avoids
            // counting twice.
            if (rdoTipAct != null && rdoTipAct.IsChecked != true)
            {
                rdoTipAct.IsChecked = true;
                return;
            }
            ActualizeazaNumar();
        }

        private void ActualizeazaNumar()
        {
            if (txtCount == null || _docs == null) return;

            var filtru = ConstruiesteFiltru();
            // Each recount runs the predicate over the whole document sequence.
            int count = _docs.Count(filtru);
            txtCount.Text = $"{count} {(count == 1 ? "fișier" : "fișiere")}";
        }

        /// <summary>
        /// Reads the control states once, so the returned predicate does not track later UI
        /// changes. A document with a missing or empty Acte passes only when the no-data box is
        /// checked. A document with acts passes only when the acts box is checked.
        /// </summary>
        private Func<CGXmlDoc, bool> ConstruiesteFiltru()
        {
            bool faraDate = chkFaraDate.IsChecked == true;
            bool acte = chkActe.IsChecked == true;
            var mod = rdoTipAct.IsChecked == true ? ExportFilterDialog.ActFilterMode.ByType : ExportFilterDialog.ActFilterMode.All;
            bool include = cmbIncludeExclude.SelectedIndex == 0;
            string tipSelectat = cmbTipAct.SelectedItem as string;

            return (d) =>
            {
                // Acte check
                bool areAct = d.dosar != null && !string.IsNullOrEmpty(d.dosar.Acte);

                // Fără date check
                if ((d.dosar == null || string.IsNullOrEmpty(d.dosar.Acte)) && faraDate) return true;

                if (areAct && acte)
                {
                    if (mod == ExportFilterDialog.ActFilterMode.All) return true;
                    // In by-type mode with no type selected, every document with acts is rejected,
                    // even in Exclude mode.
                    if (string.IsNullOrEmpty(tipSelectat)) return false;
                    // The type is matched as a case-insensitive substring. With Acte "Contract
                    // vanzare" and type "contract", Include counts the document and Exclude drops
                    // it.
                    bool match = d.dosar.Acte.Contains(tipSelectat, StringComparison.OrdinalIgnoreCase);
                    return include ? match : !match;
                }

                return false;
            };
        }

        /// <summary>
        /// Stores the same control states that ConstruiesteFiltru reads, so a caller can apply the
        /// filter shown in the counter.
        /// </summary>
        private void BtnOk_Click(object d, RoutedEventArgs e)
        {
            ExecutaFaraDate = chkFaraDate.IsChecked == true;
            ExecutaActe = chkActe.IsChecked == true;
            FiltruMod = rdoTipAct.IsChecked == true ? ExportFilterDialog.ActFilterMode.ByType : ExportFilterDialog.ActFilterMode.All;
            TipActInclude = cmbIncludeExclude.SelectedIndex == 0;
            TipActSelectat = cmbTipAct.SelectedItem as string;
            DialogResult = true;
            Close();
        }

        private void BtnAnuleaza_Click(object d, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public static class ExportFilterDialog
    {
        public enum ActFilterMode { All, ByType }
    }
}
