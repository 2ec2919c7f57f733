/*
 * Generates property geometries from a chosen layer and writes them into the open drawing; also
 * switches sectors when a sector-group row is clicked. Generation first checks editor mode, the
 * chosen layer and a folder built from the configured district path plus a configured subfolder.
 * It then reads the geometries on the UI thread and runs the calculation on a background task with
 * progress reporting. The result goes into the drawing as a single command through the command
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core.DxfEditor;
using VelviLin.Core.DxfEditor.Commands;
using VelviLin.Core.Sectoare;
using VelviLin.Helpers;
using NetTopologySuite.Geometries;
using Geometry = NetTopologySuite.Geometries.Geometry;

namespace VelviLin.Content
{
    public partial class DxfEditorView
    {
        // Genereaza geometriile imobilelor de pe layer-ul ales, din folderul configurat,
        // si le scrie in plansa printr-o singura comanda (anulabila).
        private async void GenereazaGeometriiIe()
        {
            if (_vm.Mode != EditorMode.Editor || _vm.Document == null)
            {
                MessageManager.SendStatus(Siruri.Instanta.MesajGeometriiIeDoarInEditor(), Brushes.Orange);
                return;
            }
            string layer = AlegeLayer(Siruri.Instanta.TitluLayerImobile());
            if (string.IsNullOrWhiteSpace(layer))
            {
                MessageManager.SendStatus(Siruri.Instanta.MesajFaraLayerImobile(), Brushes.Orange);
                return;
            }
            // A missing config key or a blank value gives an empty subfolder, so folderIe stays
            // empty and the check below stops the run.
            string subfolder = ConfigLoader.Config.values.GetValueOrDefault(Siruri.Instanta.CheieFolderIe(), "")?.Trim() ?? "";
            string folderIe = string.IsNullOrEmpty(subfolder) || string.IsNullOrEmpty(ConfigLoader.Config.districtPath)
                ? ""
                : Path.Combine(ConfigLoader.Config.districtPath, subfolder);
            if (folderIe.Length == 0 || !Directory.Exists(folderIe))
            {
                MessageManager.SendStatus(Siruri.Instanta.MesajFolderIeLipsa() + folderIe + Siruri.Instanta.MesajFolderIeLipsaSfarsit(), Brushes.Orange);
                return;
            }
            // Kept so that, after the await, the code can tell whether the user opened another
            // document in the meantime.
            var document = _vm.Document;
            List<Geometry> imobile = GenereazaGeometriiIeTool.CitesteImobile(document, layer);
            if (imobile.Count == 0)
            {
                MessageManager.SendStatus(Siruri.Instanta.MesajFaraImobile() + layer + Siruri.Instanta.MesajFaraImobileSfarsit(), Brushes.Orange);
                return;
            }
            // The button stays disabled until the finally block, so a second calculation cannot
            // start while one is running.
            btnGenereazaGeometriiIe.IsEnabled = false;
            txtHint.Text = Siruri.Instanta.HintCalculGeometriiIe();
            // Progress is created on the UI thread and posts its callback there, so reports made
            // inside Task.Run can still update txtHint.
            var progres = new Progress<(int, int)>(p =>
                txtHint.Text = $"{Siruri.Instanta.ProgresGeometriiIe()}{p.Item1}{Siruri.Instanta.ProgresSeparator()}{p.Item2}");
            try
            {
                RezultatGeometriiIe rezultat = await Task.Run(() => GenereazaGeometriiIeTool.Calculeaza(folderIe, imobile, progres));
                // The results are dropped rather than written into a document they were not
                // calculated for.
                if (_vm.Document != document)
                {
                    MessageManager.SendStatus(Siruri.Instanta.MesajDocumentSchimbat(), Brushes.Orange);
                    return;
                }
                EntitatiGeometriiIe entitati = GenereazaGeometriiIeTool.PregatesteEntitati(document, rezultat);
                // If nothing is new or replaced, no command runs, but the report and the success
                // status are still shown.
                if (entitati.Noi.Count > 0 || entitati.Inlocuite.Count > 0)
                {
                    if (entitati.Noi.Count > 0)
                    {
                        // New layers are added before the command runs, and only if missing, so
                        // the new entities find their layers.
                        foreach (var layerNou in entitati.LayereNoi)
                        {
                            if (!document.Layers.Contains(layerNou.Name))
                                document.Layers.Add(layerNou);
                        }
                    }
                    _vm.CommandManager.Execute(new ReplaceEntitiesCommand(_vm, entitati.Inlocuite, entitati.Noi, Siruri.Instanta.DescriereComandaGeometriiIe()));
                    ActualizeazaDupaModificare();
                    ActualizeazaPanouri();
                    DesenCVM();
                }
                AfiseazaRaportGeometriiIe(rezultat, entitati, folderIe);
                MessageManager.SendStatus(Siruri.Instanta.MesajGeometriiIeGenerate(), Brushes.Green);
            }
            catch (Exception ex)
            {
                // Exceptions from the background calculation surface through the await and end up
                // here instead of escaping the async void method.
                MessageManager.SendStatus(Siruri.Instanta.MesajEroareGeometriiIe() + ex.Message, Brushes.Red);
            }
            finally
            {
                btnGenereazaGeometriiIe.IsEnabled = true;
                ActualizeazaHint();
            }
        }

        // Click pe un rand din grupul de sectoare: trece pe sectorul respectiv,
        // daca nu e cel curent si folderul lui exista.
        private async void RandSectorGrup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not RandSectorGrup rand) return;
            MembruGrup membru = rand.Membru;
            // Clicks on the current sector or on a member whose folder is missing do nothing and
            // stay unhandled, so the event keeps bubbling.
            if (membru.EsteCurent || membru.Lipsa) return;
            e.Handled = true;
            await SectoareInrudite.Instance.TreciPe(membru.Folder);
        }
    }
}
