/*
 * Checks how LinieComanda.Citeste parses installer command lines: silent-mode switches, the /D=
 * folder form, association lists, capture options, composition parameters, and the exact error
 * text for bad input.
 */
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Tests;

public class LinieComandaTests
{
    [Fact]
    public void CitesteComutatoareleModuluiSilentios()
    {
        // Extensions are expected lower-cased with dots and spaces dropped, so ".DXF; pdf" gives
        // dxf and pdf.
        var l = LinieComanda.Citeste(["/VERYSILENT", "--installto", @"C:\V", "--fara-desktop", "--fara-meniu-start",
            "--asocieri", ".DXF; pdf", "--demo-instalat", "1.2.0"]);
        Assert.Null(l.Eroare);
        Assert.True(l.Silentios && l.FaraDesktop && l.FaraMeniuStart && l.Demo);
        Assert.Equal(@"C:\V", l.Folder);
        Assert.Equal(["dxf", "pdf"], l.Asocieri);
        Assert.Equal("1.2.0", l.DemoInstalat);
    }

    [Fact]
    public void DeSiNiciunaSiCapturile()
    {
        var l = LinieComanda.Citeste([@"/D=C:\A B", "--asocieri", "niciuna", "--captura-reala", "c.png"]);
        Assert.Equal(@"C:\A B", l.Folder);
        // niciuna gives an empty list rather than null. Unlike --captura, --captura-reala does not
        // switch on demo mode.
        Assert.Empty(l.Asocieri!);
        Assert.True(l.CapturaReala);
        Assert.False(l.Demo);
        Assert.True(LinieComanda.Citeste(["--captura", "c.png"]).Demo);
    }

    [Fact]
    public void CompunereaStrangeParametrii()
    {
        // Parameter names are stored lower-cased, so --Versiune is found under versiune.
        var l = LinieComanda.Citeste(["--compune-pachet", "--iesire", "o.exe", "--Versiune", "1.4.0"]);
        Assert.True(l.CompunePachet);
        Assert.Null(l.Eroare);
        Assert.Equal("o.exe", l.Parametri["iesire"]);
        Assert.Equal("1.4.0", l.Parametri["versiune"]);
    }

    /// <summary>
    /// The last row puts --iesire before --compune-pachet, and then the value o.exe is reported as
    /// an unknown argument.
    /// </summary>
    [Theory]
    [InlineData("Argument necunoscut: --altceva", "--altceva")]
    [InlineData("Lipsește valoarea după --folder.", "--folder")]
    [InlineData("--asocieri: tipuri necunoscute (dwg); se pot alege: cgxml, dxf, pdf.", "--asocieri", "dwg")]
    [InlineData("Argument necunoscut: o.exe", "--iesire", "o.exe", "--compune-pachet")]
    public void EroriDeLinie(string eroare, params string[] args)
    {
        Assert.Equal(eroare, LinieComanda.Citeste(args).Eroare);
    }
}
