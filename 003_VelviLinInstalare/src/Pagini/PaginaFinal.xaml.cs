/*
 * Closing page, shown after any operation. It reads Expert.Rezultat, substituting a failure when
 * that is null, renders either a success view or an error view, and then scales the badge up. The
 * success view picks its title and text by Expert.Operatie, offers to start the program except
 * after an uninstall, and lists file types whose association Windows kept. The error view shows
 * the message, optional details and a retry button that clears the result and navigates back.
 * Other handlers open the log, the default-apps settings and links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    public partial class PaginaFinal : Pagina
    {
        public PaginaFinal() => InitializeComponent();

        /// <summary>
        /// A missing result counts as a failure, so the page never reads a null result and the
        /// button text becomes Închide.
        /// </summary>
        private RezultatOperatie Rezultat => Expert.Rezultat ??
            RezultatOperatie.Esec("Operația nu s-a încheiat.");

        public override string TextInainte => Rezultat.Reusit ? "Finalizează" : "Închide";
        public override bool ArataInapoi => false;
        public override bool ArataAnuleaza => false;

        public override void LaIntrare()
        {
            var r = Rezultat;
            if (r.Reusit) ArataReusita(r); else ArataEroarea(r);

            // The same BackEase drives both axes, so they grow together from 0.6 to 1 over 380 ms.
            // With amplitude 0.4 the scale briefly overshoots before settling.
            var revenire = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 };
            InsignaScara.BeginAnimation(ScaleTransform.ScaleXProperty,
                new DoubleAnimation(0.6, 1, TimeSpan.FromMilliseconds(380)) { EasingFunction = revenire });
            InsignaScara.BeginAnimation(ScaleTransform.ScaleYProperty,
                new DoubleAnimation(0.6, 1, TimeSpan.FromMilliseconds(380)) { EasingFunction = revenire });
        }

        private void ArataReusita(RezultatOperatie r)
        {
            InsignaFond.Fill = new LinearGradientBrush(
                Color.FromRgb(0x00, 0x8A, 0x69), Color.FromRgb(0x6C, 0xC0, 0x4A), 45);
            InsignaSemn.Data = Geometry.Parse("M 19,33 L 28,42 L 45,23");
            PanouEroare.Visibility = Visibility.Collapsed;

            // Both shortcut flags give the combined sentence, and a single flag names just that
            // place.
            var o = Expert.Optiuni;
            // Without any shortcut, the user is shown the full path, for example
            // Radacina\current\VelviLin.exe, with the result's root taking precedence over the
            // chosen option.
            var localizare = o.ScurtaturaDesktop && o.ScurtaturaMeniuStart
                ? "Îl găsești pe Desktop și în meniul Start."
                : o.ScurtaturaDesktop
                    ? "Îl găsești pe Desktop."
                    : o.ScurtaturaMeniuStart
                        ? "Îl găsești în meniul Start."
                        : "Îl pornești din " + Path.Combine(r.Radacina ?? o.Radacina, "current", "VelviLin.exe") + ".";

            // The start offer stays on for every operation except uninstall, which turns it off
            // below.
            bool ofertaPornire = true;
            switch (Expert.Operatie)
            {
                case Operatie.Dezinstalare:
                    Titlu.Text = "VelviLin a fost dezinstalat";
                    Text.Text = "Setările și datele tale au rămas pe calculator: dacă " +
                        "instalezi VelviLin din nou, le regăsește. Mulțumim că l-ai folosit!";
                    ofertaPornire = false;
                    break;
                case Operatie.Modificare:
                    Titlu.Text = "Opțiunile au fost aplicate";
                    Text.Text = "Scurtăturile și tipurile de fișiere sunt cum le-ai ales. " + localizare;
                    break;
                case Operatie.Actualizare:
                    Titlu.Text = "VelviLin a fost actualizat la " + Expert.Versiune;
                    Text.Text = localizare + " Setările, sesiunea și datele tale sunt la locul lor.";
                    break;
                case Operatie.Reparare:
                    Titlu.Text = "VelviLin " + Expert.Versiune + " a fost reinstalat";
                    Text.Text = localizare + " Setările, sesiunea și datele tale sunt la locul lor.";
                    break;
                // Covers a fresh install and any Operatie value not listed above.
                default:
                    Titlu.Text = "VelviLin " + Expert.Versiune + " e instalat";
                    Text.Text = localizare + " La prima pornire te autentifici cu contul tău " +
                        "VelviLin; dacă nu ai unul, îl creezi pe velvilin.example.";
                    break;
            }

            // Without the offer, the checkbox is hidden and Expert.PornesteDupa is forced to
            // false, so a choice left from an earlier page cannot trigger a start.
            BifaPorneste.Visibility = ofertaPornire ? Visibility.Visible : Visibility.Collapsed;
            BifaPorneste.IsChecked = ofertaPornire && Expert.PornesteDupa;
            if (!ofertaPornire) Expert.PornesteDupa = false;

            if (r.AsocieriPastrateDeWindows.Count > 0)
            {
                // Each extension gets a leading dot before joining, so ["a","b","c"] reads ".a, .b
                // și .c".
                var extensii = Enumera(r.AsocieriPastrateDeWindows.Select(e => "." + e).ToList());
                TextAsocieri.Text = "Fișierele " + extensii + " se deschid în continuare cu aplicația " +
                    "aleasă de tine în Windows: Windows nu lasă un program să schimbe singur " +
                    "această alegere. Ca să le deschizi cu VelviLin, alege VelviLin în Setări → " +
                    "Aplicații implicite, sau clic dreapta pe un fișier → Deschide cu → VelviLin → " +
                    "„Folosește întotdeauna”.";
                PanouAsocieri.Visibility = Visibility.Visible;
            }
            PanouRepornire.Visibility = r.NecesitaRepornire ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ArataEroarea(RezultatOperatie r)
        {
            InsignaFond.Fill = new SolidColorBrush(Color.FromRgb(0xB8, 0x42, 0x3D));
            InsignaSemn.Data = Geometry.Parse("M 32,18 L 32,36 M 32,45 L 32,45.5");
            BifaPorneste.Visibility = PanouAsocieri.Visibility = PanouRepornire.Visibility = Visibility.Collapsed;
            PanouEroare.Visibility = Visibility.Visible;
            // For the other operations the heading becomes "Installerul nu poate continua" only
            // when a package error exists and the stored result's error equals it.
            Titlu.Text = Expert.Operatie switch
            {
                Operatie.Dezinstalare => "Dezinstalarea nu s-a încheiat",
                Operatie.Modificare => "Opțiunile nu s-au putut aplica",
                _ => Expert.EroarePachet != null && Expert.Rezultat?.Eroare == Expert.EroarePachet
                    ? "Installerul nu poate continua"
                    : "Instalarea nu s-a încheiat",
            };
            // A result without a message still gets a generic sentence.
            Text.Text = r.Eroare ?? "A apărut o eroare.";
            if (!string.IsNullOrWhiteSpace(r.Detalii))
            {
                CampDetalii.Text = r.Detalii;
                CampDetalii.Visibility = Visibility.Visible;
            }
            // Retry is hidden only when there is a package error and nothing is installed. In
            // every other case it is shown.
            BtnReincearca.Visibility = Expert.EroarePachet != null && Expert.Existenta == null
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private static string Enumera(List<string> elemente)
        {
            // With more than one item, all but the last are joined with commas and the last
            // follows "și". One item yields itself, and an empty list yields an empty string.
            return elemente.Count > 1
                ? string.Join(", ", elemente.Take(elemente.Count - 1)) + " și " + elemente.Last()
                : string.Join("", elemente);
        }

        private void LaPorneste(object? sender, RoutedEventArgs e)
        {
            Expert.PornesteDupa = BifaPorneste.IsChecked == true;
        }

        private void LaSetariImplicite(object? sender, RoutedEventArgs e)
        {
            // Build 22000 or higher gets the URI with the registeredAppUser query, and lower
            // builds open the general default-apps page.
            FereastraPrincipala.DeschideAdresa(Environment.OSVersion.Version.Build >= 22000
                ? "ms-settings:defaultapps?registeredAppUser=VelviLin"
                : "ms-settings:defaultapps");
        }

        private void LaReincearca(object? sender, RoutedEventArgs e)
        {
            // The result is cleared before navigating so the next pass produces a fresh one.
            // Navigation goes to the confirmation page for uninstall and to the options page
            // otherwise.
            Expert.Rezultat = null;
            Fereastra.Navigheaza(Expert.Operatie == Operatie.Dezinstalare ? "confirmare" : "optiuni");
        }

        private void LaJurnal(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the log file with its associated program if it exists, otherwise the log
                // folder. Any exception is only written to the log, so the page stays open.
                if (File.Exists(Jurnal.Fisier))
                    Process.Start(new ProcessStartInfo(Jurnal.Fisier) { UseShellExecute = true });
                else
                    FereastraPrincipala.DeschideAdresa(Jurnal.Folder);
            }
            catch (Exception ex)
            {
                Jurnal.Scrie("Jurnalul nu s-a putut deschide: " + ex.Message);
            }
        }

        private void LaLegatura(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            FereastraPrincipala.DeschideAdresa(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
