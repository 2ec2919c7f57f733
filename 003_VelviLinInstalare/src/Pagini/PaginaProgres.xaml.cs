/*
 * Runs the chosen operation and shows its progress. LaIntrare works only on the first entry: it
 * subscribes to the log and cancel-state events, sets the titles, builds one row per step, shows
 * an initial state and starts RuleazaAsync without awaiting it. RuleazaAsync sends the call to the
 * Instalator according to Expert.Operatie. Progress reports come back through Arata, which moves
 * the bar and marks each row done, current or next. When the call finishes, the result is stored
 * in Expert and the window moves to "final"; a cancellation moves it back to "optiuni" instead.
 * LaAnulareAsync trigges the cancellation token, and the Unloaded handler removes the event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    // Execuția operațiunii: bara, textul etapei în curs și lista etapelor.
    // Detaliile apar doar în jurnal, la cerere.
    public partial class PaginaProgres : Pagina
    {
        /// <summary>
        /// Each step row shows one of three states: an outlined circle for a step not yet reached,
        /// a spinning arc for the step in progress, and a filled circle with a check mark for a
        /// finished step.
        /// </summary>
        private enum StareEtapa
        {
            Urmatoare,
            Curenta,
            Facuta
        }

        /// <summary>
        /// Only InstaleazaAsync receives this token, so only install, update and repair can be
        /// stopped. LaAnulareAsync triggers it after the user confirms.
        /// </summary>
        private readonly CancellationTokenSource _anulare = new();
        /// <summary>
        /// Rows are kept in the order they were built. Arata relies on that order to mark every row
        /// before the current step as done.
        /// </summary>
        private readonly List<(Etapa Etapa, Grid Iconita, TextBlock Text)> _etape = new();
        /// <summary>
        /// Stops a second LaIntrare call from subscribing again and starting the operation twice.
        /// </summary>
        private bool _pornit;
        /// <summary>
        /// Set once the operation ends, whether by success, failure or cancellation. It hides the
        /// cancel button and makes LaAnulareAsync decline.
        /// </summary>
        private bool _terminat;

        public PaginaProgres()
        {
            InitializeComponent();
            // Removes the handlers when the page leaves, so log lines and cancel-state changes
            // stop reaching it. Expert is checked for null because the page may unload without
            // ever having been entered.
            Unloaded += (_, _) =>
            {
                Jurnal.RandNou -= LaRandJurnal;
                if (Expert != null)
                    Expert.Instalator.PoateAnulaSchimbat -= LaPoateAnula;
            };
        }

        public override bool ArataInainte => false;
        public override bool ArataInapoi => false;
        public override bool ArataAnuleaza => !_terminat;
        /// <summary>
        /// Agrees with the token use in RuleazaAsync: only the operations that receive the token
        /// may offer cancellation, and only while the Instalator allows it.
        /// </summary>
        public override bool PoateAnula => Expert.Instalator.PoateAnula && EOperatieDeInstalare;
        private bool EOperatieDeInstalare =>
            Expert.Operatie is Operatie.Instalare or Operatie.Actualizare or Operatie.Reparare;

        public override void LaIntrare()
        {
            if (_pornit)
                return;
            _pornit = true;

            // Subscribing here rather than in the constructor pairs each subscription with the
            // unsubscription in the Unloaded handler.
            Jurnal.RandNou += LaRandJurnal;
            Expert.Instalator.PoateAnulaSchimbat += LaPoateAnula;

            var v = Expert.Versiune;
            (Supratitlu.Text, Titlu.Text) = Expert.Operatie switch
            {
                Operatie.Actualizare => ("ACTUALIZARE", "Se actualizează VelviLin la " + v),
                Operatie.Reparare => ("REINSTALARE", "Se reinstalează VelviLin " + v),
                Operatie.Modificare => ("OPȚIUNI", "Se aplică opțiunile"),
                Operatie.Dezinstalare => ("DEZINSTALARE", "Se dezinstalează VelviLin"),
                _ => ("INSTALARE", "Se instalează VelviLin " + v)
            };
            Subtitlu.Text = Expert.Operatie is Operatie.Modificare or Operatie.Dezinstalare
                ? "Durează doar câteva secunde."
                : "Durează de obicei mai puțin de un minut. Poți lucra în altă fereastră între timp.";

            // The rows must exist before the first Arata call, because Arata looks up the current
            // step in _etape. The returned task is discarded; RuleazaAsync catches its own
            // exceptions.
            ConstruiesteEtapele();
            Arata(new Progres(PrimaEtapa(), 0, "Se pregătește…"));
            _ = RuleazaAsync();
        }

        /// <summary>
        /// Returns the first row that ConstruiesteEtapele adds for the same operation, so the
        /// initial report highlights the top row.
        /// </summary>
        private Etapa PrimaEtapa() => Expert.Operatie switch
        {
            Operatie.Modificare => Etapa.Configurare,
            Operatie.Dezinstalare => Etapa.Dezinstalare,
            _ => Etapa.Pregatire
        };

        private void ConstruiesteEtapele()
        {
            var lista = new List<(Etapa, string)>();
            if (Expert.Operatie == Operatie.Dezinstalare)
            {
                lista.Add((Etapa.Dezinstalare, "Programul, scurtăturile și asocierile de fișiere"));
            }
            else if (Expert.Operatie == Operatie.Modificare)
            {
                lista.Add((Etapa.Configurare, "Scurtături și asocieri de fișiere"));
            }
            else
            {
                lista.Add((Etapa.Pregatire, "Verificarea pachetului de instalare"));
                // The runtime row appears only when the manifest names a runtime, demo mode is
                // off, and that runtime is not yet installed. Otherwise install shows three rows:
                // Pregatire, Program and Configurare.
                var runtime = RuntimeDotNet.DinCerinta(Expert.Manifest.Runtime);
                if (runtime != null && !Expert.Demo && !runtime.EsteInstalat())
                    lista.Add((Etapa.Runtime, $"{runtime.Nume} (de la Microsoft)"));
                lista.Add((Etapa.Program, "Fișierele programului"));
                lista.Add((Etapa.Configurare, "Scurtături și asocieri de fișiere"));
            }

            // Both the panel and the list are cleared so a rebuild cannot duplicate rows.
            ListaEtape.Children.Clear();
            _etape.Clear();

            foreach (var (e, numeEtapa) in lista)
            {
                var iconita = new Grid
                {
                    Width = 20,
                    Height = 20,
                    VerticalAlignment = VerticalAlignment.Center
                };
                var text = new TextBlock
                {
                    Text = numeEtapa,
                    FontSize = 13.5,
                    Margin = new Thickness(12, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };

                var rand = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                rand.Children.Add(iconita);
                rand.Children.Add(text);
                ListaEtape.Children.Add(rand);

                _etape.Add((e, iconita, text));
            }
        }

        private async Task RuleazaAsync()
        {
            // A Progress created on the UI thread posts each report back to that thread, so Arata
            // can update controls directly.
            var progres = new Progress<Progres>(Arata);
            RezultatOperatie rezultat;

            try
            {
                rezultat = Expert.Operatie switch
                {
                    Operatie.Modificare =>
                        await Expert.Instalator.ModificaAsync(Expert.Existenta, Expert.Optiuni, progres),
                    Operatie.Dezinstalare =>
                        await Expert.Instalator.DezinstaleazaAsync(Expert.Existenta, progres),
                    _ => await Expert.Instalator.InstaleazaAsync(
                        Expert.Operatie, Expert.Optiuni, progres, _anulare.Token)
                };
            }
            catch (OperationCanceledException)
            {
                // A cancellation stores no result. It clears the taskbar progress and returns to
                // the options page instead of the final page.
                _terminat = true;
                Fereastra.ProgresInBaraDeActivitati(null, false);
                Fereastra.Navigheaza("optiuni");
                return;
            }
            catch (Exception e)
            {
                // Any other exception is logged and turned into a failed result, so the final page
                // still appears and reports the failure.
                Jurnal.Scrie($"Operația s-a oprit neașteptat: {e}");
                rezultat = RezultatOperatie.Esec("Operația s-a oprit neașteptat: " + e.Message);
            }

            _terminat = true;
            Expert.Rezultat = rezultat;
            // On success the taskbar progress is cleared with null. On failure it is shown full at
            // 100 and flagged as an error.
            Fereastra.ProgresInBaraDeActivitati(rezultat.Reusit ? null : 100, !rezultat.Reusit);
            AnuntaStarea();

            // The short pause on success lets the animated bar reach its final value before the
            // window moves on.
            if (rezultat.Reusit)
                await Task.Delay(500);
            Fereastra.Navigheaza("final");
        }

        private void Arata(Progres p)
        {
            // Clamps the reported value to the range 0 to 100; for example, 130 becomes 100 and -5
            // becomes 0.
            var procent = Math.Max(0, Math.Min(100, p.Procent));
            // Animates from the bar's current value to the new one over 280 ms instead of jumping.
            Bara.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty,
                new DoubleAnimation(procent, TimeSpan.FromMilliseconds(280)));

            // Rounds down, so 99.6 reads "99%" and the label shows 100% only when the bar is
            // actually full.
            TextProcent.Text = $"{Math.Floor(procent):0}%";
            TextPas.Text = p.Text;
            TextDetaliu.Text = p.Detaliu ?? "";
            Fereastra?.ProgresInBaraDeActivitati(procent);

            // FindIndex returns -1 when the reported step has no row. In that case no row is
            // current and all rows stay pending until the progress reaches 100.
            var indexCurent = _etape.FindIndex(e => e.Etapa == p.Etapa);
            var terminat = procent >= 100;
            for (var i = 0; i < _etape.Count; i++)
            {
                // Example with rows Pregatire, Runtime, Program and Configurare and a report for
                // Program (index 2): rows 0 and 1 become done, row 2 becomes current and row 3
                // stays pending. At 100% every row is done.
                var stare = terminat || i < indexCurent
                    ? StareEtapa.Facuta
                    : i == indexCurent ? StareEtapa.Curenta : StareEtapa.Urmatoare;
                SeteazaEtapa(_etape[i].Iconita, _etape[i].Text, stare);
            }
        }

        // Iconița și textul unei etape se refac doar când starea ei se schimbă.
        private void SeteazaEtapa(Grid iconita, TextBlock text, StareEtapa stare)
        {
            // The state is cached in Tag. Skipping an unchanged row keeps the spinner animation
            // running smoothly instead of restarting it on every progress report.
            if (iconita.Tag is StareEtapa vechi && vechi == stare)
                return;
            iconita.Tag = stare;
            iconita.Children.Clear();

            if (stare == StareEtapa.Curenta)
            {
                iconita.Children.Add(new System.Windows.Shapes.Ellipse
                {
                    Stroke = new SolidColorBrush(Color.FromRgb(46, 61, 52)),
                    StrokeThickness = 2
                });
                // A quarter arc from the top of the 20×20 box to its right side. It spins around
                // its centre (origin 0.5, 0.5) once every 0.9 seconds, without end.
                var arc = new System.Windows.Shapes.Path
                {
                    Data = System.Windows.Media.Geometry.Parse("M 10,1 A 9,9 0 0 1 19,10"),
                    Stroke = (System.Windows.Media.Brush)FindResource("Accent"),
                    StrokeThickness = 2,
                    StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                    StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
                    RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                    Width = 20,
                    Height = 20
                };
                var rot = new RotateTransform();
                arc.RenderTransform = rot;
                rot.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(0.9))
                    {
                        RepeatBehavior = RepeatBehavior.Forever
                    });
                iconita.Children.Add(arc);
                text.Foreground = (System.Windows.Media.Brush)FindResource("Text");
                text.FontWeight = FontWeights.SemiBold;
                return;
            }

            if (stare == StareEtapa.Facuta)
            {
                iconita.Children.Add(new System.Windows.Shapes.Ellipse
                {
                    Fill = (System.Windows.Media.Brush)FindResource("Primar")
                });
                iconita.Children.Add(new System.Windows.Shapes.Path
                {
                    Data = System.Windows.Media.Geometry.Parse("M 5.6,10.3 L 8.6,13.2 L 14.4,7"),
                    Stroke = System.Windows.Media.Brushes.White,
                    StrokeThickness = 1.8,
                    StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                    StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
                    StrokeLineJoin = System.Windows.Media.PenLineJoin.Round
                });
                text.Foreground = (System.Windows.Media.Brush)FindResource("TextSecundar");
                text.FontWeight = FontWeights.Normal;
                return;
            }

            iconita.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Stroke = new SolidColorBrush(Color.FromRgb(74, 94, 82)),
                StrokeThickness = 1.5,
                Margin = new Thickness(1)
            });
            text.Foreground = (System.Windows.Media.Brush)FindResource("TextEstompat");
            text.FontWeight = FontWeights.Normal;
        }

        public override async Task<bool> LaAnulareAsync()
        {
            // Returns false once the operation has ended; in every other case it shows a dialog
            // and returns true.
            if (_terminat)
                return false;

            // While the installer reports that cancelling is not possible, the dialog only informs
            // the user and nothing is cancelled.
            if (!PoateAnula)
            {
                await Fereastra.IntreabaAsync("Încă puțin",
                    "Operația e la jumătate și nu se poate opri acum fără să lase VelviLin pe jumătate instalat. " +
                    "Durează de obicei câteva secunde.", "Bine", null, TipDialog.Intrebare);
                return true;
            }

            var raspuns = await Fereastra.IntreabaAsync("Oprești instalarea?",
                "Programul nu s-a copiat încă; VelviLin nu va fi instalat.", "Oprește instalarea", "Continuă",
                TipDialog.Pericol);
            // Cancelling only signals the token. The operation actually stops when InstaleazaAsync
            // throws OperationCanceledException, which RuleazaAsync handles.
            if (raspuns)
                _anulare.Cancel();
            return true;
        }

        /// <summary>
        /// BeginInvoke queues AnuntaStarea on the page's dispatcher, so the handler works whichever
        /// thread raises the event.
        /// </summary>
        private void LaPoateAnula() =>
            Dispatcher.BeginInvoke(new Action(AnuntaStarea));

        private void LaRandJurnal(string rand) =>
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A newline separator is added before every line except the first, and the view
                // scrolls to keep the newest line visible.
                CampJurnal.AppendText((CampJurnal.Text.Length > 0 ? Environment.NewLine : "") + rand);
                CampJurnal.ScrollToEnd();
            }));

        private void LaDetalii(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles the log field between visible and collapsed and switches the button label to
            // match.
            var arata = CampJurnal.Visibility != System.Windows.Visibility.Visible;
            CampJurnal.Visibility = arata ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BtnDetalii.Content = arata ? "Ascunde detaliile" : "Arată detaliile";
        }
    }
}
