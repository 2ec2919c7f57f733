using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using VelviLin.Core.Oracle;

namespace VelviLin.Helpers
{
    public static class MessageManager
    {
        /// <summary>
        /// Caps each message list at 1000 entries. Each add that exceeds the cap drops the oldest
        /// entry.
        /// </summary>
        private const int MaxMessages = 1000;

        /// <summary>
        /// Captura mesajelor pe firul curent. Câmp ThreadStatic: fiecare fir își are propria
        /// listă de destinație.
        /// </summary>
        [ThreadStatic]
        private static List<(string Text, System.Windows.Media.Brush Color)>? _captura;

        /// <summary>
        /// Deviază mesajele firului curent în lista dată, în loc de bare. Întoarce un obiect
        /// care, la eliberare, restaurează captura anterioară (capturile se pot imbrica).
        /// </summary>
        public static IDisposable Captureaza(List<(string Text, System.Windows.Media.Brush Color)> destinatie)
        {
            // The previous capture is saved so disposing restores it, which lets captures nest.
            // They must be disposed in reverse order of creation.
            List<(string Text, System.Windows.Media.Brush Color)>? anterioara = _captura;
            _captura = destinatie;
            // This capture covers only the current thread. Code after an await that resumes on
            // another thread is not captured; use CaptureazaFluxul for that.
            return new RestaurareCaptura(anterioara);
        }

        /// <summary>
        /// Captura pe fluxul asincron curent (AsyncLocal): prinde și mesajele emise din
        /// continuări și sarcini pornite din acest flux, pe orice fir. La eliberare se
        /// restaurează captura anterioară.
        /// </summary>
        public static IDisposable CaptureazaFluxul(List<(string Text, System.Windows.Media.Brush Color)> destinatie)
        {
            List<(string Text, System.Windows.Media.Brush Color)>? anterioara = _capturaFlux.Value;
            // The AsyncLocal value flows into tasks and continuations started after this point,
            // but a change made inside them does not flow back to the caller.
            _capturaFlux.Value = destinatie;
            return new RestaurareCaptura(anterioara, flux: true);
        }

        private static readonly AsyncLocal<List<(string Text, System.Windows.Media.Brush Color)>?> _capturaFlux = new();

        private sealed class RestaurareCaptura : IDisposable
        {
            private readonly List<(string Text, System.Windows.Media.Brush Color)>? _anterioara;
            private readonly bool _flux;
            private bool _inchis;

            public RestaurareCaptura(List<(string Text, System.Windows.Media.Brush Color)>? anterioara, bool flux = false)
            {
                _anterioara = anterioara;
                _flux = flux;
            }

            public void Dispose()
            {
                // A second Dispose is ignored, so an outer capture that was already restored is
                // not overwritten again.
                if (_inchis) return;
                _inchis = true;
                if (_flux) _capturaFlux.Value = _anterioara;
                else _captura = _anterioara;
            }
        }

        /// <summary>
        /// Deviază mesajul în captura activă, dacă există: întâi cea a firului, altfel cea a
        /// fluxului — într-una singură, nu în ambele.
        /// </summary>
        private static bool DeviazaInCapturi(string? message, Brush? color)
        {
            // While a capture is active, a message is consumed even when it is blank. Blank text
            // is dropped rather than shown in the bars.
            if (_captura != null)
            {
                if (!string.IsNullOrWhiteSpace(message))
                    _captura.Add((message, color ?? System.Windows.Media.Brushes.White));
                return true;
            }
            List<(string Text, System.Windows.Media.Brush Color)>? capcankaFlux = _capturaFlux.Value;
            if (capcankaFlux != null)
            {
                // Lista fluxului poate fi modificată concurent din mai multe fire.
                if (!string.IsNullOrWhiteSpace(message))
                    lock (capcankaFlux)
                        capcankaFlux.Add((message, color ?? System.Windows.Media.Brushes.White));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Construiește mesajul colorat: culoarea apelantului e clasificată într-o nuanță, din
        /// care rezultă pensula afișată și simbolul mesajului.
        /// </summary>
        private static MainWindow.ColoredMessage MessageUpdate(string message, System.Windows.Media.Brush color)
        {
            PaletaMesaje.Nuanta nuanta = PaletaMesaje.Clasifica(color);
            return new MainWindow.ColoredMessage
            {
                Text = message,
                Color = PaletaMesaje.Pensula(nuanta),
                Simbol = PaletaMesaje.Simbol(nuanta, message)
            };
        }

        /// <summary>
        /// Trimite un mesaj pentru afișarea în StatusBar, cu culoarea specificată.
        /// Mesajele noi sunt adăugate la final; cele mai vechi sunt eliminate la depășirea limitei maxime.
        /// </summary>
        /// <param name="message">Mesajul de afișat.</param>
        /// <param name="color">Culoarea mesajului.</param>
        public static void SendStatus(string? message, Brush? color = null)
        {
            // A captured message never reaches the window.
            if (DeviazaInCapturi(message, color)) return;

            MainWindow? window = MainWindow.Instance;
            // Before the main window exists, or after it is gone, messages are silently dropped.
            if (window == null) return;

            if (window == null || string.IsNullOrWhiteSpace(message)) return;

            // The message is built on the calling thread. Only the list change is marshalled to
            // the UI thread.
            MainWindow.ColoredMessage mesaj = MessageUpdate(message, color);

            // Actualizarea listei se programează asincron pe firul UI.
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                window.StatusBarMessages.Add(mesaj);

                // Protejăm lista de la depășirea limitei maxime
                if (window.StatusBarMessages.Count > MaxMessages)
                {
                    window.StatusBarMessages.RemoveAt(0);
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Trimite un mesaj pentru afișarea în MessageBar, cu culoarea specificată.
        /// Mesajele noi sunt adăugate la final; cele mai vechi sunt eliminate la depășirea limitei maxime.
        /// </summary>
        /// <param name="message">Mesajul de afișat.</param>
        /// <param name="color">Culoarea mesajului.</param>
        public static void SendMessage(string? message, Brush? color = null)
        {
            if (DeviazaInCapturi(message, color)) return;

            MainWindow? window = MainWindow.Instance;
            if (window == null) return;

            if (window == null || string.IsNullOrWhiteSpace(message)) return;

            MainWindow.ColoredMessage mesaj = MessageUpdate(message, color);
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                window.MessageBarMessages.Add(mesaj);

                // Protejăm lista de la depășirea limitei maxime
                if (window.MessageBarMessages.Count > MaxMessages)
                {
                    window.MessageBarMessages.RemoveAt(0);
                }
            }), DispatcherPriority.Background);
        }
    }
}
