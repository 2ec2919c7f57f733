/*
 * Connects DXF editor toolbar actions to their dialogs and tool classes. Every handler returns at
 * once when no document is open. PFTP, Compare IE and layer deletion send their changes through
 * the view model's command manager, so they can be undone. The CARE-style tools go through
 * RuleazaUnealta instead: they edit the document in place, after which the view model is rebuilt
 * and the document marked modified. Geometry correction and validation switch to the assembly-wide
 * variant whenever the view model holds references, and dialog layer names come from the
 * application config via LayerConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using netDxf.Entities;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Helpers;

namespace VelviLin.Content
{
    /// <summary>Legarea uneltelor de desen (PFTP, compararea IE, ștergerea unui layer, uneltele stil CARE) de editor.</summary>
    public partial class DxfEditorView
    {
        /// <summary>
        /// A missing key and a null value both give an empty name instead of null.
        /// </summary>
        private static string LayerConfig(string cheie) => ConfigLoader.Config.values.GetValueOrDefault(cheie, "") ?? "";

        private void Pftp_Click(object sender, RoutedEventArgs e)
        {
            var doc = _vm.Document;
            if (doc == null) return;
            // The dialog gets the parcel layer name and the cadastral-number layer name from the
            // config.
            var dialog = new PftpCalculatorDialog(doc, LayerConfig("layerName_parcele"), LayerConfig("layerName_nrcad")) { Owner = Window.GetWindow(this) };
            // Nothing changes if the dialog is cancelled, DeAdaugat is false, or there is no
            // result.
            if (dialog.ShowDialog() != true || !dialog.DeAdaugat || dialog.Rezultat is not { } rezultat) return;
            // Textele noi (și layerul lor) intră în document; codurile înlocuite ies, totul într-o singură comandă.
            if (rezultat.LayerNou != null) rezultat.LayerNou = doc.Layers.Add(rezultat.LayerNou);
            // New texts whose layer carries the new layer's name are pointed at that returned
            // instance.
            foreach (var text in rezultat.TexteNoi.Where(t => rezultat.LayerNou != null && t.Layer?.Name == rezultat.LayerNou.Name))
                text.Layer = rezultat.LayerNou;
            // The command's name appends the layer name to "PFTP ", which labels the step in undo
            // history.
            _vm.CommandManager.Execute(new ReplaceEntitiesCommand(_vm, rezultat.TexteInlocuite,
                rezultat.TexteNoi.Cast<EntityObject>().ToList(), "PFTP " + rezultat.NumeLayer));
            DesenCVM();
            MessageManager.SendStatus($"PFTP: {rezultat.TexteNoi.Count} text(e) adăugate, {rezultat.TexteInlocuite.Count} înlocuite.", Brushes.Green);
        }

        private void CompareIe_Click(object sender, RoutedEventArgs e)
        {
            var doc = _vm.Document;
            if (doc == null) return;
            var dialog = new CompareIeDialog(LayerConfig("layerName_nrcad"), GenereazaGeometriiIeTool.LayerTexte) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true || dialog.InputDocument == null) return;
            try
            {
                var rezultat = CompareIeTool.Compare(doc, dialog.InputDocument, dialog.InputTextLayer, dialog.MainSearchLayers, GenereazaGeometriiIeTool.LayerTeren);
                // Clones are pasted only when there are some, so a comparison with no clones adds
                // no empty undo step.
                if (rezultat.Clones.Count > 0)
                    _vm.CommandManager.Execute(new PasteEntitiesCommand(_vm, rezultat.Clones, doc));
                DesenCVM();
                // The status is green only when no text is missing.
                MessageManager.SendStatus($"Compară IE: {rezultat.ScannedTexts} texte, {rezultat.MatchedTexts} găsite, {rezultat.Missing.Count} lipsă.",
                    rezultat.Missing.Count == 0 ? Brushes.Green : Brushes.Orange);
            }
            catch (Exception ex)
            {
                AnuntaEroareEditor(ex);
            }
        }

        private void StergeLayer_Click(object sender, RoutedEventArgs e)
        {
            var doc = _vm.Document;
            // The layer comes from the DataContext of the clicked element. The handler returns
            // silently if that is not an EditorLayer or if the document has no layer by that name.
            if (doc == null || (sender as FrameworkElement)?.DataContext is not EditorLayer layer || doc.Layers[layer.Name] == null) return;
            // Layer "0" is the DXF default layer and is always refused here.
            if (layer.Name == "0")
            {
                MessageManager.SendStatus("Layerul 0 nu se poate șterge.", Brushes.Orange);
                return;
            }
            var d = doc.Entities;
            // Counts only entities from these seven collections for the dialog; entities of other
            // kinds on the layer are not included in the count.
            var pe = d.Polylines2D.Cast<EntityObject>().Concat(d.Polylines3D).Concat(d.Lines).Concat(d.Texts).Concat(d.MTexts)
                .Concat(d.Points).Concat(d.Inserts).Where(x => x.Layer?.Name == layer.Name).ToList();
            // Groups by runtime type name, producing text such as "3 Polyline2D, 1 Text" for the
            // dialog.
            string tipuri = string.Join(", ", pe.GroupBy(x => x.GetType().Name).Select(g => $"{g.Count()} {g.Key}"));
            // Names of the layer states that list this layer, so the dialog can show which states
            // are affected.
            var stari = doc.Layers.StateManager.Where(s => s.Properties.Keys.Contains(layer.Name)).Select(s => s.Name).ToList();
            var dialog = new StergeLayerDialog(layer.Name, pe.Count, tipuri, stari) { Owner = Window.GetWindow(this) };
            // The mode chosen in the dialog is passed to DeleteLayerCommand; cancelling, or
            // choosing no mode, deletes nothing.
            if (dialog.ShowDialog() != true || dialog.Mod is not { } mod) return;
            _vm.CommandManager.Execute(new DeleteLayerCommand(_vm, layer.Name, mod));
            DesenCVM();
        }

        /// <summary>Rulează o unealtă stil CARE pe desen, apoi reface vederea și marchează desenul modificat.</summary>
        private void RuleazaUnealta(string nume, Func<netDxf.DxfDocument, string> unealta)
        {
            var doc = _vm.Document;
            if (doc == null) return;
            try
            {
                // The tool edits the document directly and returns a summary. The view model does
                // not see those edits until RebuildFromDocument runs.
                string rezultat = unealta(doc);
                _vm.RebuildFromDocument();
                _vm.MarcheazaModificat(doc);
                DesenCVM();
                // For example, a tool returning "4 numere noi" gives "Numerotare parcele: 4 numere
                // noi". An empty result shows only the name.
                MessageManager.SendStatus(nume + (string.IsNullOrEmpty(rezultat) ? "" : ": " + rezultat), Brushes.Green);
            }
            catch (Exception ex)
            {
                AnuntaEroareEditor(ex);
            }
        }

        private void Numeroteaza_Click(object sender, RoutedEventArgs e)
            => RuleazaUnealta("Numerotare parcele", d => DxfEditorCustomTools.NumeroteazaParcele(d) + " numere noi");

        private void CorecteazaGeometrii_Click(object sender, RoutedEventArgs e)
        {
            // With references loaded, the assembly variant works on the view model and ignores the
            // lambda's document argument.
            if (_vm.Referinte.Count > 0) RuleazaUnealta("Corectare geometrii", _ => DxfEditorCustomTools.CorecteazaGeometriiPeAnsamblu(_vm) + " corecții");
            else RuleazaUnealta("Corectare geometrii", d => DxfEditorCustomTools.CorecteazaGeometrii(d) + " corecții");
        }

        private void ValideazaGeometrii_Click(object sender, RoutedEventArgs e)
        {
            var doc = _vm.Document;
            if (doc == null) return;
            try
            {
                // Unlike RuleazaUnealta, validation is not followed by a rebuild or a modified
                // flag.
                if (_vm.Referinte.Count > 0) DxfEditorCustomTools.ValideazaGeometriiPeAnsamblu(_vm);
                else DxfEditorCustomTools.ValideazaDxf(doc);
            }
            catch (Exception ex)
            {
                AnuntaEroareEditor(ex);
            }
        }

        private void Observatii_Click(object sender, RoutedEventArgs e)
            => RuleazaUnealta("Observații teren", d => DxfEditorCustomTools.AdaugaObservatii(d) + " parcele");

        private void Subparcele_Click(object sender, RoutedEventArgs e)
            => RuleazaUnealta("Suprafețe subparcele", d => DxfEditorCustomTools.ProceseazaSubparcele(d) + " etichete");
    }
}
