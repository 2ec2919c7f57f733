/*
 * Runs a three-phase interactive tool in the DXF editor view. Clicks toggle closed polylines into
 * the parcel list (phase 0) or the divider list (phase 1), and Enter moves to the next phase
 * through AvanseazaTarla. Phase 2 takes a direction vector from two clicks, or from automatic
 * detection when Enter is pressed. With a direction, RuleazaTarla classifies the parcels, runs the
 * balancer engine on the live document, records an undo command when the result was applied,
 * reports the outcome and resets everything. All methods share the _tarla* fields, and HintTarla
 * reads them to build the status prompt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using netDxf;
using netDxf.Entities;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.TarlaBalancer;
using VelviLin.Helpers;
using Point = System.Windows.Point;

namespace VelviLin.Content
{
    /// <summary>
    /// Unealta Tarla Balancer: faza 0 alege parcelele, faza 1 liniile de separare, faza 2 direcția limitelor
    /// (două clickuri, ori Enter pentru direcția detectată); apoi parcelele se retaie la suprafețele țintă.
    /// </summary>
    public partial class DxfEditorView
    {
        /// <summary>
        /// Returns the tool to phase 0 with empty lists and no pending direction point.
        /// RuleazaTarla calls it after every run, whether it succeeded or threw, so the next use
        /// starts from scratch.
        /// </summary>
        private void ReseteazaTarla()
        {
            _tarlaPhase = 0;
            _tarlaSelectedParcels.Clear();
            _tarlaDividers.Clear();
            _tarlaClassified = null;
            _tarlaDirPoint1 = null;
        }

        /// <summary>
        /// The counts shown are the current list sizes. Every phase from 2 upward falls into the
        /// default branch.
        /// </summary>
        private string HintTarla() => _tarlaPhase switch
        {
            0 => $"TARLA  |  click = parcelă ({_tarlaSelectedParcels.Count})  |  Enter = gata",
            1 => $"TARLA  |  click = linie de separare ({_tarlaDividers.Count})  |  Enter = gata",
            _ => "TARLA  |  două clickuri = direcția limitelor  |  Enter = direcția detectată",
        };

        private void ClickTarla(Point punct)
        {
            // In phase 2 clicks define a direction instead of picking polylines. For example,
            // clicks at (10,5) and then (40,25) give the vector (30,20).
            if (_tarlaPhase >= 2)
            {
                // While no first point is stored, the click only records it and redraws so the
                // pending point can be drawn.
                if (_tarlaDirPoint1 is not { } p1) { _tarlaDirPoint1 = punct; DesenCVM(); return; }
                AvanseazaTarla(new Vector2(punct.X - p1.X, punct.Y - p1.Y));
                return;
            }
            var lista = _tarlaPhase == 0 ? _tarlaSelectedParcels : _tarlaDividers;
            // Picks the smallest-area closed polyline that contains the click, so a click inside a
            // nested parcel selects the inner one. With no document open the ?. chain yields null.
            var contur = _vm.Document?.Entities.Polylines2D
                .Where(p => p.IsClosed && DxfEditorViewModel.IsPointInsideClosedPolyline(p, punct.X, punct.Y))
                .OrderBy(DxfEditorViewModel.AriaPolilinie)
                .FirstOrDefault();
            if (contur == null) return;
            // Remove returns false when the polyline is absent, so a second click on the same
            // polyline deselects it and a list never holds it twice.
            if (!lista.Remove(contur)) lista.Add(contur);
            ActualizeazaHint();
            DesenCVM();
        }

        /// <summary>
        /// Enter calls this with null; the second direction click calls it with the clicked vector.
        /// </summary>
        private void AvanseazaTarla(Vector2? directie)
        {
            var doc = _vm.Document;
            if (doc == null) return;
            if (_tarlaPhase == 0)
            {
                // With fewer than two parcels the tool stays in phase 0 and only shows a warning.
                if (_tarlaSelectedParcels.Count < 2) { MessageManager.SendStatus("Alege cel puțin două parcele.", Brushes.Orange); return; }
                // Stores a copy of the selection as it stood when phase 0 ended.
                _tarlaClassified = _tarlaSelectedParcels.ToList();
                _tarlaPhase = 1;
            }
            else if (_tarlaPhase == 1)
            {
                // Dividers are optional: phase 1 advances with any count, including zero.
                _tarlaPhase = 2;
            }
            else
            {
                // ??= keeps a clicked direction and falls back to detection from the selected
                // parcels only when none was given.
                directie ??= TarlaBalancerEngine.DetectBoundaryDirection(_tarlaSelectedParcels);
                // If detection fails the tool stays in phase 2, so the user can still click two
                // points.
                if (directie == null) { MessageManager.SendStatus("Direcția limitelor nu s-a putut detecta: indic-o cu două clickuri.", Brushes.Orange); return; }
                // Returns straight away because RuleazaTarla does its own reset, hint update and
                // redraw.
                RuleazaTarla(doc, directie.Value);
                return;
            }
            ActualizeazaHint();
            DesenCVM();
        }

        private void RuleazaTarla(DxfDocument doc, Vector2 directie)
        {
            try
            {
                var parcele = ParcelClassifier.Classify(_tarlaSelectedParcels.ToList(), _vm);
                var rezultat = TarlaBalancerEngine.RunSplit(parcele, _tarlaDividers.ToList(), directie, doc, new TarlaBalancerOptions());
                if (rezultat.Applied)
                {
                    // Desenul e deja scris; comanda intră în stivă doar pentru undo/redo.
                    _vm.CommandManager.Execute(new TarlaBalancerCommand(_vm, rezultat));
                    // The engine edited the document directly, so the view model is rebuilt from
                    // it before the document is marked modified.
                    _vm.RebuildFromDocument();
                    _vm.MarcheazaModificat(doc);
                }
                foreach (string avertisment in rezultat.Warnings) MessageManager.SendMessage(avertisment, Brushes.Orange);
                // The icon follows Success, not Applied, so a result that was not applied can
                // still be shown as information.
                StwMessageBox(rezultat.Report, "Tarla Balancer", MessageBoxButton.OK,
                    rezultat.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                AnuntaEroareEditor(ex);
            }
            // Runs after both the success path and the catch block, so a failed run also leaves
            // the tool in phase 0.
            ReseteazaTarla();
            ActualizeazaHint();
            DesenCVM();
        }
    }
}
