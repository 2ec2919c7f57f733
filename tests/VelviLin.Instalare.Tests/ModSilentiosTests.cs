/*
 * Runs the silent install mode against a temporary folder and checks its exit codes. A demo
 * install into a new subfolder gives 0, a target folder that already holds a file gives 2, and a
 * run without a package or demo gives 1.
 */
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Tests;

public class ModSilentiosTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("velvilin-silent-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static Task<int> Ruleaza(params string[] args)
    {
        var linie = LinieComanda.Citeste(args);
        return ModSilentios.RuleazaAsync(Expert.Pregateste(linie), linie);
    }

    [Fact]
    public async Task DemoSeIncheieCuZero()
    {
        Assert.Equal(0, await Ruleaza("--silent", "--demo", "--folder", Path.Combine(_dir, "VelviLin")));
    }

    [Fact]
    public async Task FolderRefuzatDaDoi()
    {
        File.WriteAllText(Path.Combine(_dir, "a.txt"), "");
        Assert.Equal(2, await Ruleaza("--silent", "--demo", "--folder", _dir));
    }

    [Fact]
    public async Task FaraPachetDaUnu()
    {
        Assert.Equal(1, await Ruleaza("--silent", "--folder", _dir));
    }
}
