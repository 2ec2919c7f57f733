using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Content;
using VelviLin.Content.Cgxml;
using VelviLin.Core.CgxmlEditor;
using VelviLin.Core.FileTree;
using VelviLin.Helpers;

namespace VelviLin
{
    /// <summary>
    /// Elementele ferestrei: registrul uneltelor individuale, comenzile pictogramei,
    /// meniurile și paginile pe care le arată filele barei laterale.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Uneltele individuale: editoarele PDF, DXF și CGXML, fiecare în gazda lui de file.</summary>
        private static readonly List<StandaloneTool> _standaloneTools =
        [
            StandaloneTool.Pdf with { OpenFile = cale => Instance.ObtineEditorPdf(cale), GazdaDeschisa = () => Instance._gazdaPdf },
            StandaloneTool.Dxf with { OpenFile = cale => Instance.ObtineEditorDxf(cale), GazdaDeschisa = () => Instance._gazdaDxf },
            StandaloneTool.Cgxml with { OpenFile = cale => Instance.ObtineEditorCgxml(cale), GazdaDeschisa = () => Instance._gazdaCgxml },
        ];

        private readonly FileTreeService _fileTreeService = new();
        private GazdaPdf? _gazdaPdf;
        private GazdaDxf? _gazdaDxf;
        private GazdaCgxml? _gazdaCgxml;

        #region Pictograma din stânga: deschide un fișier / pagina de start

        /// <summary>Clic stânga pe pictogramă: alege un fișier al oricărei unelte și îl deschide cu ea.</summary>
        public ICommand ChooseAndOpenFileCommand => new Comanda(_ =>
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = string.Join("|", _standaloneTools.Select(t => t.FileFilter)),
                Multiselect = true
            };
            if (dialog.ShowDialog(this) != true) return;
            foreach (string cale in dialog.FileNames)
                if (FindToolForFile(cale) is { } tool)
                    OpenStandaloneFile(tool, cale);
        });

        /// <summary>Clic dreapta pe pictogramă: înapoi la pagina de start.</summary>
        public ICommand ReloadStartPageCommand => new Comanda(_ => ArataPaginaStart());

        private void OnPaginaStartClick(object sender, RoutedEventArgs e) => ArataPaginaStart();

        /// <summary>Pagina de start e fereastra fără vedere deschisă; fără district, și fără „Pagina de start” în meniu.</summary>
        private void ArataPaginaStart()
        {
            mainContent.Content = null;
            if (!_districtOpen)
                optPaginaStart.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Meniuri

        /// <summary>Submeniul comasărilor rămâne ascuns: verificarea comasărilor și acreditările nu sunt în această ediție.</summary>
        public bool MenuVarianteVisibil => false;

        private async void OnOffsetIdCgxmlClick(object sender, RoutedEventArgs e) => await MenuItem_OffsetIds_Click(sender, e);

        /// <summary>Rulează plug-in-ul numit de Tag-ul meniului, dacă tipul lui e încărcat.</summary>
        private void OnPlugInClick(object sender, RoutedEventArgs e)
        {
            string nume = (sender as FrameworkElement)?.Tag as string ?? "";
            Type? tip = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("DocumentManager." + nume) ?? a.GetType(nume))
                .FirstOrDefault(t => t != null);
            if (tip == null)
            {
                MessageManager.SendStatus($"Plug-in-ul „{nume}” nu este instalat.", Brushes.Orange);
                return;
            }
            try
            {
                switch (Activator.CreateInstance(tip))
                {
                    case Window fereastra:
                        fereastra.Owner = this;
                        fereastra.Show();
                        break;
                    case UIElement vedere:
                        mainContent.Content = vedere;
                        break;
                    default:
                        MessageManager.SendStatus($"Plug-in-ul „{nume}” nu are o fereastră de deschis.", Brushes.Orange);
                        break;
                }
            }
            catch (Exception ex) when (ex is TargetInvocationException or MissingMethodException or MemberAccessException)
            {
                MessageManager.SendStatus($"Plug-in-ul „{nume}” nu a pornit: {(ex.InnerException ?? ex).Message}", Brushes.Red);
            }
        }

        #endregion

        #region Filele barei laterale

        /// <summary>Un document din lista sectorului se deschide în editorul CGXML.</summary>
        private void OnCgxmlListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbCgxml.SelectedItem is not CgxmlListEntry rand
                || !DocumentManager.CGDocManager.Instance.xmlDocList.TryGetValue(rand.Id, out var document)) return;
            mainContent.Content = GazdaCgxml;
            GazdaCgxml.DeschideDinSector(document);
        }

        private void OnSidebarTabChecked(object sender, RoutedEventArgs e) => ActualizeazaTabSidebar();

        /// <summary>Arată în conținutul principal pagina filei bifate; filele fără pagină lasă conținutul cum e.</summary>
        private void ActualizeazaTabSidebar()
        {
            if (tabFisiere.IsChecked == true) ArataPagina(paginaFisiere);
            else if (tabSectoare.IsChecked == true) ArataPagina(paginaSectoare);
            else if (tabCgxml.IsChecked == true) mainContent.Content = GazdaCgxml;
            else if (tabDxf.IsChecked == true) mainContent.Content = GazdaDxf;
            else if (tabPdf.IsChecked == true) mainContent.Content = GazdaPdf;
            else if (tabSetEvidenta.IsChecked == true) OpenOcrProcessor(tabSetEvidenta, new RoutedEventArgs());
            else if (tabVerificarea.IsChecked == true) OpenRuleEditor(tabVerificarea, new RoutedEventArgs());
        }

        /// <summary>Paginile stau ascunse în fereastră până la prima afișare; apoi trec în conținutul principal.</summary>
        private void ArataPagina(FrameworkElement pagina)
        {
            (pagina.Parent as Panel)?.Children.Remove(pagina);
            mainContent.Content = pagina;
        }

        #endregion
    }
}
