/*
 * Finds running VelviLin and Update processes whose executable lies inside a given root folder,
 * then reports, politely closes, kills or waits for them. Every public method goes through
 * DinFolder and disposes each Process it receives, while DinFolder disposes those it rejects.
 * AsteaptaInchiderea polls Ruleaza every 400 ms until none remain or time runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VelviLin.Instalare.Logica
{
  /// <summary>
  /// Procesele <c>VelviLin.exe</c>/<c>Update.exe</c> cu imaginea în rădăcina dată
  /// (inclusiv cele ale versiunilor vechi).
  /// </summary>
  internal static class ProceseVelviLin
  {
    public static List<Process> DinFolder(string radacina)
    {
      List<Process> gasite = new List<Process>();
      foreach (string nume in new[] { "VelviLin", "Update" })
      {
        foreach (Process p in Process.GetProcessesByName(nume))
        {
          string cale = null;
          // Reading another process's main module can throw without rights on it; that process
          // keeps a null path and is dropped.
          try { cale = p.MainModule?.FileName; }
          catch (Exception) { /* fără drepturi pe proces: se ignoră */ }

          if (cale != null && ValidareLocatie.EsteInauntru(cale, radacina))
            gasite.Add(p);
          else
            p.Dispose();
        }
      }

      return gasite;
    }

    public static bool Ruleaza(string radacina)
    {
      List<Process> procese = DinFolder(radacina);
      bool nimic = procese.Count == 0;
      foreach (Process p in procese)
        p.Dispose();
      return !nimic;
    }

    /// <summary>Închidere politicoasă (WM_CLOSE), fără forță.</summary>
    public static void CereInchiderea(string radacina)
    {
      foreach (Process p in DinFolder(radacina))
      {
        using (p)
        {
          // The returned bool is ignored, so a process without a main window stays open and
          // nothing is logged.
          try { p.CloseMainWindow(); }
          catch (Exception ex)
          {
            Jurnal.Scrie($"VelviLin (pid {p.Id}) nu a putut fi închis: {ex.Message}");
          }
        }
      }
    }

    /// <summary>Doar la cerere explicită: oprește procesele, cu riscul de pierdere a datelor nesalvate.</summary>
    public static void Opreste(string radacina)
    {
      foreach (Process p in DinFolder(radacina))
      {
        using (p)
        {
          try
          {
            p.Kill();
            // Waits at most 5 seconds; the success line is logged even if the process has not
            // exited yet.
            p.WaitForExit(5000);
            Jurnal.Scrie($"VelviLin (pid {p.Id}) a fost oprit.");
          }
          catch (Exception ex)
          {
            Jurnal.Scrie($"VelviLin (pid {p.Id}) nu a putut fi oprit: {ex.Message}");
          }
        }
      }
    }

    /// <summary>Așteaptă ieșirea proceselor; <c>false</c> dacă expiră timpul fără forță.</summary>
    public static async Task<bool> AsteaptaInchiderea(string radacina, TimeSpan maxim)
    {
      var sw = Stopwatch.StartNew();
      while (sw.Elapsed < maxim)
      {
        if (!Ruleaza(radacina))
          return true;
        await Task.Delay(400).ConfigureAwait(false);
      }

      // A last check after the deadline, so processes that exit during the final delay still count
      // as closed.
      return !Ruleaza(radacina);
    }
  }
}
