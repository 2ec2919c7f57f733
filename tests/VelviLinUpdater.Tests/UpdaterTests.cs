using Xunit;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

namespace VelviLinUpdater.Tests;

public class UpdaterTests
{
    [Fact]
    public async Task DescarcaExtrageSiScrieVersiunea()
    {
        string dir = Directory.CreateTempSubdirectory("updater").FullName;
        var zip = new MemoryStream();
        using (var arh = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(arh.CreateEntry("config/setari.txt").Open())) w.Write("setari");
            using (var w = new StreamWriter(arh.CreateEntry("citeste.txt").Open())) w.Write("nou");
        }

        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        int p = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{p}/");
        server.Start();
        var servire = Task.Run(async () =>
        {
            var ctx = await server.GetContextAsync();
            ctx.Response.ContentLength64 = zip.Length;
            await ctx.Response.OutputStream.WriteAsync(zip.ToArray());
            ctx.Response.Close();
        });

        string zipPath = Path.Combine(dir, "update.zip"), dest = Path.Combine(dir, "app"), version = Path.Combine(dir, "version.txt");
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VelviLinUpdater.dll"));
        foreach (var a in new[] { zipPath, dest, version, "2026-05-04T10:30:00Z" }) psi.ArgumentList.Add(a);
        psi.Environment["VELVILIN_UPDATE_URL"] = $"http://127.0.0.1:{p}/VelviLin.zip";
        using var proc = Process.Start(psi)!;
        string iesire = await proc.StandardOutput.ReadToEndAsync();
        await proc.WaitForExitAsync();
        await servire;

        Assert.True(proc.ExitCode == 0, iesire);
        Assert.Equal("nou", File.ReadAllText(Path.Combine(dest, "citeste.txt")));
        Assert.Equal("setari", File.ReadAllText(Path.Combine(dest, "config", "setari.txt")));
        Assert.False(File.Exists(zipPath));
        Assert.Equal(new DateTime(2026, 5, 4, 10, 30, 0, DateTimeKind.Utc), DateTime.Parse(File.ReadAllText(version)).ToUniversalTime());
        Assert.StartsWith("2026-05-04T10:30:00", File.ReadAllText(version));
    }
}
