/*
 * Runs the built VelviLinUpdater as a separate dotnet process against a local HTTP server that
 * serves a zip made in memory, then checks what ended up on disk. Actualizeaza returns the exit
 * code and standard output, and the tests show the output when an exit-code assertion fails. The
 * cases cover normal extraction with the version file, an entry whose path leaves the app folder,
 * and a refusal while a process named VelviLin is running.
 */
using Xunit;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

namespace VelviLinUpdater.Tests;

public class UpdaterTests
{
    // Serves the zip of the given entries on 127.0.0.1 and runs the updater into <dir>/app.
    private static async Task<(int Cod, string Iesire)> Actualizeaza(string dir, params (string Nume, string Text)[] intrari)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
        // archive finishes the zip, so Length and ToArray are read only afterwards.
        using (var arh = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (nume, text) in intrari)
                using (var w = new StreamWriter(arh.CreateEntry(nume).Open())) w.Write(text);

        // Binding to port 0 lets the system pick a free port, which HttpListener takes once this
        // listener stops.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        int p = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{p}/");
        server.Start();
        // The server answers a single request with the whole zip and sets Content-Length before
        // writing it.
        var servire = Task.Run(async () =>
        {
            var ctx = await server.GetContextAsync();
            ctx.Response.ContentLength64 = zip.Length;
            await ctx.Response.OutputStream.WriteAsync(zip.ToArray());
            ctx.Response.Close();
        });

        // UseShellExecute must be false for output redirection and for the Environment entry below
        // to apply.
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VelviLinUpdater.dll"));
        // After the dll come the zip path, the app folder and the version file, all under dir,
        // then the timestamp that the version file is expected to hold.
        foreach (var a in new[] { "update.zip", "app", "version.txt" }) psi.ArgumentList.Add(Path.Combine(dir, a));
        psi.ArgumentList.Add("2026-05-04T10:30:00Z");
        // The environment variable points the updater at the local server.
        psi.Environment["VELVILIN_UPDATE_URL"] = $"http://127.0.0.1:{p}/VelviLin.zip";
        using var proc = Process.Start(psi)!;
        // Output is read to the end before waiting for exit, so a full pipe cannot block the child
        // process.
        string iesire = await proc.StandardOutput.ReadToEndAsync();
        await proc.WaitForExitAsync();
        // The serving task is awaited only on success, because after a refusal the updater may
        // never request the zip and the task would not finish.
        if (proc.ExitCode == 0) await servire;
        return (proc.ExitCode, iesire);
    }

    [Fact]
    public async Task DescarcaExtrageSiScrieVersiunea()
    {
        string dir = Directory.CreateTempSubdirectory("updater").FullName;
        var (cod, iesire) = await Actualizeaza(dir, ("config/setari.txt", "setari"), ("citeste.txt", "nou"));

        string dest = Path.Combine(dir, "app"), version = Path.Combine(dir, "version.txt");
        Assert.True(cod == 0, iesire);
        Assert.Equal("nou", File.ReadAllText(Path.Combine(dest, "citeste.txt")));
        Assert.Equal("setari", File.ReadAllText(Path.Combine(dest, "config", "setari.txt")));
        // The downloaded zip is expected to be gone after extraction.
        Assert.False(File.Exists(Path.Combine(dir, "update.zip")));
        // version.txt must hold the given timestamp, both when parsed as a UTC time and as its
        // literal leading text.
        Assert.Equal(new DateTime(2026, 5, 4, 10, 30, 0, DateTimeKind.Utc), DateTime.Parse(File.ReadAllText(version)).ToUniversalTime());
        Assert.StartsWith("2026-05-04T10:30:00", File.ReadAllText(version));
    }

    [Fact]
    public async Task IntrareaCareIeseDinDosarNuEsteScrisa()
    {
        string dir = Directory.CreateTempSubdirectory("updater").FullName;
        // The entry ../app-evil/x.txt resolves outside app. The run still succeeds and writes the
        // normal entry, but must not create app-evil.
        var (cod, iesire) = await Actualizeaza(dir, ("../app-evil/x.txt", "rau"), ("citeste.txt", "nou"));

        Assert.True(cod == 0, iesire);
        Assert.Equal("nou", File.ReadAllText(Path.Combine(dir, "app", "citeste.txt")));
        Assert.False(Directory.Exists(Path.Combine(dir, "app-evil")));
    }

    [Fact]
    public async Task AplicatiaDeschisaOpresteActualizarea()
    {
        string dir = Directory.CreateTempSubdirectory("updater").FullName;
        string aplicatie = Path.Combine(dir, "VelviLin");
        // Copying /bin/sleep under the name VelviLin and running it for 60 seconds gives a live
        // process with that name. The updater is then expected to exit non-zero without
        // extracting.
        File.Copy("/bin/sleep", aplicatie);
        using var deschisa = Process.Start(aplicatie, "60");
        try
        {
            var (cod, iesire) = await Actualizeaza(dir, ("citeste.txt", "nou"));
            Assert.True(cod != 0, iesire);
            Assert.False(File.Exists(Path.Combine(dir, "app", "citeste.txt")));
        }
        finally
        {
            // The process is killed in finally so that it does not outlive the test.
            deschisa.Kill();
            deschisa.WaitForExit();
        }
    }
}
