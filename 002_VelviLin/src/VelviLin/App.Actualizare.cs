using System.Threading.Tasks;
using System.Windows;
using VelviLin.Content;

namespace VelviLin
{
    public partial class App
    {
        /// <summary>
        /// Verificarea actualizarilor la pornire, in fereastra de incarcare (progres si renuntare
        /// la descarcare). true = aplicatia reporneste in versiunea noua sau a pornit setup-ul,
        /// deci pornirea se opreste.
        /// </summary>
        internal static async Task<bool> ActualizeazaLaPornireAsync()
        {
            // Fereastra de incarcare nu e fereastra principala: inchiderea ei nu opreste aplicatia.
            ShutdownMode mod = Current.ShutdownMode;
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var ecran = new LoadingScreen();
            ecran.Show();
            try
            {
                void Raporteaza(string text, int procent) => ecran.UpdateProgress(procent, text);
                var rezultat = await new UpdateService().CheckAndApplyAsync(Raporteaza, ecran.AllowSkip, ecran.SkipToken);
                if (rezultat == UpdateService.Outcome.Restarting)
                    return true;

                // O instalare veche, dintr-o arhiva, nu se actualizeaza prin Velopack: i se ofera setup-ul.
                if (rezultat != UpdateService.Outcome.NotInstalled || !UpdateService.IsLegacyArchiveInstall()
                    || MessageBox.Show(ecran, "Această instalare nu se poate actualiza automat. Descărcați și porniți programul de instalare?",
                        "VelviLin", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
                ecran.AllowSkip(true);
                return await UpdateService.DownloadAndRunSetupAsync(Raporteaza, ecran.SkipToken);
            }
            finally
            {
                ecran.Close();
                if (Current.MainWindow == ecran)
                    Current.MainWindow = null;
                Current.ShutdownMode = mod;
            }
        }
    }
}
