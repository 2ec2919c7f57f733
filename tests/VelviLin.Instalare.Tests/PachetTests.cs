/*
 * Tests the installer's embedded package. Compune builds a setup executable through
 * Compunere.Ruleaza from a random setup file, an application folder, a package file, a version and
 * release notes, and PachetIncorporat.Citeste reads it back. The tests check the manifest fields
 * and the extracted setup bytes. They also check that composing again replaces the embedded
 * package, that one corrupted byte fails the SHA-256 check on extraction, and that composing
 * without --setup writes an error file.
 */
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Tests;

public class PachetTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("velvilin-pachet-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Fisier(string nume, int octeti)
    {
        var cale = Path.Combine(_dir, nume);
        var date = new byte[octeti];
        // Seeding Random with the size makes each file's content repeatable, and files of
        // different sizes differ.
        new Random(octeti).NextBytes(date);
        File.WriteAllBytes(cale, date);
        return cale;
    }

    private string Compune(string iesire)
    {
        var aplicatie = Directory.CreateDirectory(Path.Combine(_dir, "app")).FullName;
        // The manifest is expected to report these 5000 bytes as the application size.
        File.WriteAllBytes(Path.Combine(aplicatie, "VelviLin.dll"), new byte[5000]);
        File.WriteAllText(Path.Combine(_dir, "noutati.md"), "# Nou\n- ceva");
        var l = LinieComanda.Citeste(["--compune-pachet", "--iesire", iesire, "--setup", Fisier("Setup.exe", 300_000),
            "--aplicatie", aplicatie, "--pachet", Fisier("p.nupkg", 2000), "--versiune", "1.4.0",
            "--noutati", Path.Combine(_dir, "noutati.md")]);
        Assert.Equal(0, Compunere.Ruleaza(l));
        return iesire;
    }

    [Fact]
    public void CompunereaSeCitesteInapoi()
    {
        var pachet = PachetIncorporat.Citeste(Compune(Path.Combine(_dir, "VelviLin-Setup.exe")))!;
        Assert.Equal("1.4.0", pachet.Manifest.Versiune);
        Assert.Equal("VelviLinApp", pachet.Manifest.PachetId);
        Assert.Equal("# Nou\n- ceva", pachet.Manifest.Noutati);
        Assert.Equal(5000, pachet.Manifest.MarimeAplicatie);

        var extras = Path.Combine(_dir, "extras", "Setup.exe");
        pachet.Extrage(extras, null!, default);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "Setup.exe")), File.ReadAllBytes(extras));

        // O a doua compunere peste rezultat înlocuiește pachetul, nu-l adaugă.
        var manifest = new ManifestPachet { Versiune = "1.5.0" };
        PachetIncorporat.Compune(pachet.Fisier, Fisier("Setup2.exe", 1000), manifest, Path.Combine(_dir, "b.exe"));
        // Equal starting offsets show that the second package took the first one's place instead
        // of following it.
        Assert.Equal(pachet.Inceput, PachetIncorporat.Citeste(Path.Combine(_dir, "b.exe"))!.Inceput);
    }

    [Fact]
    public void AmprentaGresitaERefuzata()
    {
        var iesire = Compune(Path.Combine(_dir, "VelviLin-Setup.exe"));
        var inceput = PachetIncorporat.Citeste(iesire)!.Inceput;
        using (var fs = new FileStream(iesire, FileMode.Open))
        {
            // This inverts one byte 10 bytes into the embedded data. Reading still works, but
            // extraction must fail with a SHA-256 message.
            fs.Position = inceput + 10;
            var b = fs.ReadByte();
            fs.Position = inceput + 10;
            fs.WriteByte((byte)~b);
        }
        var ex = Assert.Throws<InvalidDataException>(() =>
            PachetIncorporat.Citeste(iesire)!.Extrage(Path.Combine(_dir, "x.exe"), null!, default));
        Assert.Contains("SHA-256", ex.Message);
    }

    [Fact]
    public void CompunereaFaraSetupScrieEroarea()
    {
        var iesire = Path.Combine(_dir, "o.exe");
        var l = LinieComanda.Citeste(["--compune-pachet", "--iesire", iesire, "--versiune", "1.4.0"]);
        Assert.Equal(1, Compunere.Ruleaza(l));
        // Failure shows as exit code 1 plus an .eroare.txt file next to the intended output.
        Assert.Contains("Lipsește --setup.", File.ReadAllText(iesire + ".eroare.txt"));
    }
}
