/*
 * Builds the welcome page shown when VelviLin is already installed. It compares this installer's
 * version with the installed one and words the description, the reinstall option and the
 * recommended badge from that comparison. Three radio choices map to an Operatie on Expert;
 * LaAlegere rewrites it on every change and rebuilds the page flow. The initial choice is made
 * only on first entry, from an operation already set or otherwise from the version comparison.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using VelviLin.Core.Services;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>Pagina de întâmpinare când există instalare: actualizarea sau reinstalarea / modificarea / dezinstalarea.</summary>
    public partial class PaginaInstalat : Pagina
    {
        private bool _initializat;

        public PaginaInstalat()
        {
            InitializeComponent();
        }

        public override bool ArataInapoi => false;

        public override void LaIntrare()
        {
            var existenta = Expert.Existenta;
            // The texts below treat c > 0 as "installer is newer", c == 0 as the same version, and
            // c < 0 as "installed copy is newer".
            int c = Versiuni.Compara(Expert.Versiune, existenta.Versiune);
            TextInstalare.Text = c > 0
                ? $"Pe calculator e VelviLin {existenta.Versiune}; acest installer aduce versiunea {Expert.Versiune}."
                : c == 0
                    ? $"Pe calculator e deja VelviLin {existenta.Versiune}, aceeași versiune ca în acest installer."
                    : $"Pe calculator e VelviLin {existenta.Versiune}, mai nou decât acest installer ({Expert.Versiune}).";
            TextFolder.Text = existenta.Radacina;
            TextFolder.ToolTip = existenta.Radacina;

            // Reinstalling needs a package or demo mode. Without either, the option is hidden and
            // the note shows EroarePachet, or a generic message when that is null.
            bool oferaReinstalare = Expert.Pachet != null || Expert.Demo;
            TitluReinstalare.Text = c > 0 ? $"Actualizează la {Expert.Versiune}" : $"Reinstalează VelviLin {Expert.Versiune}";
            TextReinstalare.Text = c > 0
                ? "Programul se înlocuiește cu versiunea nouă, în același folder. Setările, sesiunea și datele tale rămân."
                : c == 0
                    ? "Programul se instalează din nou, în același folder: ajută dacă VelviLin nu mai pornește corect. " +
                      "Setările și datele tale rămân."
                    : "Versiunea instalată e mai nouă: reinstalarea ar aduce o versiune mai veche (VelviLin se actualizează apoi singur, la pornire).";
            // The "recommended" badge appears only for a real upgrade (c > 0).
            EticRecomandat.Visibility = c > 0 ? Visibility.Visible : Visibility.Collapsed;
            AlegereReinstalare.Visibility = oferaReinstalare ? Visibility.Visible : Visibility.Collapsed;
            if (!oferaReinstalare)
                ArataNota(Expert.EroarePachet ?? "Acest installer nu poate reinstala programul.");
            else if (FereastraPrincipala.EsteAdministrator())
                ArataNota("Ai pornit installerul ca administrator: se modifică instalarea contului care rulează installerul.");

            if (!_initializat)
            {
                _initializat = true;
                switch (Expert.Operatie)
                {
                    case Operatie.Modificare:
                        AlegereModificare.IsChecked = true;
                        break;
                    case Operatie.Dezinstalare:
                        AlegereDezinstalare.IsChecked = true;
                        break;
                    default:
                        // By default, reinstall is preselected only when the installer is not
                        // older. If the installed copy is newer or no package exists, Modify is
                        // preselected, so a downgrade is never chosen by default.
                        if (oferaReinstalare && c >= 0) AlegereReinstalare.IsChecked = true;
                        else AlegereModificare.IsChecked = true;
                        break;
                }
            }
        }

        private void ArataNota(string text)
        {
            TextNota.Text = text;
            Nota.Visibility = Visibility.Visible;
        }

        private void LaAlegere(object sender, RoutedEventArgs e)
        {
            // Returns early while Expert is not yet set, so Checked events raised before the page
            // is attached to the wizard change nothing.
            if (Expert == null)
                return;
            int c = Versiuni.Compara(Expert.Versiune, Expert.Existenta.Versiune);
            // The reinstall choice becomes Actualizare only for a newer installer; the same
            // version, or an older one (c < 0), becomes Reparare.
            if (AlegereReinstalare.IsChecked == true)
                Expert.Operatie = c > 0 ? Operatie.Actualizare : Operatie.Reparare;
            else if (AlegereModificare.IsChecked == true)
                Expert.Operatie = Operatie.Modificare;
            else
                Expert.Operatie = Operatie.Dezinstalare;
            // traseul paginilor se schimbă după operația aleasă
            Fereastra?.ConstruiesteFluxul();
            AnuntaStarea();
        }
    }
}
