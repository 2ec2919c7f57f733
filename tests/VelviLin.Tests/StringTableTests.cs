using Xunit;
using PresetManager;

namespace VelviLin.Tests;

public class StringTableTests
{
    [Fact]
    public void ActDosar_ale_carui_campuri_statice_citesc_tabelul_se_initializeaza()
    {
        // Înainte, primul acces arunca TypeInitializationException (tabelul cal nu avea valoare).
        var ex = Record.Exception(() => ActDosar.Citeste("1/2 Pop Ion"));
        Assert.Null(ex);
    }
}
