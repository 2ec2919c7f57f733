/*
 * Welcome page of the wizard. On entry it fills the title, account sentence, licence checkbox and
 * administrator warning, and it shows a release-notes toggle when the manifest carries notes.
 * Continuing depends on Expert.LicentaAcceptata, which the checkbox handler writes and then
 * announces through AnuntaStarea so the window re-reads PoateInainte. A click on the licence text
 * toggles the checkbox unless it lands inside a hyperlink. Hyperlink navigation is handed to the
 * window's address opener.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    public partial class PaginaBunVenit : Pagina
    {
        public PaginaBunVenit() => InitializeComponent();

        public override bool PoateInainte => Expert.LicentaAcceptata;
        public override bool ArataInapoi => false;

        public override void LaIntrare()
        {
            Titlu.Text = "Instalează VelviLin " + Expert.Versiune;
            TextCont.Text = "Se instalează pentru " + Environment.UserName +
                ", fără să schimbe nimic altor utilizatori.";
            // The checkbox is restored from Expert, so coming back to this page keeps the earlier
            // choice.
            BifaLicenta.IsChecked = Expert.LicentaAcceptata;
            AvertismentAdmin.Visibility = FereastraPrincipala.EsteAdministrator()
                ? Visibility.Visible : Visibility.Collapsed;

            // The pattern binds note only when Construieste returns non-null. Otherwise the button
            // keeps its XAML visibility.
            if (Noutati.Construieste(Expert.Manifest.Noutati) is { } note)
            {
                ContinutNoutati.Content = note;
                BtnNoutati.Content = "Ce e nou în versiunea " + Expert.Versiune;
                BtnNoutati.Visibility = Visibility.Visible;
            }
        }

        private void LaLicenta(object? sender, RoutedEventArgs e)
        {
            Expert.LicentaAcceptata = BifaLicenta.IsChecked == true;
            AnuntaStarea();
        }

        /// <summary>Dacă utilizatorul apasă pe un link din licență, nu vrea să bifeze ceva.</summary>
        private void LaTextLicenta(object? sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject d && EsteInLegatura(d)) return;
            // A null (indeterminate) state counts as unchecked, so the click turns it to true.
            BifaLicenta.IsChecked = !(BifaLicenta.IsChecked == true);
        }

        private static bool EsteInLegatura(DependencyObject element)
        {
            // Walks upward from the clicked element until a Hyperlink is found or no parent
            // remains. Content elements such as text runs use their Parent, and other elements use
            // LogicalTreeHelper.
            for (DependencyObject? d = element; d != null;
                 d = (d as FrameworkContentElement)?.Parent ?? LogicalTreeHelper.GetParent(d))
            {
                if (d is Hyperlink) return true;
            }
            return false;
        }

        /// <summary>Linkurile din licență.</summary>
        private void LaLegatura(object sender, RequestNavigateEventArgs e)
        {
            FereastraPrincipala.DeschideAdresa(e.Uri.AbsoluteUri);
            // Marking the event handled stops further routing of it.
            e.Handled = true;
        }

        private void LaNoutati(object? sender, RoutedEventArgs e)
        {
            // The panel opens when it is not currently visible, and a second click collapses it
            // again.
            var deschis = PanouNoutati.Visibility != Visibility.Visible;
            PanouNoutati.Visibility = deschis ? Visibility.Visible : Visibility.Collapsed;
            // Abia după ce panoul a intrat în layout.
            if (deschis)
                Dispatcher.BeginInvoke(new Action(() => PanouNoutati.BringIntoView()),
                    System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
