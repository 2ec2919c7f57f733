/*
 * Runs the packaging command: it checks the paths given on the command line, builds a manifest
 * describing the Velopack package, and passes the running executable and the Velopack setup to
 * PachetIncorporat.Compune. It then reads the output back to confirm it. It returns 0 on success
 * and 1 on any failure, and writes the exception text beside the output whenever the output path
 * was supplied.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace VelviLin.Instalare.Logica;

/// <summary>
/// Asamblează pachetul: se copiază setupul actual și i se lipește în coadă
/// installerul Velopack, cu manifestul lui.
/// </summary>
internal static class Compunere
{
    public static int Ruleaza(LinieComanda linie)
    {
        var p = linie.Parametri;
        // The raw output path is read before anything can throw, so the catch block still knows
        // where to write the error file when a later parameter is missing or invalid.
        p.TryGetValue("iesire", out string? iesire);
        try
        {
            iesire = Path.GetFullPath(Cere("iesire"));
            var setup = Path.GetFullPath(Cere("setup"));
            var aplicatie = Path.GetFullPath(Cere("aplicatie"));
            var pachet = Path.GetFullPath(Cere("pachet"));

            if (!File.Exists(setup))
                throw new FileNotFoundException("Lipsește installerul Velopack.", setup);
            if (!Directory.Exists(aplicatie))
                throw new DirectoryNotFoundException("Lipsește folderul programului: " + aplicatie);
            if (!File.Exists(pachet))
                throw new FileNotFoundException("Lipsește pachetul .nupkg.", pachet);

            // PachetId falls back to "VelviLinApp" when it is absent or empty. Runtime becomes
            // empty when absent. MarimeAplicatie adds up the sizes of every file in the
            // application folder tree, including subfolders.
            var manifest = new ManifestPachet
            {
                Versiune = Cere("versiune"),
                PachetId = p.TryGetValue("id", out var pachetId) && pachetId.Length > 0 ? pachetId : "VelviLinApp",
                Runtime = p.TryGetValue("runtime", out var runtime) ? runtime : "",
                MarimeAplicatie = new DirectoryInfo(aplicatie)
                    .EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length),
                MarimePachet = new FileInfo(pachet).Length,
                Noutati = p.TryGetValue("noutati", out var noutati) && File.Exists(noutati)
                    ? File.ReadAllText(noutati, Encoding.UTF8).Trim()
                    : ""
            };

            // The executable now running is the base that gets copied, so the output is this same
            // setup program with the package appended.
            var setupActual = Environment.ProcessPath!;
            PachetIncorporat.Compune(setupActual, setup, manifest, iesire);

            // Recitesc ce tocmai am scris și verific că pachetul din rezultat se potrivește.
            var scris = PachetIncorporat.Citeste(iesire)
                ?? throw new InvalidDataException("Pachetul nu se regăsește în rezultat.");
            // The hash and length recorded in the manifest must match what Citeste reads back from
            // the written file; any difference counts as a failed build.
            if (scris.Manifest.Sha256 != manifest.Sha256 ||
                scris.Lungime != manifest.MarimeSetup)
                throw new InvalidDataException("Pachetul din rezultat nu se potrivește cu installerul Velopack.");

            // Removes an error file left by an earlier failed run. A failed delete is ignored
            // because the build itself succeeded.
            try { File.Delete(iesire + ".eroare.txt"); } catch (Exception) { }
            return 0;
        }
        catch (Exception e)
        {
            try
            {
                // With no output path there is nowhere to put the error file, so only the exit
                // code 1 reports the failure.
                if (!string.IsNullOrEmpty(iesire))
                    File.WriteAllText(iesire + ".eroare.txt", e.ToString(), Encoding.UTF8);
            }
            catch (Exception) { }
            return 1;
        }

        // Throws for a parameter that is missing, empty or whitespace only, so every required
        // value reaching the code above has content.
        string Cere(string nume)
        {
            if (!p.TryGetValue(nume, out var v) || string.IsNullOrWhiteSpace(v))
                throw new ArgumentException("Lipsește --" + nume + ".");
            return v;
        }
    }
}
