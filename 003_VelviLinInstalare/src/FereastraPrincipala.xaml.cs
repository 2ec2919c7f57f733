/*
 * Runs the installer's main window as a step-by-step wizard. Expert holds the operation, results
 * and options, and chooses an ordered list of page keys. Navigation moves an index through that
 * list, builds or reuses the page for the key, and redraws the step list on the left and the
 * footer buttons. An overlay dialog sits on top of the pages. It is backed by one shared
 * TaskCompletionSource, so a caller awaits the user's answer, and opening a new dialog first
 * resolves any pending one as false. Closing the window is always routed through a confirmation
 * unless the flow has reached "final".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Shell;
using VelviLin.Instalare.Logica;
using VelviLin.Instalare.Pagini;

namespace VelviLin.Instalare
{
    public partial class FereastraPrincipala : Window
    {
        /// <summary>
        /// Native call used only in OnSourceInitialized. Its return value is ignored there.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Shared state handed to every page. Its Operatie, Existenta, Rezultat and Demo values
        /// decide the flow and the behaviour at its end.
        /// </summary>
        private readonly Expert _expert;
        /// <summary>
        /// When this is non-null, the window is placed off screen and left out of the taskbar, and
        /// page and dialog animations are skipped.
        /// </summary>
        private readonly string _captura;
        /// <summary>
        /// Page cache keyed by flow key. Pages other than "progres" and "final" are reused, so they
        /// keep their state when the user goes back.
        /// </summary>
        private readonly Dictionary<string, Pagini.Pagina> _pagini = new Dictionary<string, Pagini.Pagina>();
        /// <summary>
        /// Ordered page keys of the current flow. _index points into this list, and CheiaCurenta
        /// reads it, so it must not be empty once the window is loaded.
        /// </summary>
        private List<string> _flux = new List<string>();
        private int _index;
        /// <summary>
        /// Set while a Next action is awaited. It disables Next and Back and makes further Next
        /// clicks return early.
        /// </summary>
        private bool _ocupat;
        /// <summary>
        /// Lets OnClosing allow the close. It is set only just before Close() is called on purpose.
        /// </summary>
        private bool _poateInchide;
        /// <summary>
        /// Pending overlay-dialog answer. It is null when no dialog is open.
        /// </summary>
        private TaskCompletionSource<bool> _dialog;

        internal FereastraPrincipala(Expert expert, string captura)
        {
            _expert = expert;
            _captura = captura;
            InitializeComponent();
            TextVersiune.Text = "Versiunea " + expert.Versiune;
            EticDemo.Visibility = expert.Demo ? Visibility.Visible : Visibility.Collapsed;
            var zona = SystemParameters.WorkArea;
            // Caps the size at the work area minus 16, but never below 760 by 500. On a work area
            // 1366 wide the cap is 1350. On one only 700 wide the cap stays 760, which is wider
            // than the screen.
            Width = Math.Min(Width, Math.Max(760, zona.Width - 16));
            Height = Math.Min(Height, Math.Max(500, zona.Height - 16));
            if (captura != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = -32000;
                Top = -32000;
                ShowInTaskbar = false;
            }
            // A package error with no existing installation becomes a failed result here, so the
            // one-page "final" flow that Flux returns has something to show.
            if (expert.EroarePachet != null && expert.Existenta == null)
                expert.Rezultat = RezultatOperatie.Esec(expert.EroarePachet, null);
            ConstruiesteFluxul();
            // The first page is shown only after loading, without animation and as a forward move.
            Loaded += (_, __) => Navigheaza(0, false, false);
        }

        internal Pagina PaginaCurenta => (Pagina)Gazda.Content;

        private string CheiaCurenta => _flux[_index];

        /// <summary>
        /// Picks the page sequence. A package error with nothing installed gives only "final".
        /// Install uses welcome, folder, options, progress, final. Uninstall uses installed,
        /// confirmation, progress, final. Any other operation falls to the modify-style list.
        /// </summary>
        private static List<string> Flux(Expert expert)
        {
            if (expert.EroarePachet != null && expert.Existenta == null)
                return new List<string> { "final" };
            switch (expert.Operatie)
            {
                case Operatie.Instalare:
                    return new List<string> { "bunvenit", "folder", "optiuni", "progres", "final" };
                case Operatie.Dezinstalare:
                    return new List<string> { "instalat", "confirmare", "progres", "final" };
                default:
                    return new List<string> { "instalat", "optiuni", "progres", "final" };
            }
        }

        /// <summary>
        /// Rebuilds the flow after Expert changes and keeps the user on the same page key if the
        /// new flow still has it. For example, switching from Install to Modify while on "optiuni"
        /// moves _index from 2 to 1. If the key is gone, the index resets to 0.
        /// </summary>
        internal void ConstruiesteFluxul()
        {
            var cheieCurenta = _flux.Count > 0 ? CheiaCurenta : null;
            _flux = Flux(_expert);
            _index = cheieCurenta != null && _flux.Contains(cheieCurenta) ? _flux.IndexOf(cheieCurenta) : 0;
            ActualizeazaPasii();
        }

        /// <summary>
        /// Returns the page for a key. Cached pages are returned as they are. "progres" and "final"
        /// are always created fresh, so a rerun starts clean. Any key not listed in the switch
        /// produces a PaginaFinal.
        /// </summary>
        private Pagini.Pagina Pagina(string cheie)
        {
            Pagini.Pagina gata;
            if (cheie != "progres" && cheie != "final" && _pagini.TryGetValue(cheie, out gata))
                return gata;
            Pagini.Pagina pagina;
            switch (cheie)
            {
                case "bunvenit": pagina = new PaginaBunVenit(); break;
                case "instalat": pagina = new PaginaInstalat(); break;
                case "folder": pagina = new PaginaFolder(); break;
                case "optiuni": pagina = new PaginaOptiuni(); break;
                case "confirmare": pagina = new PaginaDezinstalare(); break;
                case "progres": pagina = new PaginaProgres(); break;
                default: pagina = new PaginaFinal(); break;
            }
            pagina.Expert = _expert;
            pagina.Fereastra = this;
            // Each new page's state changes refresh the footer buttons, so pages never touch the
            // buttons directly.
            pagina.StareSchimbata += (_, __) => ActualizeazaSubsolul();
            _pagini[cheie] = pagina;
            return pagina;
        }

        /// <summary>
        /// The direction is computed before _index changes, so moving to an earlier key slides in
        /// from the left. A key that is not in the flow gives -1, and the call then does nothing.
        /// </summary>
        internal void Navigheaza(string cheie)
        {
            Navigheaza(_flux.IndexOf(cheie), _flux.IndexOf(cheie) < _index, true);
        }

        /// <summary>
        /// The page is put in place and its LaIntrare runs before the steps and footer are redrawn.
        /// This way the footer reads the page's updated text and flags.
        /// </summary>
        private void Navigheaza(int index, bool inapoi, bool animat)
        {
            if (index < 0 || index >= _flux.Count)
                return;
            _index = index;
            var pagina = Pagina(_flux[index]);
            Gazda.Content = pagina;
            pagina.LaIntrare();
            ActualizeazaPasii();
            ActualizeazaSubsolul();
            // Animated entry slides the page 22 pixels from the side of travel and fades it in
            // over 260 ms.
            if (animat && _captura == null)
            {
                var durata = TimeSpan.FromMilliseconds(260);
                var curba = new CubicEase { EasingMode = EasingMode.EaseOut };
                var translatie = new TranslateTransform(inapoi ? -22 : 22, 0);
                pagina.RenderTransform = translatie;
                pagina.Opacity = 0;
                translatie.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(0, durata) { EasingFunction = curba });
                pagina.BeginAnimation(OpacityProperty, new DoubleAnimation(1, durata) { EasingFunction = curba });
            }
            else
            {
                pagina.RenderTransform = Transform.Identity;
                // Clearing the opacity animation is needed because a running animation would
                // override the local Opacity of 1 on a reused page.
                pagina.BeginAnimation(OpacityProperty, null);
                pagina.Opacity = 1;
            }
            // Focus is deferred to Input priority so it runs after the footer update has set the
            // Next button's visibility and enabled state.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (BtnInainte.IsVisible && BtnInainte.IsEnabled)
                    BtnInainte.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Copies the current page's flags onto the footer. Back is also hidden on the first page.
        /// Next and Back are disabled while _ocupat is set, but Cancel depends only on the page's
        /// PoateAnula.
        /// </summary>
        private void ActualizeazaSubsolul()
        {
            var pagina = Gazda.Content as Pagina;
            if (pagina == null)
                return;
            BtnInainte.Content = pagina.TextInainte;
            BtnInainte.Style = (Style)FindResource(pagina.InainteEstePericol ? "BtnPericol" : "BtnPrimar");
            BtnInainte.Visibility = pagina.ArataInainte ? Visibility.Visible : Visibility.Collapsed;
            BtnInainte.IsEnabled = pagina.PoateInainte && !_ocupat;
            BtnInapoi.Visibility = pagina.ArataInapoi && _index > 0 ? Visibility.Visible : Visibility.Collapsed;
            BtnInapoi.IsEnabled = !_ocupat;
            BtnAnuleaza.Visibility = pagina.ArataAnuleaza ? Visibility.Visible : Visibility.Collapsed;
            BtnAnuleaza.IsEnabled = pagina.PoateAnula;
        }

        /// <summary>
        /// Rebuilds the step list from Expert.Pasi. Each step gets a circle with a check mark, an
        /// error mark or its number, then its label, and a connector line after every step except
        /// the last.
        /// </summary>
        private void ActualizeazaPasii()
        {
            ListaPasi.Children.Clear();
            var pasi = _expert.Pasi;
            var eroareLaInstalare = _flux.Count > 0 && CheiaCurenta == "final" && _expert.Rezultat != null && !_expert.Rezultat.Reusit;
            // A failed result on "final" takes precedence and marks the next-to-last step as
            // failed. With five steps, steps 1 to 3 show checks and step 4 shows the error.
            // Otherwise a one-page flow marks the last step as current, and a normal flow uses
            // _index.
            var curent = eroareLaInstalare ? pasi.Length - 2 : _flux.Count == 1 ? pasi.Length - 1 : _index;
            for (var i = 0; i < pasi.Length; i++)
            {
                var gata = i < curent;
                var aici = i == curent;
                var eroare = eroareLaInstalare && aici;
                var bulina = new Grid { Width = 24, Height = 24 };
                bulina.Children.Add(new Ellipse
                {
                    Fill = eroare ? new SolidColorBrush(Color.FromRgb(184, 66, 61))
                        : gata ? (Brush)FindResource("Primar")
                        : aici ? new SolidColorBrush(Color.FromArgb(51, 108, 192, 74)) : Brushes.Transparent,
                    Stroke = eroare ? new SolidColorBrush(Color.FromRgb(184, 66, 61))
                        : gata ? (Brush)FindResource("Primar")
                        : aici ? (Brush)FindResource("Accent") : new SolidColorBrush(Color.FromRgb(74, 94, 82)),
                    StrokeThickness = 1.5
                });
                if (eroare)
                    bulina.Children.Add(new Path
                    {
                        Data = Geometry.Parse("M 12,6.5 L 12,13.5 M 12,17.2 L 12,17.4"),
                        Stroke = Brushes.White, StrokeThickness = 2.2,
                        StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
                    });
                else if (gata)
                    bulina.Children.Add(new Path
                    {
                        Data = Geometry.Parse("M 7,12.4 L 10.4,15.6 L 17,8.6"),
                        Stroke = Brushes.White, StrokeThickness = 2,
                        StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round
                    });
                else
                    bulina.Children.Add(new TextBlock
                    {
                        Text = (i + 1).ToString(), FontSize = 11.5, FontWeight = FontWeights.SemiBold,
                        Foreground = aici ? Brushes.White : new SolidColorBrush(Color.FromRgb(124, 138, 128)),
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
                    });
                var rand = new StackPanel { Orientation = Orientation.Horizontal };
                rand.Children.Add(bulina);
                rand.Children.Add(new TextBlock
                {
                    Text = pasi[i], Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 14, FontWeight = aici ? FontWeights.SemiBold : FontWeights.Normal,
                    Foreground = aici ? Brushes.White
                        : gata ? new SolidColorBrush(Color.FromRgb(200, 212, 200))
                        : new SolidColorBrush(Color.FromRgb(124, 138, 128))
                });
                ListaPasi.Children.Add(rand);
                if (i < pasi.Length - 1)
                    ListaPasi.Children.Add(new Border
                    {
                        Width = 1.5, Height = 18, Margin = new Thickness(11.25, 3, 0, 3),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Background = gata ? (Brush)FindResource("Primar") : new SolidColorBrush(Color.FromRgb(46, 61, 52))
                    });
            }
        }

        /// <summary>
        /// Advances one page. The current page may veto this through LaInainteAsync. On "final",
        /// Next finishes and closes instead. The finally block always clears _ocupat, even when the
        /// page or the close check throws.
        /// </summary>
        private async void LaInainte(object sender, RoutedEventArgs e)
        {
            if (_ocupat || StratDialog.Visibility == Visibility.Visible)
                return;
            _ocupat = true;
            ActualizeazaSubsolul();
            try
            {
                if (!await PaginaCurenta.LaInainteAsync())
                    return;
                if (CheiaCurenta == "final")
                {
                    Finalizeaza();
                    return;
                }
                var urmeaza = _flux[_index + 1];
                // Before the progress page, a running copy of the existing installation must be
                // closed. This check is skipped in demo mode and when modifying.
                var inchideVelviLin = urmeaza == "progres" && !_expert.Demo && _expert.Existenta != null && _expert.Operatie != Operatie.Modificare;
                if (inchideVelviLin && !await AsiguraVelviLinInchisAsync(_expert.Existenta.Radacina))
                    return;
                Navigheaza(_index + 1, false, true);
            }
            finally
            {
                _ocupat = false;
                ActualizeazaSubsolul();
            }
        }

        /// <summary>
        /// Back is ignored while busy, on the first page, or while a dialog is open.
        /// </summary>
        private void LaInapoi(object sender, RoutedEventArgs e)
        {
            if (_ocupat || _index == 0 || StratDialog.Visibility == Visibility.Visible)
                return;
            Navigheaza(_index - 1, true, true);
        }

        private async void LaAnuleaza(object sender, RoutedEventArgs e)
        {
            await CereIesireaAsync();
        }

        private async void LaInchidere(object sender, RoutedEventArgs e)
        {
            await CereIesireaAsync();
        }

        private void LaMinimizare(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void LaLegatura(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            DeschideAdresa(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Any close outside "final", and not requested on purpose, is cancelled and turned into
        /// the exit confirmation. An empty flow closes freely because CheiaCurenta cannot be read
        /// yet.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_poateInchide || _flux.Count == 0 || CheiaCurenta == "final")
                return;
            e.Cancel = true;
            CereIesireaAsync();
        }

        /// <summary>
        /// A page may handle cancelling itself: LaAnulareAsync returning true stops here. Otherwise
        /// the user confirms, and the message tells an install apart from other operations.
        /// </summary>
        private async Task CereIesireaAsync()
        {
            if (StratDialog.Visibility == Visibility.Visible)
                return;
            if (CheiaCurenta == "final")
            {
                _poateInchide = true;
                Close();
                return;
            }
            if (await PaginaCurenta.LaAnulareAsync())
                return;
            var text = _expert.Operatie == Operatie.Instalare
                ? "VelviLin nu a fost instalat. Poți porni installerul oricând din nou."
                : "Nu s-a schimbat nimic.";
            if (await IntreabaAsync("Ieși din installer?", text, "Ieși", "Rămân", TipDialog.Intrebare))
            {
                _poateInchide = true;
                Close();
            }
        }

        /// <summary>
        /// Starts the installed program only after a successful, non-uninstall, non-demo run with
        /// the start option on, using &lt;root&gt;\current\VelviLin.exe. Then it closes the window.
        /// </summary>
        private void Finalizeaza()
        {
            var rezultat = _expert.Rezultat;
            if (rezultat != null && rezultat.Reusit && _expert.PornesteDupa &&
                _expert.Operatie != Operatie.Dezinstalare && rezultat.Radacina != null && !_expert.Demo)
                PornesteVelviLin(System.IO.Path.Combine(rezultat.Radacina, "current", "VelviLin.exe"));
            _poateInchide = true;
            Close();
        }

        private static void PornesteVelviLin(string exe)
        {
            try
            {
                Jurnal.Scrie("Se pornește " + exe);
                // From an administrator process, the path is handed to explorer.exe to open rather
                // than started directly by this process. Otherwise it is shell-executed with its
                // own folder as the working directory. Failures are only logged.
                if (EsteAdministrator())
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + exe + "\"") { UseShellExecute = false });
                else
                    Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = System.IO.Path.GetDirectoryName(exe), UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Jurnal.Scrie("VelviLin nu a putut fi pornit: " + ex.Message);
            }
        }

        /// <summary>
        /// Any failure while reading the identity counts as not administrator.
        /// </summary>
        internal static bool EsteAdministrator()
        {
            try
            {
                using (var identitate = WindowsIdentity.GetCurrent())
                    return new WindowsPrincipal(identitate).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static void DeschideAdresa(string adresa)
        {
            try
            {
                Process.Start(new ProcessStartInfo(adresa) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Jurnal.Scrie("Nu s-a putut deschide " + adresa + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors progress on the taskbar button. procent is 0 to 100 and is scaled to 0 to 1, so
        /// 45 gives 0.45. Null clears the indicator. An error shows a full bar in the error state.
        /// </summary>
        internal void ProgresInBaraDeActivitati(double? procent, bool eroare = false)
        {
            if (eroare)
            {
                BaraActivitati.ProgressState = TaskbarItemProgressState.Error;
                BaraActivitati.ProgressValue = 1;
                return;
            }
            BaraActivitati.ProgressState = procent == null
                ? TaskbarItemProgressState.None
                : TaskbarItemProgressState.Normal;
            BaraActivitati.ProgressValue = (procent ?? 0) / 100;
        }

        /// <summary>
        /// Any open dialog is answered false first, so code awaiting it carries on. Then the
        /// failure is recorded and "final" is shown if the flow has it.
        /// </summary>
        internal void ArataEroareNeprevazuta(Exception ex)
        {
            if (StratDialog.Visibility == Visibility.Visible)
                InchideDialogul(false);
            _expert.Rezultat = RezultatOperatie.Esec("Installerul s-a oprit neașteptat: " + ex.Message, null);
            if (_flux.Contains("final"))
                Navigheaza("final");
        }

        /// <summary>
        /// Returns true once no copy from this root is running. The user is asked to close it, and
        /// a wait dialog races the close against the user's cancel for up to 90 seconds. If the
        /// close times out, the user is offered a forced stop, which is then given 15 seconds.
        /// </summary>
        private async Task<bool> AsiguraVelviLinInchisAsync(string radacina)
        {
            if (!ProceseVelviLin.Ruleaza(radacina))
                return true;
            if (!await IntreabaAsync("VelviLin e deschis",
                "Salvează ce lucrezi în VelviLin, apoi apasă „Închide VelviLin”. Dacă VelviLin întreabă ceva la închidere, răspunde în fereastra lui.",
                "Închide VelviLin", "Renunță", TipDialog.Avertisment))
                return false;
            ProceseVelviLin.CereInchiderea(radacina);
            var renunta = ArataAsteptarea("Se așteaptă închiderea VelviLin…", "Installerul continuă singur după ce VelviLin se închide.", "Renunță");
            var inchis = ProceseVelviLin.AsteaptaInchiderea(radacina, TimeSpan.FromSeconds(90));
            // The wait dialog's task completes only when the user presses its button, which
            // answers false, so it finishing first means the user gave up.
            if (await Task.WhenAny(inchis, renunta) == renunta)
                return false;
            // The wait dialog is dismissed with true. Only the finished close task is read after
            // this.
            InchideDialogul(true);
            if (await inchis)
                return true;
            if (!await IntreabaAsync("VelviLin nu s-a închis",
                "Îl opresc forțat? Ce nu ai salvat în VelviLin se pierde.", "Oprește VelviLin", "Renunță", TipDialog.Pericol))
                return false;
            ProceseVelviLin.Opreste(radacina);
            return await ProceseVelviLin.AsteaptaInchiderea(radacina, TimeSpan.FromSeconds(15));
        }

        // ---------- Dialogul suprapus ----------

        internal Task<bool> IntreabaAsync(string titlu, string mesaj, string da, string nu, TipDialog tip)
        {
            // Shows a yes/no question and completes with true for the yes button. When nu is null
            // there is a single button that serves as both default and cancel, so Escape also
            // answers true.
            PregatesteDialogul(titlu, mesaj, tip);
            DialogAsteptare.Visibility = Visibility.Collapsed;
            DialogDa.Visibility = Visibility.Visible;
            DialogDa.Content = da;
            DialogDa.Style = (Style)FindResource(tip == TipDialog.Pericol ? "BtnPericol" : "BtnPrimar");
            DialogNu.Content = nu;
            DialogNu.Visibility = nu == null ? Visibility.Collapsed : Visibility.Visible;
            DialogDa.IsDefault = true;
            DialogNu.IsCancel = nu != null;
            if (nu == null)
                DialogDa.IsCancel = true;
            DeschideDialogul();
            Dispatcher.BeginInvoke((Action)(() => DialogDa.Focus()), DispatcherPriority.Input);
            return _dialog.Task;
        }

        /// <summary>
        /// Shows a wait dialog with only a cancel button, which completes the task with false. The
        /// caller ends the wait itself with InchideDialogul(true).
        /// </summary>
        internal Task<bool> ArataAsteptarea(string titlu, string mesaj, string textButon)
        {
            PregatesteDialogul(titlu, mesaj, TipDialog.Intrebare);
            DialogIconita.Text = "\uE916";
            DialogAsteptare.Visibility = Visibility.Visible;
            DialogDa.Visibility = Visibility.Collapsed;
            DialogNu.Content = textButon;
            DialogNu.Visibility = Visibility.Visible;
            DialogNu.IsCancel = true;
            DeschideDialogul();
            return _dialog.Task;
        }

        private void PregatesteDialogul(string titlu, string mesaj, TipDialog tip)
        {
            // A still-pending earlier dialog is resolved as false before being replaced, so its
            // awaiter is never left hanging.
            _dialog?.TrySetResult(false);
            _dialog = new TaskCompletionSource<bool>();
            DialogTitlu.Text = titlu;
            DialogMesaj.Text = mesaj;
            switch (tip)
            {
                case TipDialog.Avertisment:
                    DialogIconita.Text = "\uE7BA";
                    DialogIconita.Foreground = (Brush)FindResource("Avertisment");
                    DialogFondIconita.Background = new SolidColorBrush(Color.FromRgb(58, 47, 18));
                    break;
                case TipDialog.Pericol:
                    DialogIconita.Text = "\uE7BA";
                    DialogIconita.Foreground = (Brush)FindResource("Eroare");
                    DialogFondIconita.Background = new SolidColorBrush(Color.FromRgb(58, 28, 27));
                    break;
                default:
                    DialogIconita.Text = "\uE9CE";
                    DialogIconita.Foreground = (Brush)FindResource("AccentDeschis");
                    DialogFondIconita.Background = new SolidColorBrush(Color.FromRgb(22, 48, 36));
                    break;
            }
        }

        /// <summary>
        /// Disables the page host and footer, and takes default and cancel away from the main
        /// buttons so Enter and Escape go to the dialog.
        /// </summary>
        private void DeschideDialogul()
        {
            BtnInainte.IsDefault = false;
            BtnAnuleaza.IsCancel = false;
            Gazda.IsEnabled = false;
            Subsol.IsEnabled = false;
            StratDialog.Visibility = Visibility.Visible;
            if (_captura == null)
            {
                StratDialog.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(160)));
                var scara = new System.Windows.Media.ScaleTransform(0.96, 0.96);
                CardDialog.RenderTransformOrigin = new Point(0.5, 0.5);
                CardDialog.RenderTransform = scara;
                var curba = new CubicEase { EasingMode = EasingMode.EaseOut };
                scara.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(200)) { EasingFunction = curba });
                scara.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(200)) { EasingFunction = curba });
            }
        }

        /// <summary>
        /// Restores the footer's Enter and Escape roles and re-enables the page and footer. _dialog
        /// is cleared before the result is set, so a continuation that opens another dialog keeps
        /// its new source.
        /// </summary>
        private void InchideDialogul(bool rezultat)
        {
            StratDialog.Visibility = Visibility.Collapsed;
            DialogDa.IsDefault = false;
            DialogDa.IsCancel = false;
            DialogNu.IsCancel = false;
            BtnInainte.IsDefault = true;
            BtnAnuleaza.IsCancel = true;
            Gazda.IsEnabled = true;
            Subsol.IsEnabled = true;
            var dialog = _dialog;
            _dialog = null;
            dialog?.TrySetResult(rezultat);
        }

        private void LaDialogDa(object sender, RoutedEventArgs e)
        {
            InchideDialogul(true);
        }

        private void LaDialogNu(object sender, RoutedEventArgs e)
        {
            InchideDialogul(false);
        }

        /// <summary>
        /// Runs once the window handle exists. On builds 22000 and later, two window attributes are
        /// set through dwmapi and the XAML frame border is removed. Any failure leaves the window
        /// as it is.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                if (Environment.OSVersion.Version.Build >= 22000)
                {
                    var hwnd = new WindowInteropHelper(this).Handle;
                    var rotunjit = 2;
                    DwmSetWindowAttribute(hwnd, 33, ref rotunjit, 4);
                    int cenusieInchis = 0x333B2E;
                    DwmSetWindowAttribute(hwnd, 34, ref cenusieInchis, 4);
                    Rama.BorderThickness = new Thickness(0);
                }
            }
            catch (Exception) { }
        }
    }
}
