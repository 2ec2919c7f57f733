using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelviLin.Instalare.Logica
{
  /// <summary>
  /// Runtime-ul .NET desktop (Microsoft.WindowsDesktop.App, x64) pe care îl cere
  /// aplicația: verificarea dacă e instalat, descărcarea de pe feedul public
  /// Microsoft și instalarea silențioasă.
  /// </summary>
  internal sealed class RuntimeDotNet
  {
    private RuntimeDotNet(int major, int minor)
    {
      Major = major;
      Minor = minor;
    }

    public int Major { get; }
    public int Minor { get; }

    public string Nume => $"Microsoft .NET Desktop Runtime {Major}";

    /// <summary>
    /// Scoate cerința de runtime, de forma <c>net8.0-x64-desktop</c>;
    /// <c>null</c> dacă nu e cerut un runtime desktop — atunci nu se descarcă nimic.
    /// </summary>
    public static RuntimeDotNet DinCerinta(string cerinta)
    {
      // The first matching entry in a comma-separated list wins.
      foreach (string tinta in (cerinta ?? "").Split(','))
      {
        // Accepts for example net8.0-x64-desktop, net8-x64-desktop and netcoreapp3.1-x64-desktop;
        // the patch number is ignored and a missing minor becomes 0.
        Match m = Regex.Match(tinta.Trim(), @"^net(?:coreapp)?(\d+)(?:\.(\d+))?(?:\.\d+)?-x64-desktop$", RegexOptions.IgnoreCase);
        if (m.Success)
          return new RuntimeDotNet(int.Parse(m.Groups[1].Value), m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
      }

      return null;
    }

    /// <summary>
    /// Runtime-ul de aceeași versiune majoră/minoră e instalat — indiferent de patch;
    /// se caută sub <c>Program Files</c> nativ (<c>ProgramW6432</c>).
    /// </summary>
    public bool EsteInstalat()
    {
      try
      {
        // ProgramW6432 gives the 64-bit Program Files folder even from a 32-bit process, where
        // ProgramFiles would point to the x86 folder.
        string partajat = System.IO.Path.Combine(
          Environment.GetEnvironmentVariable("ProgramW6432")
            ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
          "dotnet", "shared", "Microsoft.WindowsDesktop.App");
        if (!System.IO.Directory.Exists(partajat))
          return false;

        return System.IO.Directory.EnumerateDirectories(partajat)
          .Select(System.IO.Path.GetFileName)
          .Any(v =>
          {
            Version ver;
            // The folder suffix after '-' is dropped before parsing, so a folder such as 8.0.1-rc1
            // still counts.
            return Version.TryParse((v ?? "").Split('-')[0], out ver)
                   && ver.Major == Major && ver.Minor == Minor;
          });
      }
      catch (Exception) { return false; }
    }

    /// <summary>Feedurile publice Microsoft: versiunea cea mai nouă și descărcările.</summary>
    private const string FeedVersiuni = "https://dotnetcli.blob.core.windows.net/dotnet";
    private const string FeedDescarcari = "https://builds.dotnet.microsoft.com/dotnet";

    /// <summary>Descarcă installerul runtime-ului în <paramref name="folder"/>, cu raportare de progres.</summary>
    public async Task<string> DescarcaAsync(string folder, Action<long, long> progres, CancellationToken anulare)
    {
      using (HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) })
      {
        http.DefaultRequestHeaders.UserAgent.ParseAdd("VelviLin-Setup");

        // latest.version → ultima versiune de patch a canalului major.minor.
        HttpResponseMessage r = await http.GetAsync($"{FeedVersiuni}/WindowsDesktop/{Major}.{Minor}/latest.version", anulare).ConfigureAwait(false);
        string versiune;
        using (r)
        {
          r.EnsureSuccessStatusCode();
          System.Collections.Generic.List<string> randuri = (await r.Content.ReadAsStringAsync().ConfigureAwait(false))
            .Trim().Split('\n').ToList();
          // The version is taken from the last non-empty line of the response.
          versiune = randuri.Last().Trim();
        }

        // Răspunsul trebuie să fie un număr de versiune.
        if (!System.Text.RegularExpressions.Regex.IsMatch(versiune, @"^\d+\.\d+\.\d+"))
          throw new System.IO.InvalidDataException("Versiune .NET necunoscută: „" + versiune + "”.");

        string nume = "windowsdesktop-runtime-" + versiune + "-win-x64.exe";
        string sursa = FeedDescarcari + "/WindowsDesktop/" + versiune + "/" + nume;
        string tinta = System.IO.Path.Combine(folder, nume);

        Jurnal.Scrie("Se descarcă " + sursa);

        using (r = await http.GetAsync(sursa, HttpCompletionOption.ResponseHeadersRead, anulare).ConfigureAwait(false))
        {
          r.EnsureSuccessStatusCode();
          // When the server sends no length, total is 0, and the progress callback must cope with
          // that.
          long total = r.Content.Headers.ContentLength ?? 0;

          using (System.IO.Stream sursaStream = await r.Content.ReadAsStreamAsync().ConfigureAwait(false))
          using (System.IO.FileStream fisier = new System.IO.FileStream(tinta, System.IO.FileMode.Create,
            System.IO.FileAccess.Write, System.IO.FileShare.None, 64 * 1024, useAsync: true))
          {
            byte[] tampon = new byte[64 * 1024];
            long gata = 0;
            int n;
            while ((n = await sursaStream.ReadAsync(tampon, 0, tampon.Length, anulare).ConfigureAwait(false)) > 0)
            {
              await fisier.WriteAsync(tampon, 0, n, anulare).ConfigureAwait(false);
              gata += n;
              // progres is called without a null check, so callers must pass a callback.
              progres(gata, total);
            }
          }
        }

        return tinta;
      }
    }

    /// <summary>
    /// Rulează installerul silențios, cu confirmare de administrator;
    /// întoarce descrierea erorii sau <c>null</c> dacă a reușit.
    /// </summary>
    public static async Task<string> InstaleazaAsync(string installer)
    {
      Process proces;
      try
      {
        // The flags run the runtime installer with no UI and no automatic restart.
        proces = Process.Start(new ProcessStartInfo(installer, "/install /quiet /norestart")
        {
          // Prin shell, ca să se poată cere confirmarea de administrator (UAC).
          UseShellExecute = true,
          WorkingDirectory = System.IO.Path.GetDirectoryName(installer),
        });
      }
      catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
      {
        return "Confirmarea de administrator a fost refuzată.";
      }

      // With UseShellExecute, Process.Start may return null when no new process is created.
      if (proces == null)
        return "Installerul .NET nu a pornit.";

      using (proces)
      {
        // WaitForExit blocks, so it runs on the thread pool to keep the caller responsive.
        await Task.Run(() => proces.WaitForExit()).ConfigureAwait(false);
        int cod = proces.ExitCode;
        Jurnal.Scrie($"Installerul .NET s-a încheiat cu codul {cod}.");
        switch (cod)
        {
          case 0:
          case 1638:  // altă versiune a produsului e deja instalată
          case 1641:  // s-a pornit repornirea
          case 3010:  // instalat, repornire necesară
            // Restart-pending and already-installed results count as success.
            return null;
          case 1223:
          case 1602:
            return "Instalarea .NET a fost anulată (confirmarea de administrator a fost refuzată).";
          case 1618:
            return "Se instalează deja alt program. Așteaptă să se termine și încearcă din nou.";
          default:
            return $"Installerul .NET s-a încheiat cu eroarea {cod}.";
        }
      }
    }
  }
}
