/*
 * Starts the application. Velopack handles its startup hooks without applying updates
 * automatically and unregisters file associations before uninstall. Arguments are handed to an
 * already running instance when one exists. Otherwise the legacy-install import runs and then the
 * WPF App starts.
 */
using VelviLin.Core.Services;
using VelviLin.Helpers;
using System;
using System.Windows;
using System.Windows.Threading;
using Velopack;

namespace VelviLin
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                VelopackApp.Build()
                    .SetAutoApplyOnStartup(false)
                    .OnBeforeUninstallFastCallback(_ => FileAssociationService.Unregister())
                    .Run();
            }
            catch (Exception veloEx)
            {
                // A Velopack failure is only logged, so startup continues.
                AppPaths.Log("velopack.log", $"VelopackApp.Run a aruncat: {veloEx.GetType().Name}: {veloEx.Message}");
            }

            // Instanță unică: o a doua pornire își deleagă argumentele instanței deja
            // deschise și iese.
            if (InstantaUnica.TrimiteLaInstantaExistenta(args, null, 500))
                return;

            LegacyInstallImport.RunAtStartup();
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
