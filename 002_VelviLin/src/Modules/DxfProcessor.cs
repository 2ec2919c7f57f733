/*
 * Splits a district DXF drawing into one DXF file per numeric parcel label. ProcessDxf reads layer
 * names from configuration and loads the drawing. It lets ReparaSiSalveaza repair and save one
 * layer, then collects texts and polylines per layer and clears the output folder. For each label
 * it finds the enclosing parcel polyline and writes a new drawing with that outline, the label,
 * whole copies of the class and group layers, and the entities DxfLib.SaveChildren picks for that
 * outline. Labels from teritoryNoLayer lying outside every parcel go to
 * RaporteazaPartiAlteSectoare. The highest label number is written back to configuration, and any
 * exception ends the run with a red status message.
 */
using System.Diagnostics;
using System.IO;
using baa;
using DxfClasses;
using FunctionLibrary;
using VelviLin.Helpers;
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Modules
{
    public class DxfProcessor
    {
        public static void ProcessDxf()
        {
            try
            {
                // Every layer name comes from ConfigLoader.Config.values. The input file and the
                // output folder are both resolved against districtPath.
                string IesireDxf = Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values[cal.iD()]);
                string folderName = ConfigLoader.Config.values[cal.id()];
                string parcelLayer = ConfigLoader.Config.values[cal.iE()];
                string polylineLayer = ConfigLoader.Config.values[cal.ie()];
                string landPlotLayer = ConfigLoader.Config.values[cal.iF()];
                string teritoryLayer = ConfigLoader.Config.values[cal.@if()];
                string teritoryNoLayer = ConfigLoader.Config.values[cal.iG()];
                string teritoryStreetLayer = ConfigLoader.Config.values[cal.ig()];
                string intravilanLayer = ConfigLoader.Config.values[cal.iH()];
                string intravilanNoLayer = ConfigLoader.Config.values[cal.ih()];
                string streetLayer = ConfigLoader.Config.values[cal.iI()];
                string streetNoLayer = ConfigLoader.Config.values[cal.ii()];
                string ownershipLayer = ConfigLoader.Config.values[cal.iJ()];
                string ownershipNoLayer = ConfigLoader.Config.values[cal.ij()];
                string teritoryClassLayer = ConfigLoader.Config.values[cal.iK()];
                string teritoryClassNoLayer = ConfigLoader.Config.values[cal.ik()];
                string streetClassPolyLayer = ConfigLoader.Config.values[cal.iL()];
                string streetClassTextLayer = ConfigLoader.Config.values[cal.il()];
                string parcelGroupLayer = ConfigLoader.Config.values[cal.iM()];

                // A missing input file throws, and the catch at the end turns that into a status
                // message instead of letting it escape.
                if (!File.Exists(IesireDxf))
                    throw new FileNotFoundException(cal.im(), IesireDxf);

                var doc = DxfDocument.Load(IesireDxf);
                if (doc == null) throw new Exception(cal.iN());

                MessageManager.SendStatus(cal.@in());
                // The repair runs before extraction, so every list below is read from the repaired
                // in-memory document.
                ReparaSiSalveaza(doc, teritoryClassLayer, IesireDxf);

                var numericTexts = DxfLib.TextNumericFilter(DxfLib.TextFromDxf(parcelLayer, doc));
                var landPlotNos = DxfLib.TextFromDxf(landPlotLayer, doc);
                var teritoryTexts = DxfLib.TextFromDxf(teritoryLayer, doc);
                var teritoryNos = DxfLib.TextFromDxf(teritoryNoLayer, doc);
                var teritoryStreets = DxfLib.TextFromDxf(teritoryStreetLayer, doc);
                var intravilanNos = DxfLib.TextFromDxf(intravilanNoLayer, doc);
                var streetTexts = DxfLib.TextFromDxf(streetLayer, doc);
                var streetNos = DxfLib.TextFromDxf(streetNoLayer, doc);
                var ownershipTexts = DxfLib.TextFromDxf(ownershipLayer, doc);
                var ownershipNos = DxfLib.TextFromDxf(ownershipNoLayer, doc);
                var teritoryClassNos = DxfLib.TextFromDxf(teritoryClassLayer, doc);
                var streetClassNos = DxfLib.TextFromDxf(streetClassPolyLayer, doc);
                var streetClassTexts = DxfLib.TextFromDxf(streetClassTextLayer, doc);
                var parcelGroupTexts = DxfLib.TextFromDxf(parcelGroupLayer, doc);

                var parcelPolylines = DxfLib.PolylineFromDxf(polylineLayer, doc);
                var landPlotPolylines = DxfLib.PolylineFromDxf(landPlotLayer, doc);
                var intravilanPolylines = DxfLib.PolylineFromDxf(intravilanLayer, doc);
                var teritoryClassPolylines = DxfLib.PolylineFromDxf(teritoryClassNoLayer, doc);
                // parcelGroupLayer is read both for texts and for polylines, and both lists are
                // copied whole into every parcel drawing.
                var parcelGroupPolylines = DxfLib.PolylineFromDxf(parcelGroupLayer, doc);

                string path = Path.Combine(ConfigLoader.Config.districtPath, folderName);
                // Only files matching cal.iO() are deleted from an existing output folder, so
                // per-parcel files from an earlier run do not linger; other files stay.
                if (Directory.Exists(path))
                    foreach (string file in Directory.GetFiles(path, cal.iO()))
                        File.Delete(file);
                else
                    Directory.CreateDirectory(path);

                // cnt counts drawings actually written. maxParcelNumber tracks the largest label
                // value, including labels that have no enclosing polyline.
                int cnt = 0, maxParcelNumber = 0;

                foreach (var ap in numericTexts)
                {
                    // int.Parse throws on a value that is not an integer, and that exception stops
                    // the whole loop through the outer catch.
                    if (maxParcelNumber < int.Parse(ap.Value))
                        maxParcelNumber = int.Parse(ap.Value);
                    // When several polylines contain the label point, the first one returned is
                    // used.
                    var mainPolys = DxfLib.FindParent(new Vertex(ap.Position.X, ap.Position.Y), parcelPolylines);
                    if (mainPolys.Count() != 0)
                    {
                        Polyline2D main = mainPolys.First();
                        cnt++;
                        var parcelDrawing = new DxfDocument();
                        // The outline and its own label go first. Every territory-class polyline
                        // and every group polyline and text follow, whether or not they lie inside
                        // this parcel.
                        parcelDrawing.Entities.Add((Polyline2D)main.Clone());
                        parcelDrawing.Entities.Add((Text)ap.Clone());
                        foreach (var pl in teritoryClassPolylines) parcelDrawing.Entities.Add((Polyline2D)pl.Clone());
                        foreach (var pl in parcelGroupPolylines) parcelDrawing.Entities.Add((Polyline2D)pl.Clone());
                        foreach (var t in parcelGroupTexts) parcelDrawing.Entities.Add((Text)t.Clone());
                        // Unlike the whole-layer copies above, each of these lists is passed with
                        // the main polyline to SaveChildren, which decides what to add to
                        // parcelDrawing.
                        DxfLib.SaveChildren(teritoryTexts, main, parcelDrawing);
                        DxfLib.SaveChildren(teritoryNos, main, parcelDrawing);
                        DxfLib.SaveChildren(teritoryStreets, main, parcelDrawing);
                        DxfLib.SaveChildren(intravilanNos, main, parcelDrawing);
                        DxfLib.SaveChildren(streetTexts, main, parcelDrawing);
                        DxfLib.SaveChildren(streetNos, main, parcelDrawing);
                        DxfLib.SaveChildren(ownershipTexts, main, parcelDrawing);
                        DxfLib.SaveChildren(ownershipNos, main, parcelDrawing);
                        DxfLib.SaveChildren(teritoryClassNos, main, parcelDrawing);
                        DxfLib.SaveChildren(landPlotNos, main, parcelDrawing);
                        DxfLib.SaveChildren(streetClassNos, main, parcelDrawing);
                        DxfLib.SaveChildren(streetClassTexts, main, parcelDrawing);
                        DxfLib.SaveChildren(intravilanPolylines, main, parcelDrawing);
                        DxfLib.SaveChildren(landPlotPolylines, main, parcelDrawing);
                        // The file name is the label value plus cal.io(), so two labels with the
                        // same value map to the same path.
                        string writePath = Path.Combine(ConfigLoader.Config.districtPath, folderName, ap.Value + cal.io());
                        parcelDrawing.Save(writePath);
                        // This runs after Save because SetViewportCenter is given the written file
                        // path rather than parcelDrawing.
                        DxfLib.SetViewportCenter(writePath, main);
                    }
                    else
                        MessageManager.SendMessage(cal.iP() + ap.Value + cal.ip(), Brushes.Red);
                }

                // The last argument is true when the territory-class layer and the parcel layer
                // have the same name, ignoring case. In that case the warning about unmatched
                // labels is suppressed.
                RaporteazaPartiAlteSectoare(teritoryNos, parcelPolylines, teritoryClassLayer.Equals(parcelLayer, StringComparison.OrdinalIgnoreCase));

                MessageManager.SendMessage(cal.iQ() + cnt + cal.iq() + maxParcelNumber, Brushes.Green);
                // The highest number is stored as text in configuration even when no drawing was
                // written.
                ConfigLoader.Config.UpdateValue(cal.iR(), maxParcelNumber.ToString());
            }
            catch (Exception ex)
            {
                // The status carries the message, the failing method and the stack trace. Nothing
                // is rethrown, so callers of ProcessDxf never see the exception.
                MessageManager.SendStatus(cal.ir() + ex.Message + ex.TargetSite + ex.StackTrace, Brushes.Red);
            }
        }

        private static void ReparaSiSalveaza(DxfDocument doc, string teritoryClassLayer, string dxfPath)
        {
            // Nothing is written when ReparaLayer returns false. Otherwise the document is saved
            // to the input path through DxfFisier.Salveaza, and the file name of its
            // CopieSiguranta is reported.
            if (!ZonaIntravilan.ReparaLayer(doc, teritoryClassLayer))
                return;
            try
            {
                var rezultat = VelviLin.Core.DxfEditor.DxfFisier.Salveaza(doc, dxfPath);
                MessageManager.SendMessage(cal.iS() + Path.GetFileName(rezultat.CopieSiguranta) + cal.az(), Brushes.Green);
            }
            catch (VelviLin.Core.DxfEditor.DxfFisierException ex)
            {
                // Only DxfFisierException is handled here, so a failed save is reported and
                // processing continues. Any other exception reaches the catch in ProcessDxf.
                MessageManager.SendMessage(cal.@is() + ex.Message, Brushes.Red);
            }
        }

        private static void RaporteazaPartiAlteSectoare(List<Text> teritoryNos, List<Polyline2D> mainParcele, bool teritoryClassIsMain)
        {
            // This keeps trimmed, non-blank labels whose position lies inside no parcel polyline;
            // duplicates are still present at this point.
            var allLabels = teritoryNos
                .Where(t => t.Value?.Trim() is { } v && !string.IsNullOrWhiteSpace(v) && DxfLib.FindParent(new Vertex(t.Position.X, t.Position.Y), mainParcele).Count == 0)
                .Select(t => t.Value?.Trim())
                .Where(l => l != null).Select(l => l!)
                .ToList();
            // Labels that IdentificatorParte.Desparte marks as parts are stored with their
            // duplicates, while both messages list each label once.
            var withPart = allLabels.Where(l => DocumentManager.IdentificatorParte.Desparte(l).AreParte).ToList();
            var unmatched = allLabels.Except(withPart).Distinct().ToList();
            DocumentManager.PartiAlteSectoare.Salveaza(withPart);
            if (unmatched.Count > 0 && !teritoryClassIsMain)
                MessageManager.SendMessage(cal.iT() + string.Join(cal.aQ(), unmatched) + cal.it(), Brushes.Yellow);
            if (withPart.Count > 0)
                MessageManager.SendMessage(cal.iU() + string.Join(cal.aQ(), withPart.Distinct()) + cal.az(), Brushes.Green);
        }
    }
}
