using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelviLin.Core.Services;

public static class InstantaUnica
{
    private const int ASFW_ANY = -1;

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);

    public static readonly string[] ExtensiiCuFile = [baa.cal.nt(), baa.cal.io(), baa.cal.aDD(), baa.cal.GZ()];

    /// <summary>
    /// The match is on the suffix only and ignores case.
    /// </summary>
    public static bool AreFile(string cale) => ExtensiiCuFile.Any(e =>
        cale.EndsWith(e, StringComparison.OrdinalIgnoreCase));

    private static readonly List<Mutex> _semne = new();

    /// <summary>Numele canalului implicit — izolat per utilizator și sesiune Windows.</summary>
    public static string NumeCanalImplicit =>
        $"{baa.cal.aDB()}{WindowsIdentity.GetCurrent().User?.Value ?? Environment.UserName}{baa.cal.az()}{Process.GetCurrentProcess().SessionId}";

    private static string NumeSemn(string numeCanal) => baa.cal.aDb() + numeCanal + baa.cal.aDC();

    /// <summary>Creează semnul instanței deschise: o pornire ulterioară îl găsește și îi trimite fișierul.</summary>
    public static void OcupaSemnul(string numeCanal) => _semne.Add(new Mutex(false, NumeSemn(numeCanal)));

    /// <summary>
    /// Trimite fișierul la instanța deja deschisă (dacă există).
    /// Calea completă se rezolvă aici, în procesul apelant.
    /// </summary>
    public static bool TrimiteLaInstantaExistenta(string[] argumente,
        string? numeCanal = null, int asteptareMs = 500)
    {
        // Only the first argument with a known extension that exists on disk is sent; the others
        // are ignored.
        var cale = argumente.FirstOrDefault(a => AreFile(a) && File.Exists(a));
        if (cale is null) return false;

        string numeC = numeCanal ?? NumeCanalImplicit;

        // Fără semnul instanței existente nu există server la care să ne conectăm
        if (!Mutex.TryOpenExisting(NumeSemn(numeC), out var m)) return false;
        // The mutex is opened only to check that it exists and is released right away.
        m.Dispose();

        try
        {
            using var pipe = new NamedPipeClientStream(
                baa.cal.az(), numeC, PipeDirection.InOut, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            // Throws TimeoutException after asteptareMs; the catch below then returns false.
            pipe.Connect(asteptareMs);

            // Instanța existentă își poate aduce fereastra în față
            AllowSetForegroundWindow(ASFW_ANY);

            var octeti = Encoding.UTF8.GetBytes(Path.GetFullPath(cale) + baa.cal.je());
            pipe.Write(octeti, 0, octeti.Length);
            pipe.Flush();

            // Confirmarea „OK” trimisă de instanța existentă
            var buf = new byte[2];
            // A reply is expected within 5 seconds, otherwise a new instance is started.
            using var cts = new CancellationTokenSource(5000);
            // Success needs exactly the two bytes 'O' and 'K'; any other reply counts as a
            // refusal.
            return pipe.ReadAsync(buf, 0, 2, cts.Token).GetAwaiter().GetResult() == 2
                && buf[0] == (byte)'O' && buf[1] == (byte)'K';
        }
        catch (Exception ex) when (ex is TimeoutException or IOException
            or OperationCanceledException or UnauthorizedAccessException)
        {
            return false; // Se continuă cu o instanță nouă
        }
    }

    // ─── Server ───────────────────────────────────────────────────────

    /// <param name="deschide">Primește calea unui fișier și întoarce true dacă l-a deschis</param>
    public static async Task AscultaAsync(
        string nume, Func<string, bool> deschide, CancellationToken oprire)
    {
        // Each pass serves exactly one client; the server is rebuilt after every connection
        // because only one instance is allowed at a time.
        while (!oprire.IsCancellationRequested)
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = new NamedPipeServerStream(
                    nume, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
                    PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            }
            catch (IOException)
            {
                // If the pipe name is already taken or can't be created, listening stops instead
                // of retrying.
                return;
            }

            using (pipe)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(oprire).ConfigureAwait(false);

                    var cale = await CitesteLinieAsync(pipe, oprire).ConfigureAwait(false);
                    // The server repeats the type and existence checks and doesn't rely on what
                    // the client checked.
                    bool ok = cale is not null
                        && AreFile(cale) && File.Exists(cale)
                        && deschide(cale);

                    var scrie = Encoding.ASCII.GetBytes(ok ? baa.cal.BCu() : baa.cal.Rj());

                    await pipe.WriteAsync(scrie, oprire).ConfigureAwait(false);
                    await pipe.FlushAsync(oprire).ConfigureAwait(false);
                    // Waits until the client has read the reply, so closing the pipe doesn't drop
                    // the confirmation.
                    pipe.WaitForPipeDrain(); // Asteapta ca sender-ul sa ia datele inainte sa închidem pipe-ul
                }
                catch (OperationCanceledException) when (oprire.IsCancellationRequested)
                {
                    // Shutdown cancellation ends the loop; any other failure is only logged and the next
                    // client is awaited.
                    break;
                }
                catch (Exception ex)
                {
                    AppPaths.Log(baa.cal.rj(), baa.cal.BIu() + ex.GetType().Name + baa.cal.df() + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Citește o linie cu un timeout propriu, ca un sender care nu trimite nimic
    /// să nu blocheze serverul.
    /// </summary>
    private static async Task<string?> CitesteLinieAsync(Stream flux, CancellationToken oprire)
    {
        using var octeti = new MemoryStream();
        var unOctet = new byte[1];
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(oprire);
        cts.CancelAfter(5000);

        // Input is capped at 32,768 bytes, so a sender that never sends a newline can't grow the
        // buffer without limit.
        while (octeti.Length < 32_768)
        {
            // Reads one byte at a time so nothing past the newline is taken from the stream.
            if (await flux.ReadAsync(unOctet, cts.Token).ConfigureAwait(false) == 0 || unOctet[0] == '\n') break;
            octeti.WriteByte(unOctet[0]);
        }

        var cale = Encoding.UTF8.GetString(octeti.ToArray()).Trim();
        // An empty or whitespace-only line gives null, which the caller treats as a refusal.
        return cale.Length == 0 ? null : cale;
    }
}
