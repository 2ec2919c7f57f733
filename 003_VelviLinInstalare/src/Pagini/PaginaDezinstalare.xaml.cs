/*
 * Uninstall confirmation page. The main button reads Dezinstalează and is flagged as dangerous,
 * and on entry it shows the installed version and root folder from Expert.Existenta.
 */
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    public partial class PaginaDezinstalare : Pagina
    {
        public PaginaDezinstalare() => InitializeComponent();

        public override string TextInainte => "Dezinstalează";
        public override bool InainteEstePericol => true;

        public override void LaIntrare()
        {
            TextCe.Text = "Se șterg programul VelviLin " + Expert.Existenta?.Versiune +
                ", scurtăturile lui și asocierile de fișiere. Dacă VelviLin e deschis, " +
                "installerul îți cere întâi să-l închizi.";
            TextFolder.Text = Expert.Existenta?.Radacina;
            TextFolder.ToolTip = Expert.Existenta?.Radacina;
        }
    }
}
