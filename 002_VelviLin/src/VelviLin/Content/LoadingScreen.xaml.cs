/*
 * Shows progress for a multi-step operation. The update methods marshal to the UI thread through
 * Dispatcher.Invoke, so background code can call them. The skip button cancels a token source that
 * callers watch through SkipToken, and AllowSkip shows or hides that button.
 */
using System.Windows;
namespace VelviLin.Content
{
    /// <summary>
    /// Fereastra de loading care afiseaza lista de taskuri si progresul
    /// </summary>
    public partial class LoadingScreen : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Once cancelled, this source is never reset, so skipping is one-way for the lifetime of
        /// the window.
        /// </summary>
        private readonly CancellationTokenSource _skip = new();

        /// <summary>
        /// Anulat cand userul a apasat <see cref="btnSkip"/>.
        /// </summary>
        public CancellationToken SkipToken => _skip.Token;

        public LoadingScreen()
        {
            InitializeComponent();
        }
        public void AllowSkip(bool allow) => Dispatcher.Invoke(() =>
        {
            btnSkip.Visibility = allow ? Visibility.Visible : Visibility.Collapsed;
            btnSkip.IsEnabled = allow;
        });

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before cancelling so that a single click ends the option, and
            // the step text is replaced immediately.
            btnSkip.IsEnabled = false;
            txtCurrentStep.Text = baa.cal.apP();
            _skip.Cancel();
        }

        /// <summary>
        /// Actualizeaza progresul si pasul curent
        /// </summary>
        public void UpdateProgress(int percentage, string stepDescription)
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value = percentage;
                txtProgress.Text = $"{percentage}{baa.cal.yQ()}";
                txtCurrentStep.Text = stepDescription;
            });
        }

        /// <summary>
        /// Actualizeaza doar pasul curent
        /// </summary>
        public void SetStep(string stepDescription)
        {
            Dispatcher.Invoke(() => txtCurrentStep.Text = stepDescription);
        }

        /// <summary>
        /// Actualizeaza doar progresul
        /// </summary>
        public void SetProgress(int percentage)
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value = percentage;
                txtProgress.Text = $"{percentage}{baa.cal.yQ()}";
            });
        }
        /// <summary>
        /// Animeaza progress bar-ul intre pasi
        /// </summary>
        public async Task AnimateProgressTo(int targetPercentage, int durationMs = 300)
        {
            // progressBar is read directly here without the Dispatcher, so this method must start
            // on the UI thread.
            int currentPercentage = (int)progressBar.Value;
            int steps = 20;
            // With the default 300 ms, each of the 20 steps waits 15 ms. If durationMs is below
            // 20, integer division gives 0 and the delays complete at once.
            int stepDelay = durationMs / steps;
            // Example: animating from 40 to 100 gives an increment of 3.0, producing 43, 46 and so
            // on up to 100. Each value is truncated by the int cast.
            double increment = (targetPercentage - currentPercentage) / (double)steps;

            for (int i = 1; i <= steps; i++)
            {
                int newValue = (int)(currentPercentage + (increment * i));
                SetProgress(newValue);
                await Task.Delay(stepDelay);
            }

            // A final call sets the exact target, since truncated intermediate values can stop
            // short of it.
            SetProgress(targetPercentage);
        }
    }
}
