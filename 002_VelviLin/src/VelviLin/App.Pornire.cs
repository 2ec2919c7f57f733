using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using VelviLin.Core.Services;

namespace VelviLin
{
    /// <summary>Pornirea: fereastra principală, instanța unică și fișierul din linia de comandă.</summary>
    public partial class App
    {
        private readonly CancellationTokenSource _oprireAscultare = new();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var fereastra = new VelviLin.MainWindow();
            MainWindow = fereastra;
            fereastra.Show();

            // Semnul arată unei a doua porniri că fișierele ei au cine să le primească.
            string canal = InstantaUnica.NumeCanalImplicit;
            InstantaUnica.OcupaSemnul(canal);
            _ = InstantaUnica.AscultaAsync(canal,
                cale => Dispatcher.Invoke(() => { fereastra.DeschideDinAltaInstanta(cale); return true; }),
                _oprireAscultare.Token);

            string? deschis = e.Args.FirstOrDefault(a => InstantaUnica.AreFile(a) && File.Exists(a));
            if (deschis != null)
                fereastra.DeschideDinAltaInstanta(deschis);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _oprireAscultare.Cancel();
            base.OnExit(e);
        }
    }
}
