/*
 * Checks install-location validation in a temporary folder. Empty or not-yet-existing folders are
 * accepted, an existing install of the same package is recognised, and a non-empty foreign folder
 * is refused with a subfolder suggested instead. Too little disk space and a blank path are
 * refused too, and the file also tests the path-containment and version-comparison helpers.
 */
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Tests;

public class ValidareLocatieTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("velvilin-loc-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void FolderGolOriNou()
    {
        // The trailing separator is expected to be trimmed from the returned path.
        var r = ValidareLocatie.Verifica(_dir + Path.DirectorySeparatorChar, 0, "VelviLinApp");
        Assert.True(r.Ok);
        Assert.False(r.EsteInstalareExistenta);
        Assert.Equal(_dir, r.Cale);
        Assert.True(ValidareLocatie.Verifica(Path.Combine(_dir, "nou"), 0, "VelviLinApp").Ok);
    }

    [Fact]
    public void InstalareExistentaSeAccepta()
    {
        File.WriteAllText(Path.Combine(_dir, "Update.exe"), "");
        Directory.CreateDirectory(Path.Combine(_dir, "current"));
        // An Update.exe and a current/sq.version naming the package id mark an existing install.
        // Under another id the same folder must be refused.
        File.WriteAllText(Path.Combine(_dir, "current", "sq.version"),
            "<package><metadata><id>VelviLinApp</id><version>1.3.3</version></metadata></package>");
        var r = ValidareLocatie.Verifica(_dir, 0, "VelviLinApp");
        Assert.True(r.Ok && r.EsteInstalareExistenta);
        Assert.Equal(_dir, ValidareLocatie.DinFolderAles(_dir, "VelviLinApp"));
        Assert.False(ValidareLocatie.Verifica(_dir, 0, "AltPachet").Ok);
    }

    [Fact]
    public void FolderPlinSpatiuPutinSauGol()
    {
        File.WriteAllText(Path.Combine(_dir, "a.txt"), "");
        Assert.False(ValidareLocatie.Verifica(_dir, 0, "VelviLinApp").Ok);
        Assert.Equal(Path.Combine(_dir, "VelviLinApp"), ValidareLocatie.DinFolderAles(_dir, "VelviLinApp"));

        // A request for long.MaxValue bytes cannot be met, so the check fails with a space message
        // while still reporting the free space it found.
        var r = ValidareLocatie.Verifica(Path.Combine(_dir, "nou"), long.MaxValue, "VelviLinApp");
        Assert.False(r.Ok);
        Assert.True(r.SpatiuLiber >= 0);
        Assert.StartsWith("Nu e destul spațiu", r.Mesaj);

        var gol = ValidareLocatie.Verifica("  ", 0, "VelviLinApp");
        Assert.False(gol.Ok);
        // A whitespace-only path is refused and its path comes back empty.
        Assert.Equal("", gol.Cale);
    }

    [Fact]
    public void EsteInauntru()
    {
        Assert.True(ValidareLocatie.EsteInauntru(Path.Combine(_dir, "current", "VelviLin.exe"), _dir));
        Assert.True(ValidareLocatie.EsteInauntru(_dir, _dir + Path.DirectorySeparatorChar));
        // A sibling folder whose name only begins with the same text is not inside.
        Assert.False(ValidareLocatie.EsteInauntru(_dir + "2", _dir));
    }

    /// <summary>
    /// Missing parts count as zero, parts compare as numbers so 9 sorts below 10, and a pre-release
    /// tag sorts below the plain release.
    /// </summary>
    [Theory]
    [InlineData("1.4.0", "1.3.9", 1)]
    [InlineData("1.3", "1.3.0", 0)]
    [InlineData("1.9.0", "1.10.0", -1)]
    [InlineData("1.4.0-beta2", "1.4.0", -1)]
    public void VersiuniCompara(string a, string b, int semn)
    {
        Assert.Equal(semn, Versiuni.Compara(a, b));
    }
}
