/*
 * Fills the options page with shortcut switches and file-type association checkboxes. On the first
 * entry it copies the desktop and Start menu flags from Expert.Optiuni and builds one checkbox per
 * entry in Tipuri. Each box is labelled with the application that currently opens that extension,
 * read from the registry or, in demo mode, from fixed names. Every checkbox change rewrites the
 * options from the whole UI and refreshes a summary line. That summary also says whether a .NET
 * runtime will be installed. The title and the Next button text follow the chosen operation.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using VelviLin.Core.Services;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>Pagina „Personalizează instalarea": scurtăturile și, mai jos, tipurile de fișiere.</summary>
    public partial class PaginaOptiuni : Pagina
    {
        /// <summary>
        /// _seIncarca is true while controls are being filled, so their Checked events do not write
        /// half-loaded state back; _initializat makes that loading happen once.
        /// </summary>
        private bool _initializat, _seIncarca;
        /// <summary>
        /// Maps each extension to its checkbox so LaSchimbare can read every choice back.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _bife = new();

        /// <summary>
        /// The offered extensions and their display names; the array order sets the row order on
        /// the page.
        /// </summary>
        private static readonly (string ext, string nume)[] Tipuri =
        {
            ("cgxml", "Documente CGXml"),
            ("dxf", "Desene DXF"),
            ("pdf", "Documente PDF"),
        };

        public PaginaOptiuni()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Next button label by operation; any operation not listed gets "Instalează".
        /// </summary>
        public override string TextInainte => Expert.Operatie switch
        {
            Operatie.Actualizare => "Actualizează",
            Operatie.Reparare => "Reinstalează",
            Operatie.Modificare => "Aplică",
            _ => "Instalează",
        };

        public override void LaIntrare()
        {
            var optiuni = Expert.Optiuni;
            Titlu.Text = Expert.Operatie == Operatie.Modificare ? "Scurtături și tipuri de fișiere" : "Personalizează instalarea";
            if (!_initializat)
            {
                _seIncarca = true;
                BifaDesktop.IsChecked = optiuni.ScurtaturaDesktop;
                BifaMeniuStart.IsChecked = optiuni.ScurtaturaMeniuStart;
                ConstruiesteTipurile();
                _seIncarca = false;
                _initializat = true;
            }
            ActualizeazaRezumatul();
        }

        private void ConstruiesteTipurile()
        {
            // Clears the panel and the map together so they stay in step if the list is rebuilt.
            ListaTipuri.Children.Clear();
            _bife.Clear();
            foreach (var (ext, nume) in Tipuri)
            {
                // Acum: simpla informare
                string acum = Expert.Demo ? DemoAplicatie(ext) : AplicatiaCurenta(ext);

                // Each row has a star-sized column for the name and extension and an auto-sized
                // column for the current application.
                var rand = new Grid();
                rand.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rand.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var denumire = new StackPanel { Orientation = Orientation.Horizontal };
                denumire.Children.Add(new TextBlock { Text = nume });
                denumire.Children.Add(new TextBlock
                {
                    Text = "." + ext,
                    Margin = new Thickness(8, 0, 0, 0),
                    FontFamily = (System.Windows.Media.FontFamily)FindResource("FontMono"),
                    FontSize = 12.5,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextEstompat"),
                    VerticalAlignment = VerticalAlignment.Center,
                });
                rand.Children.Add(denumire);

                // A null current application means none is known or it could not be read, so the
                // row gets no status column.
                if (acum != null)
                {
                    var stare = new TextBlock
                    {
                        Text = $"acum: {acum}",
                        FontSize = 12,
                        Foreground = (System.Windows.Media.Brush)FindResource("TextEstompat"),
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(12, 0, 0, 0),
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        MaxWidth = 190,
                        ToolTip = $"Acum, fișierele .{ext} se deschid cu {acum}.",
                    };
                    Grid.SetColumn(stare, 1);
                    rand.Children.Add(stare);
                }

                var bifa = new CheckBox
                {
                    Content = rand,
                    Margin = new Thickness(0, 0, 0, 12),
                    IsChecked = Expert.Optiuni.Implicite.Contains(ext),
                    Tag = ext,
                };
                // Both events use one handler, which rebuilds the whole option set instead of
                // toggling a single entry.
                bifa.Checked += LaSchimbare;
                bifa.Unchecked += LaSchimbare;
                _bife[ext] = bifa;
                ListaTipuri.Children.Add(bifa);
            }
        }

        private string AplicatiaCurenta(string ext)
        {
            try
            {
                // The existing install is checked first, so its association reads "VelviLin". A
                // VelviLin.exe at another path is reported as a different install.
                if (Expert.Existenta != null && Logica.Expert.SeDeschideCuVelviLin(ext, Expert.Existenta.Radacina))
                    return "VelviLin";
                // Otherwise reads the executable registered for the extension; null means no
                // association, and the row shows no status.
                string cale = VelviLin.Core.Services.FileAssociationService.CurrentExecutable(ext);
                if (cale == null)
                    return null;
                // Matches on file name only: for example, "D:\Alt\VelviLin.exe" is reported as
                // "VelviLin (altă instalare)".
                if (string.Equals(System.IO.Path.GetFileName(cale), "VelviLin.exe", StringComparison.OrdinalIgnoreCase))
                    return "VelviLin (altă instalare)";
                // Prefers the registered application name; otherwise it uses the executable's file
                // name without extension, so "C:\Windows\notepad.exe" gives "notepad".
                return VelviLin.Core.Services.FileAssociationService.CurrentAppName(ext)
                       ?? System.IO.Path.GetFileNameWithoutExtension(cale);
            }
            catch
            {
                // Any failure while reading the association only hides the status; it never stops
                // the page from building.
                return null;
            }
        }

        /// <summary>
        /// Fixed sample names for demo mode; "cgxml" and any other extension get null, so those
        /// rows show no status.
        /// </summary>
        private static string DemoAplicatie(string ext) => ext switch
        {
            "dxf" => "AutoCAD 2024",
            "pdf" => "Microsoft Edge",
            _ => null,
        };

        private void LaSchimbare(object sender, RoutedEventArgs e)
        {
            // Ignores events raised while the checkboxes are being built and before the first
            // entry.
            if (_seIncarca || !_initializat)
                return;
            var optiuni = Expert.Optiuni;
            optiuni.ScurtaturaDesktop = BifaDesktop.IsChecked == true;
            optiuni.ScurtaturaMeniuStart = BifaMeniuStart.IsChecked == true;
            // Implicite is emptied and refilled from every checkbox, so it mirrors the UI exactly
            // instead of tracking single toggles.
            optiuni.Implicite.Clear();
            foreach (var cp in _bife)
                if (cp.Value.IsChecked == true)
                    optiuni.Implicite.Add(cp.Key);
            ActualizeazaRezumatul();
        }

        private void ActualizeazaRezumatul()
        {
            var manifest = Expert.Manifest;
            TextRezumat.Text = Expert.Operatie switch
            {
                Operatie.Modificare => $"Se schimbă doar scurtăturile și asocierile; programul din {Expert.Optiuni.Radacina} rămâne neatins.",
                Operatie.Actualizare => $"VelviLin {Expert.Existenta?.Versiune} se actualizează la {manifest.Versiune}, în {Expert.Optiuni.Radacina}.",
                Operatie.Reparare => $"VelviLin {manifest.Versiune} se instalează din nou în {Expert.Optiuni.Radacina}.",
                _ => $"VelviLin {manifest.Versiune} se instalează în {Expert.Optiuni.Radacina} ({Marimi.Text(manifest.MarimeAplicatie + manifest.MarimePachet)}).",
            };
            var runtime = RuntimeDotNet.DinCerinta(manifest.Runtime);
            // The runtime row appears only when program files change (not Modificare), the
            // manifest names a runtime, it is not demo mode, and the runtime is not installed. The
            // installed check runs again on every refresh.
            bool instaleazaRuntime = Expert.Operatie != Operatie.Modificare && runtime != null && !Expert.Demo && !runtime.EsteInstalat();
            RandRuntime.Visibility = instaleazaRuntime ? Visibility.Visible : Visibility.Collapsed;
            if (instaleazaRuntime)
                TextRuntime.Text = $"Se instalează și {runtime.Nume}, de la Microsoft (aproximativ 60 MB de descărcat). " +
                                   "Windows va cere confirmarea administratorului pentru el.";
        }
    }
}
