using Xunit;
using System.Resources;

namespace VelviLin.Tests;

public class MesajeTests
{
    [Fact]
    public void Resursele_App_RM_dau_textele_Msg_MainWindow()
    {
        // App.RM citește aceleași resurse; App însă e un tip WPF, care nu se încarcă aici.
        var rm = new ResourceManager("VelviLin.Mesaje", typeof(AppPaths).Assembly);
        Assert.Equal("Nu au fost încărcate documente CGXML.", rm.GetString("Msg_MainWindow_NuAu"));
    }
}
