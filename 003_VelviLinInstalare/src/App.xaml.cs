/*
 * Decides from the parsed command line how the installer runs, and returns its result as the
 * process exit code. A package-compose run exits with the code from Compunere.Ruleaza. A
 * command-line error exits with 2, and a second instance exits with 3 unless the run is demo or
 * capture. Silent runs finish without windows, and every other run opens the main window. The
 * mutex is held until exit, and unhandled dispatcher exceptions are logged.
 */
using System;
using System.Threading;
using System.Windows;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field so the mutex stays referenced while the app runs; OnExit disposes it.
        /// </summary>
        private Mutex _oSinguraInstanta;

        /// <summary>
        /// Copied from the command line so LaEroareNeprevazuta, which gets no command, knows not to
        /// show a message box.
        /// </summary>
        private bool _silentios;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Subscribed before any other step, so exceptions the dispatcher sees from later
            // startup steps are logged.
            DispatcherUnhandledException += LaEroareNeprevazuta;

            var comanda = LinieComanda.Citeste(e.Args);
            _silentios = comanda.Silentios;

            if (comanda.CompunePachet)
            {
                Shutdown(Compunere.Ruleaza(comanda));
                return;
            }

            if (comanda.Eroare != null)
            {
                Jurnal.Scrie("Linia de comandă: " + comanda.Eroare);
                if (!comanda.Silentios)
                    MessageBox.Show(comanda.Eroare, "Instalare VelviLin", MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown(2);
                return;
            }

            // O singură instanță, cu excepția rulărilor demo sau de captură.
            _oSinguraInstanta = new Mutex(true, "Local\\VelviLin.Instalare", out bool oPrimaInstanta);
            // Demo and capture runs skip the single-instance check but still create and keep the
            // mutex.
            if (!oPrimaInstanta && !comanda.Demo && comanda.Captura == null)
            {
                if (!comanda.Silentios)
                    MessageBox.Show("Installerul VelviLin e deja deschis.", "Instalare VelviLin",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown(3);
                return;
            }

            var expert = Expert.Pregateste(comanda);

            if (comanda.Silentios)
            {
                int codIesire;
                try
                {
                    // The exit code comes from the silent run itself; an exception turns it into
                    // 1.
                    codIesire = await ModSilentios.RuleazaAsync(expert, comanda);
                }
                catch (Exception ex)
                {
                    Jurnal.Scrie($"Instalarea fără ferestre a eșuat: {ex}");
                    codIesire = 1;
                }
                Shutdown(codIesire);
                return;
            }

            var principala = new FereastraPrincipala(expert, comanda.Captura);
            MainWindow = principala;
            // Closing the main window ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            principala.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Errors while disposing are ignored so base.OnExit still runs.
            try { _oSinguraInstanta?.Dispose(); }
            catch (Exception) { }
            base.OnExit(e);
        }

        private void LaEroareNeprevazuta(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Jurnal.Scrie($"Eroare neprevăzută: {e.Exception}");
            // Marking the exception handled keeps the process alive. The main window shows the
            // error itself when it is loaded; otherwise the installer ends, and outside silent mode
            // a message box first points to the log file.
            e.Handled = true;
            if (MainWindow is FereastraPrincipala principala && principala.IsLoaded)
                principala.ArataEroareNeprevazuta(e.Exception);
            else
            {
                if (!_silentios)
                    MessageBox.Show("Installerul s-a oprit: " + e.Exception.Message + "\n\nJurnalul: " + Jurnal.Fisier,
                        "Instalare VelviLin", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
            }
        }
    }
}
