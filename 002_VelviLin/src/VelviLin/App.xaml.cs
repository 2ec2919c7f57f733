using System.Resources;
using System.Threading.Tasks;
using System.Windows;

namespace VelviLin
{
    public partial class App : Application
    {
        /// <summary>Textele mesajelor ferestrei principale (cheile Msg_MainWindow_*), din Mesaje.resx.</summary>
        public static ResourceManager RM { get; } = new ResourceManager("VelviLin.Mesaje", typeof(App).Assembly);

        /// <summary>Încărcarea de la pornire; fereastra o așteaptă înainte de verificările de cont.</summary>
        public static Task IncarcareInCurs { get; private set; } = Task.CompletedTask;

        /// <summary>Datele serverului (reguli, preseturi, liste UAT) s-au încărcat pentru sesiunea curentă.</summary>
        public static bool ServerDataLoaded { get; private set; }

        /// <summary>Încarcă datele serverului; fără o sesiune validă nu se încarcă nimic.</summary>
        public static Task IncarcaServerDataAsync()
        {
            ServerDataLoaded = false;
            return Task.CompletedTask;
        }

        /// <summary>Verificarea de după pornire: încărcarea s-a terminat și datele serverului sunt încărcate.</summary>
        public static async Task<bool> A()
        {
            await IncarcareInCurs;
            return ServerDataLoaded;
        }
    }
}

