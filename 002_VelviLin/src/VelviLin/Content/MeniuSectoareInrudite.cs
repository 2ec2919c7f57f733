using VelviLin.Core.Sectoare;
using VelviLin.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ookii.Dialogs.Wpf;

namespace VelviLin.Content
{
    /// <summary>
    /// Meniurile contextuale si interactiunile vizuale ale grupului de sectoare inrudite.
    /// </summary>
    public static class MeniuSectoareInrudite
    {
        /// <summary>
        /// Meniul contextual al unui membru din grup.
        /// </summary>
        public static void ArataMeniulMembrului(FrameworkElement tinta, MembruGrup membru)
        {
            var serviciu = SectoareInrudite.Instance;
            var meniu = CreeazaMeniu(tinta);

            // Titlul de sus, ca utilizatorul sa stie ce sector afecteaza actiunile de mai jos.
            meniu.Items.Add(CreeazaItemTitlu(tinta, membru.Eticheta));
            meniu.Items.Add(new Separator());

            // Aducerea in desen are sens doar pentru un sector care exista pe disc si nu e cel curent.
            if (!membru.EsteCurent && !membru.Lipsa) {
                var aduIn = new MenuItem { Header = baa.cal.apR(), FontWeight = FontWeights.SemiBold };
                // The handler awaits the switch, so exceptions from TreciPe surface on the UI
                // thread and not in a discarded task.
                aduIn.Click += async (_, _) => await serviciu.TreciPe(membru.Folder);
                meniu.Items.Add(aduIn);
            }

            // Deschide folderul sectorului.
            if (!membru.Lipsa) {
                var deschide = new MenuItem { Header = baa.cal.apr() };
                deschide.Click += (_, _) => DeschideFolder(membru.Folder);
                meniu.Items.Add(deschide);
            }

            // Reincarca: doar ce e incarcat sau a dat eroare; nu pentru cel curent.
            if (!membru.EsteCurent && !membru.Lipsa
                && serviciu.ReincarcaDesenul != null
                && (membru.Incarcat || membru.Eroare != null)) {
                var reincarca = new MenuItem { Header = baa.cal.apS() };
                // The delegate is checked again at click time because it may have been cleared
                // after the menu opened.
                reincarca.Click += (_, _) => serviciu.ReincarcaDesenul?.Invoke(membru.Folder);
                meniu.Items.Add(reincarca);
            }

            // Pentru un sector disparut de pe disc singura operatie sensata e sa-l inlocuiesti.
            if (membru.Lipsa) {
                var inlocuieste = new MenuItem { Header = baa.cal.aps(), FontWeight = FontWeights.SemiBold };
                inlocuieste.Click += (_, _) => {
                    // The chosen folder is already checked to be a sector; null means the dialog
                    // was cancelled or the folder was rejected.
                    var folder = AlegeFolderSector(tinta, $"Inlocuieste sectorul {membru.Eticheta} cu alt sector");
                    if (folder != null)
                        serviciu.Inlocuieste(membru.Folder, folder);
                };
                meniu.Items.Add(inlocuieste);
            }

            // Scoaterea din grup - niciodata curentul.
            if (!membru.EsteCurent) {
                meniu.Items.Add(new Separator());
                var scoate = new MenuItem { Header = baa.cal.apT() };
                scoate.Click += (_, _) => ConfirmaSiScoate(tinta, membru);
                meniu.Items.Add(scoate);
            }

            meniu.IsOpen = true;
        }

        /// <summary>
        /// Meniul principal al grupului de sectoare inrudite.
        /// </summary>
        public static void ArataMeniulDeInrudire(FrameworkElement tinta)
        {
            var serviciu = SectoareInrudite.Instance;
            // Without a current sector there is nothing to relate other sectors to, so no menu is
            // shown.
            if (serviciu.SectorCurent == null)
                return;

            var meniu = CreeazaMeniu(tinta);
            // Titlul meniului.
            meniu.Items.Add(CreeazaItemTitlu(tinta, baa.cal.apQ()));
            meniu.Items.Add(new Separator());

            // Sectoarele recente care nu sunt nici cel curent, nici deja in grup.
            var recente = RecentDistrictsService.Instance.RecentDistricts
                .Where(r => InfoSector.EsteSector(r.Path)
                            && !InfoSector.AcelasiFolder(r.Path, serviciu.SectorCurent)
                            && !serviciu.Rude.Any(m => InfoSector.AcelasiFolder(m.Folder, r.Path)))
                .ToList();

            foreach (var recent in recente) {
                // Calea e capturata in variabila locala: lambda-ul da Click tine minte memoria
                // variabilei, nu valoarea la momentul prinderii ei.
                var folder = recent.Path;
                var citit = InfoSector.Citeste(folder);
                var item = new MenuItem {
                    Header = citit?.Eticheta ?? recent.Name,
                    ToolTip = folder
                };
                item.Click += (_, _) => AdaugaSector(folder);
                meniu.Items.Add(item);
            }

            // The separator is added only when recent items were listed, so it never sits directly
            // under the title separator.
            if (recente.Count > 0)
                meniu.Items.Add(new Separator());

            // Alegerea manuala a folderului unui sector.
            var cauta = new MenuItem { Header = baa.cal.apq() };
            cauta.Click += (_, _) => {
                // A rejected or cancelled choice returns null, and nothing is added.
                var folder = AlegeFolderSector(tinta, baa.cal.BfR());
                if (folder != null)
                    AdaugaSector(folder);
            };
            meniu.Items.Add(cauta);

            meniu.IsOpen = true;
        }

        /// <summary>
        /// Aduce un sector in grup si anunta rezultatul.
        /// </summary>
        private static void AdaugaSector(string folder)
        {
            var rezultat = SectoareInrudite.Instance.Inrudeste(folder);
            // A status is shown only on full success. A null result or any error leaves the status
            // untouched.
            if (rezultat != null && rezultat.Erori.Count == 0)                {
                MessageManager.SendStatus($"Sectorul {GrupSectoare.Eticheta(folder, null)} a fost adus in desen ({rezultat.Membri.Count} {(rezultat.Membri.Count == 1 ? "sector total" : "sectoare in total")}).", Brushes.Green);
            }
        }

        /// <summary>
        /// Intreaba confirmarea si scoate sectorul din grup.
        /// </summary>
        private static void ConfirmaSiScoate(FrameworkElement tinta, MembruGrup membru) {
            var rezultat = MessageBox.Show(Window.GetWindow(tinta),
                "Scoatem sectorul " + membru.Eticheta + " din grup?\n\n" +
                "Ii scoate sasele comune cu sectorul curent si isi pierde legaturile.",
                "Scoate sectorul din grup",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (rezultat != MessageBoxResult.Yes)
                return;

            var inainte = SectoareInrudite.Instance.InainteDeScoatere;
            // Only an explicit false from the hook cancels removal. A missing hook means removal
            // goes ahead.
            if (inainte != null && inainte(membru.Folder) == false)
                return;

            var scoate = SectoareInrudite.Instance.Scoate(membru.Folder);
            // A null error list makes the comparison false, so no success status is sent.
            if (scoate != null && scoate.Erori?.Count == 0)
                MessageManager.SendStatus($"Sectorul {membru.Eticheta} a fost scos din grup.", Brushes.Green);
        }

        /// <summary>
        /// Deschide folderul.
        /// </summary>
        private static void DeschideFolder(string folder) {
            try {
                // Arguments are quoted so a folder path with spaces reaches the program as one
                // argument.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo {
                    FileName = baa.cal.zL(),
                    Arguments = "\"" + folder + "\"",
                    UseShellExecute = true
                });
            } catch (Exception ex) {
                // A failure to launch is reported as a status and never propagates to the menu
                // click.
                MessageManager.SendStatus($"Nu am putut deschide folderul: {ex.Message}", Brushes.Red);
            }
        }

        /// <summary>
        /// Dialogul cu foldere: alege folderul si il respinge daca nu e un sector.
        /// </summary>
        public static string AlegeFolderSector(FrameworkElement tinta, string titlu)
        {
            var dialog = new VistaFolderBrowserDialog {
                Description = titlu,
                UseDescriptionForTitle = true
            };

            // Parintele sectorului curent, ca sectoarele sa fie vizibile imediat ce se deschide dialogul.
            var curent = SectoareInrudite.Instance.SectorCurent;
            if (curent != null) {
                var parinte = System.IO.Directory.GetParent(curent);
                if (parinte != null)
                    dialog.SelectedPath = parinte.FullName + System.IO.Path.DirectorySeparatorChar;
            }

            // ShowDialog returns a nullable bool; both false and null count as cancel.
            if (dialog.ShowDialog(Window.GetWindow(tinta)) != true)
                return null;

            if (!InfoSector.EsteSector(dialog.SelectedPath)) {
                MessageBox.Show(Window.GetWindow(tinta),
                    dialog.SelectedPath + " nu este un sector OMG.\n" +
                    "Ii lipsesc unul sau mai multe dintre fisierele sasului sau datelor.",
                    baa.cal.apY(), MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            return dialog.SelectedPath;
        }

        private static ContextMenu CreeazaMeniu(FrameworkElement tinta) {
            // TryFindResource returns null for a missing key, and the cast then leaves that brush
            // unset, so the menu keeps its default look.
            var meniu = new ContextMenu {
                Background = tinta.TryFindResource(baa.cal.SU()) as Brush,
                Foreground = tinta.TryFindResource(baa.cal.SX()) as Brush,
                BorderBrush = tinta.TryFindResource(baa.cal.abu()) as Brush,
                PlacementTarget = tinta,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
            };
            return meniu;
        }

        private static MenuItem CreeazaItemTitlu(FrameworkElement tinta, string eticheta) {
            // Disabled so the title shows as a label and cannot be clicked.
            var item = new MenuItem { Header = eticheta, IsEnabled = false };
            item.Foreground = tinta.TryFindResource(baa.cal.St()) as Brush;
            return item;
        }
    }
}
