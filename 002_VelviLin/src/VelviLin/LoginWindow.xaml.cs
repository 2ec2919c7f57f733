using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;

namespace VelviLin
{
    /// <summary>
    /// Autentificarea contului: intai sesiunea salvata (cu regulile ei), apoi email si parola
    /// sau contul de invitat. DialogResult = true doar cand serverul a dat o sesiune.
    /// </summary>
    public partial class LoginWindow : MetroWindow
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sesiunea salvata e folosita daca regulile ei o accepta; altfel se cere autentificarea.
            if (await Incearca("Se verifică sesiunea salvată…",
                    async () => await AuthService.Instance.InitializeAsync()))
                return;
            txtMesaj.Text = "";
            txtEmail.Focus();
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            string email = txtEmail.Text.Trim();
            string parola = txtParola.Password;
            await Incearca("Se conectează…", async () => Raspuns(await AuthService.Instance.LoginAsync(email, parola)));
        }

        private async void Invitat_Click(object sender, RoutedEventArgs e)
        {
            await Incearca("Se conectează…", async () => Raspuns(await AuthService.Instance.LoginGuestAsync()));
        }

        private bool Raspuns(HttpResponseMessage res)
        {
            if (!res.IsSuccessStatusCode)
                txtMesaj.Text = $"Autentificarea a fost refuzată ({(int)res.StatusCode}).";
            return res.IsSuccessStatusCode;
        }

        // Ruleaza o incercare cu butoanele blocate; la succes inchide fereastra cu DialogResult = true.
        private async Task<bool> Incearca(string mesaj, Func<Task<bool>> incercare)
        {
            btnLogin.IsEnabled = btnInvitat.IsEnabled = false;
            txtMesaj.Text = mesaj;
            bool reusit = false;
            try
            {
                reusit = await incercare();
            }
            catch (Exception ex)
            {
                txtMesaj.Text = "Serverul de autentificare nu poate fi contactat: " + ex.Message;
            }
            finally
            {
                btnLogin.IsEnabled = btnInvitat.IsEnabled = true;
            }

            if (reusit && AuthService.Instance.IsAuthenticated)
            {
                DialogResult = true;
                return true;
            }
            return false;
        }
    }
}
