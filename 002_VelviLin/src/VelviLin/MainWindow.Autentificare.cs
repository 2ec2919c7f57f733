using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Media;
using MahApps.Metro.Controls;
using VelviLin.Helpers;

namespace VelviLin
{
    /// <summary>
    /// Portile contului: lucrul cu districtul, sectoarele, ID-urile si zona intravilan
    /// porneste doar cu o sesiune validata de server.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>Sesiune validata si datele serverului incarcate; altfel se cere autentificarea.</summary>
        private Task<bool> EnsureAccountSessionAsync() => AsiguraAutentificareSiDateServer();

        /// <summary>Varianta sincrona: fara o sesiune validata se deschide fereastra de autentificare.</summary>
        private bool EnsureAccountSessionWithDialog()
        {
            if (AuthService.Instance.IsAuthenticated && AuthService.Instance.SessionValidated)
                return true;
            return new LoginWindow { Owner = this }.ShowDialog() == true;
        }

        private bool z() => EnsureAccountSessionWithDialog();

        /// <summary>Rescrierea fisierelor DXF cere si drepturi de administrator Windows.</summary>
        private bool EnsureEsteAdmin()
        {
            using var identitate = WindowsIdentity.GetCurrent();
            if (new WindowsPrincipal(identitate).IsInRole(WindowsBuiltInRole.Administrator))
                return true;
            MessageManager.SendStatus("Rescrierea fișierelor DXF cere drepturi de administrator.", Brushes.Orange);
            return false;
        }
    }
}
