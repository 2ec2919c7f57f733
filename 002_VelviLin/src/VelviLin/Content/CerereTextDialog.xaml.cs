using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace VelviLin.Content
{
    /// <summary>
    /// Cerere simpla a unui text de la utilizator: eticheta, un singur rand sau mai multe.
    /// Ctrl+Enter confirma textul.
    /// </summary>
    public partial class CerereTextDialog : MetroWindow
    {
        private CerereTextDialog(string titlu, string eticheta, string valoare, bool multiplu) {
            InitializeComponent();
            Title = titlu;
            txtEticheta.Text = eticheta;
            txtValoare.Text = valoare;

            if (multiplu) {
                txtValoare.AcceptsReturn = true;
                txtValoare.MinHeight = 60;
                txtValoare.TextWrapping = TextWrapping.Wrap;
            } else {
                // Enter confirms only in single-line mode. In multi-line mode Enter must insert a
                // new line.
                btnOk.IsDefault = true;
            }

            // Focus and selection wait for Loaded because the text box cannot take focus before
            // the window is shown.
            Loaded += (_, _) => {
                txtValoare.Focus();
                txtValoare.SelectAll();
            };

            // PreviewKeyDown runs before the text box handles the key, so Ctrl+Enter confirms
            // without inserting a line.
            txtValoare.PreviewKeyDown += (_, e) => {
                if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control) {
                    btnOk_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// Arata dialogul modal si intoarce textul introdus.
        /// </summary>
        /// <param name="proprietar">Fereastra proprietara (pentru modalitate si Owner).</param>
        /// <param name="titlu">Titlul ferestrei ("Adauga tag", "Redenumire layer"...).</param>
        /// <param name="eticheta">Eticheta campului ("Nume tag:", "Nume nou:"...).</param>
        /// <param name="valoare">Valoarea curenta pe care o propune.</param>
        /// <param name="multiplu">true - textul pe mai multe randuri, Enter adauga un rand in loc sa confirme.</param>
        /// <returns>Textul acceptat, sau null daca utilizatorul a anulat.</returns>
        public static string Cere(Window proprietar, string titlu, string eticheta, string valoare = "", bool multiplu = false) {
            var dialog = new CerereTextDialog(titlu, eticheta, valoare, multiplu) { Owner = proprietar };
            // The text is read after the window closes. Cancel or closing the window returns null,
            // never an empty string.
            return dialog.ShowDialog() == true ? dialog.txtValoare.Text : null;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
