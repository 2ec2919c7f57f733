/*
 * Lets the user choose and check the install folder on a wizard page. Typing in the path field
 * restarts a debounce timer whose tick runs the validation, while the Browse and Default buttons
 * validate at once. Verifica stores its result in _ultima, which decides whether Next is enabled
 * and supplies the path that LaInainteAsync writes back to Expert.Optiuni.Radacina. Each
 * validation also refreshes the status message and the free-space readout for the path's drive.
 * The field is filled from the options only on the first LaIntrare, so later visits keep what the
 * user typed.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>Pagina „Unde se instalează?": folderul propus, schimbabil, cu spațiul liber; validarea cu pauză.</summary>
    public partial class PaginaFolder : Pagina
    {
        /// <summary>
        /// Each text change stops and restarts this timer, so validation runs only after typing
        /// pauses for 350 ms; the tick stops the timer so it fires once per pause.
        /// </summary>
        private readonly DispatcherTimer _intarziere;
        /// <summary>
        /// Result of the latest validation; it stays null until the first Verifica, and
        /// PoateInainte treats null as not OK.
        /// </summary>
        private ValidareLocatie.Rezultat _ultima;
        /// <summary>
        /// Set on the first LaIntrare; until then LaCaleSchimbata ignores text changes, including
        /// the one caused by filling the field from the options.
        /// </summary>
        private bool _initializat;

        public PaginaFolder()
        {
            InitializeComponent();
            _intarziere = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            _intarziere.Tick += (_, __) =>
            {
                _intarziere.Stop();
                Verifica();
            };
        }

        public override bool PoateInainte => _ultima?.Ok ?? false;

        public override void LaIntrare()
        {
            TextIntro.Text = $"VelviLin se instalează doar pentru contul tău ({Environment.UserName}) și se actualizează singur, fără " +
                             "drepturi de administrator. Folderul propus e potrivit pentru aproape oricine.";
            TextNecesar.Text = Marimi.Text(Expert.Manifest.MarimeNecesara);
            // Only the first entry copies the stored root into the field; coming back to the page
            // keeps the user's edit and just revalidates it.
            if (!_initializat)
            {
                _initializat = true;
                CampCale.Text = Expert.Optiuni.Radacina;
            }
            Verifica();
        }

        public override System.Threading.Tasks.Task<bool> LaInainteAsync()
        {
            // Validates the current text synchronously instead of relying on the timer, so a path
            // typed just before clicking Next is still checked.
            Verifica();
            if (_ultima?.Ok != true)
                return System.Threading.Tasks.Task.FromResult(false);
            // Stores the path returned by the validation (_ultima.Cale), not the raw field text.
            Expert.Optiuni.Radacina = _ultima.Cale;
            return System.Threading.Tasks.Task.FromResult(true);
        }

        private void LaCaleSchimbata(object sender, TextChangedEventArgs e)
        {
            if (!_initializat)
                return;
            _intarziere.Stop();
            _intarziere.Start();
            // The Default button is hidden when the trimmed text, with all trailing backslashes
            // removed, equals the default path ignoring case. For example, if the default is
            // "C:\X", then "c:\x\\" counts as equal.
            BtnImplicit.Visibility = string.Equals((CampCale.Text?.Trim().TrimEnd('\\') ?? ""),
                ValidareLocatie.CaleImplicita(), StringComparison.OrdinalIgnoreCase)
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Verifica()
        {
            _ultima = ValidareLocatie.Verifica(CampCale.Text, Expert.Manifest.MarimeNecesara, Expert.Manifest.PachetId);
            if (_ultima.Ok)
            {
                IconitaMesaj.Text = "\uE73E";
                IconitaMesaj.Foreground = (System.Windows.Media.Brush)FindResource("Succes");
                TextMesaj.Foreground = (System.Windows.Media.Brush)FindResource("TextSecundar");
                // On success the message separates three cases: an existing install to reinstall
                // over, an existing usable folder, or a folder that will be created.
                TextMesaj.Text = _ultima.EsteInstalareExistenta
                    ? "Aici e deja instalat VelviLin: programul se reinstalează în același folder."
                    : (Directory.Exists(_ultima.Cale) ? "Folderul e gol și poate fi folosit." : "Folderul se creează la instalare.");
            }
            else
            {
                IconitaMesaj.Text = "\uE783";
                IconitaMesaj.Foreground = (System.Windows.Media.Brush)FindResource("Eroare");
                TextMesaj.Foreground = (System.Windows.Media.Brush)FindResource("Eroare");
                TextMesaj.Text = _ultima.Mesaj;
            }

            // spațiul liber pe discul folderului
            bool discNormal = _ultima.Cale.Length >= 3 && _ultima.Cale[1] == ':' && _ultima.Cale[2] == '\\';
            // Only a path shaped like "X:\..." gets a drive label and a bar. For example,
            // "D:\Apps" gives "Spațiu liber pe D:", while a UNC path gets the plain label.
            EtichetaLiber.Text = discNormal ? $"Spațiu liber pe {_ultima.Cale.Substring(0, 2)}" : "Spațiu liber";
            // Resets the value to a dash and hides the bar, so an unreadable or not-ready drive
            // shows no leftover figures from the previous path.
            TextLiber.Text = "—";
            BaraDisc.Visibility = Visibility.Hidden;
            if (discNormal)
            {
                try
                {
                    var disc = new DriveInfo(_ultima.Cale.Substring(0, 3));
                    if (disc.IsReady)
                    {
                        // Prefers the free space measured by the validation; a negative value
                        // falls back to the drive's own figure.
                        long liber = _ultima.SpatiuLiber >= 0 ? _ultima.SpatiuLiber : disc.AvailableFreeSpace;
                        TextLiber.Text = Marimi.Text(liber);
                        // The bar shows the used fraction, so 20 GB free of 100 GB gives 0.8.
                        // Math.Max keeps the division from using zero when the total size reads 0.
                        BaraDisc.Value = 1 - (double)liber / Math.Max(1, disc.TotalSize);
                        BaraDisc.Visibility = Visibility.Visible;
                    }
                }
                catch
                {
                    /* discul nu se poate citi; textul rămâne */
                }
            }
            AnuntaStarea();
        }

        private void LaRasfoieste(object sender, RoutedEventArgs e)
        {
            var ales = SelectorFolder.Alege(Window.GetWindow(this), "Alege folderul în care se instalează VelviLin",
                CampCale.Text?.Trim() ?? "");
            if (ales == null)
                return;
            // The chosen folder goes through DinFolderAles with the package id, so the field may
            // hold a path derived from the selection rather than the selection itself.
            CampCale.Text = ValidareLocatie.DinFolderAles(ales, Expert.Manifest.PachetId);
            CampCale.CaretIndex = CampCale.Text.Length;
            // Setting Text has just restarted the debounce timer through LaCaleSchimbata; stopping
            // it and validating directly avoids a second, delayed check.
            _intarziere.Stop();
            Verifica();
        }

        private void LaImplicit(object sender, RoutedEventArgs e)
        {
            CampCale.Text = ValidareLocatie.CaleImplicita();
            // Same as Browse: cancels the timer started by the text change and validates
            // immediately.
            _intarziere.Stop();
            Verifica();
        }
    }
}
