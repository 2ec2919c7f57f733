/*
 * Checks the single-instance pipe listener end to end: a client sends a file path ended by a
 * newline, the listener passes it to the callback, and the reply ends when the pipe closes. The
 * pipe name carries a fresh GUID so concurrent runs cannot collide.
 */
using Xunit;
using System.IO.Pipes;
using System.Text;
using VelviLin.Core.Services;

namespace VelviLin.Tests;

public class InstantaUnicaTests
{
    [Fact]
    public async Task Ascultatorul_primeste_calea_trimisa_si_o_deschide()
    {
        string canal = "velvilin-test-" + Guid.NewGuid().ToString("N");
        string fisier = Path.GetTempFileName();
        string? primit = null;
        using var oprire = new CancellationTokenSource();
        // The callback records the path and returns true; the listener keeps running until the
        // token is cancelled.
        Task asculta = InstantaUnica.AscultaAsync(canal, cale => { primit = cale; return true; }, oprire.Token);

        using (var client = new NamedPipeClientStream(".", canal, PipeDirection.InOut, PipeOptions.CurrentUserOnly))
        {
            await client.ConnectAsync(5000);
            byte[] octeti = Encoding.UTF8.GetBytes(fisier + "\n");
            await client.WriteAsync(octeti);
            await client.FlushAsync();
            // Răspunsul vine din tabelul de șiruri, gol aici: se citește până la închiderea canalului.
            var raspuns = new MemoryStream();
            await client.CopyToAsync(raspuns);
            Assert.Equal(0, raspuns.Length);
        }

        Assert.Equal(fisier, primit);
        oprire.Cancel();
        // Cancelling must end the listener task; WaitAsync fails the test if it runs past ten
        // seconds.
        await asculta.WaitAsync(TimeSpan.FromSeconds(10));
        File.Delete(fisier);
    }
}
