using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DocumentManager;
using Microsoft.Win32;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Documente.Pdf;
using VelviLin.CitireActe.Motor;
using VelviLin.Core.PdfEditor;

namespace VelviLin
{
    /// <summary>
    /// Citirea actelor de identitate din imagini și pagini PDF: paginile se pot roti și încadra
    /// (zone ROI), actele citite se verifică, iar persoanele acceptate intră în lista sectorului.
    /// </summary>
    public partial class OcrUserControl : UserControl
    {
        private const int LatimeMiniatura = 600;

        /// <summary>Motorul de citire, încărcat o singură dată per proces; un task eșuat se reîncearcă.</summary>
        private static Task<(MotorCitireActe Motor, ConfigurareIncarcata Configurare)>? _motor;

        private readonly List<RezultatOcr> _rezultate = new();

        /// <summary>Imaginile și paginile PDF de citit.</summary>
        public ObservableCollection<object> Intrari { get; } = new();

        /// <summary>Actele citite, de verificat.</summary>
        public ObservableCollection<MergedOcrEntry> Acte { get; } = new();

        public OcrUserControl()
        {
            InitializeComponent();
            DataContext = this;
            Unloaded += (_, _) => Elibereaza();
        }

        private void BtnAdauga_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Multiselect = true, Filter = "PDF și imagini|*.pdf;*.png;*.jpg;*.jpeg;*.tif;*.tiff;*.bmp" };
            if (dialog.ShowDialog() != true) return;
            foreach (var fisier in dialog.FileNames)
            {
                try
                {
                    if (!Path.GetExtension(fisier).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        Intrari.Add(new OcrImageItem { ImagePath = fisier, ImageSource = Miniatura(fisier) });
                        continue;
                    }
                    int pagini;
                    using (var document = DocumentPdf.Deschide(fisier))
                        pagini = document.NumarPagini;
                    for (int i = 0; i < pagini; i++)
                        Intrari.Add(new OcrPdfPageItem { PdfFilePath = fisier, PageIndex = i, ImageSource = PdfPageRenderer.RenderPageToWidth(fisier, i, LatimeMiniatura) });
                }
                catch (Exception ex)
                {
                    txtStare.Text = $"{Path.GetFileName(fisier)}: {ex.Message}";
                }
            }
        }

        private static BitmapSource Miniatura(string cale)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.DecodePixelWidth = LatimeMiniatura;
            bmp.UriSource = new Uri(cale);
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        private void BtnGoleste_Click(object sender, RoutedEventArgs e)
        {
            Intrari.Clear();
            Acte.Clear();
            Elibereaza();
        }

        private void BtnRoteste_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is OcrPdfPageItem pagina)
                pagina.RotationAngle = (pagina.RotationAngle + 90) % 360;
        }

        /// <summary>Canvas-ul ROI acoperă exact imaginea din aceeași celulă.</summary>
        private void RoiCanvas_Aseaza(object sender, RoutedEventArgs e)
        {
            if (sender is not RoiCanvas canvas || canvas.Parent is not Grid grid || grid.Children[0] is not Image imagine) return;
            canvas.ImageDisplayWidth = imagine.ActualWidth;
            canvas.ImageDisplayHeight = imagine.ActualHeight;
            canvas.Reaseaza();
        }

        /// <summary>Intrările bifate: o imagine întreagă, o pagină întreagă sau câte o zonă ROI a paginii.</summary>
        private List<(SursaOcr Sursa, string Eticheta)> Surse()
        {
            var surse = new List<(SursaOcr, string)>();
            foreach (var intrare in Intrari)
            {
                if (intrare is OcrImageItem { IsSelected: true } imagine)
                    surse.Add((new SursaOcr(imagine.ImagePath, -1, 0, null), imagine.DisplayName));
                else if (intrare is OcrPdfPageItem { IsSelected: true } pagina)
                {
                    if (pagina.RoiRects.Count == 0)
                        surse.Add((new SursaOcr(pagina.PdfFilePath, pagina.PageIndex, pagina.RotationAngle, null), pagina.DisplayName));
                    foreach (var r in pagina.RoiRects)
                        surse.Add((new SursaOcr(pagina.PdfFilePath, pagina.PageIndex, pagina.RotationAngle,
                            new Rect(r.NormalizedX, r.NormalizedY, r.NormalizedWidth, r.NormalizedHeight)), pagina.DisplayName));
                }
            }
            return surse;
        }

        private static Task<(MotorCitireActe Motor, ConfigurareIncarcata Configurare)> Motor(CatalogUatVelviLin catalog)
        {
            if (_motor is { IsFaulted: true } or { IsCanceled: true }) _motor = null;
            return _motor ??= Task.Run(() =>
            {
                var configurare = IncarcatorConfigurare.Incarca(null, null);
                var pachete = MotorCitireActe.CautaPachete(DirectorDate.Cale(configurare))
                              ?? throw new InvalidOperationException("Nu s-au găsit pachetele de modele OCR.");
                return (MotorCitireActe.DinPachete(pachete, catalog, null, null, configurare), configurare);
            });
        }

        private async void BtnCiteste_Click(object sender, RoutedEventArgs e)
        {
            var surse = Surse();
            if (surse.Count == 0)
            {
                txtStare.Text = "Nicio imagine sau pagină bifată.";
                return;
            }
            btnCiteste.IsEnabled = false;
            try
            {
                var nomenclatoare = NomenclatoareOcr.DinDataLoader(ConfigLoader.DataLoader.Instance);
                var (motor, configurare) = await Motor(new CatalogUatVelviLin(nomenclatoare));
                var adaptor = new CitireActeAdaptor(nomenclatoare, configurare.Config.MapareTipAct,
                    CGDocManager.Instance?.PresetReader?.persoaneLista);
                Acte.Clear();
                Elibereaza();
                foreach (var (sursa, eticheta) in surse)
                {
                    txtStare.Text = $"Se citește {eticheta}...";
                    CitireActe.Contracte.ModA.RezultatModA rezultat;
                    // Randarea folosește WPF, deci rămâne pe firul interfeței; motorul lucrează în fundal.
                    using (var raster = sursa.Randeaza())
                        rezultat = await motor.ProceseazaImagineAsync(raster, sursa.Zona is not null);
                    var ocr = new RezultatOcr { Eticheta = eticheta, Rezultat = rezultat, Sursa = sursa };
                    _rezultate.Add(ocr);
                    foreach (var act in adaptor.Converteste(rezultat))
                        Acte.Add(new MergedOcrEntry
                        {
                            Act = act, MergedPerson = act.Persoana, ImagePaths = { sursa.Fisier },
                            Fete = act.Fete.Select(d => new FataOcr(d, rezultat.Decupaje, eticheta, ocr)).ToList(),
                        });
                }
                txtStare.Text = $"{Acte.Count} acte citite din {surse.Count} imagini.";
            }
            catch (Exception ex)
            {
                txtStare.Text = ex.Message;
            }
            finally
            {
                btnCiteste.IsEnabled = true;
            }
        }

        private void ListaActe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var fata = (listaActe.SelectedItem as MergedOcrEntry)?.Fete.FirstOrDefault();
            imgAct.Source = fata is null ? null : ImagineActOcr.Construieste(fata.Document, fata.Depozit)?.Imagine;
        }

        /// <summary>Persoanele actelor selectate intră în lista de persoane a sectorului.</summary>
        private void BtnAccepta_Click(object sender, RoutedEventArgs e)
        {
            var lista = CGDocManager.Instance?.PresetReader;
            if (lista == null)
            {
                txtStare.Text = "Lista de persoane a sectorului nu este încărcată.";
                return;
            }
            var alese = listaActe.SelectedItems.Cast<MergedOcrEntry>().ToList();
            foreach (var act in alese)
            {
                lista.AdaugaPersoana(act.MergedPerson);
                Acte.Remove(act);
            }
            txtStare.Text = $"{alese.Count} persoane adăugate în lista sectorului.";
        }

        private void Elibereaza()
        {
            foreach (var r in _rezultate) r.Dispose();
            _rezultate.Clear();
        }
    }

    /// <summary>
    /// Lista de imagini/pagini PDF pentru OCR — ItemsControl cu DataTemplateSelector
    /// </summary>
    public class OcrItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? ImageTemplate { get; set; }
        public DataTemplate? PdfPageTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Pattern order picks the template. An item of neither type falls through to the base
            // selector, which returns null.
            return item switch
            {
                OcrPdfPageItem => PdfPageTemplate,
                OcrImageItem => ImageTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
}
