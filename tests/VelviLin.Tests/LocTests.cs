/*
 * Checks that Loc.Litere.Get returns the text for a known key and echoes an unknown key unchanged.
 */
using Xunit;
using VelviLin.Core.CgxmlEditor;

namespace VelviLin.Tests;

public class LocTests
{
    [Fact]
    public void Get_intoarce_textul_cheii_cunoscute_si_cheia_pentru_una_necunoscuta()
    {
        Assert.Equal("Județ", Loc.Litere.Get("CountyAdrNecesar"));
        Assert.Equal("County", Loc.Litere.Get("County"));
    }
}
