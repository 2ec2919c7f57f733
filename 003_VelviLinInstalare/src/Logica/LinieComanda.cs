/*
 * Turns the installer's arguments into flags and values in one left-to-right pass, accepting
 * aliases in any case. Options that take a value consume the next argument. Problems don't throw:
 * they set Eroare, which keeps only the last message, and the caller reads it from the result.
 * --asocieri values are checked against Instalator.TipuriOferite once parsing ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Instalare.Logica
{
    /// <summary>
    /// Argumentele installerului (citite simplu, fără dependențe). /VERYSILENT și /D= rămân
    /// pentru automatizări clasice peste setup-ul .exe.
    /// </summary>
    internal sealed class LinieComanda
    {
        public bool Silentios { get; private set; }
        public string? Folder { get; private set; }
        public bool FaraDesktop { get; private set; }
        public bool FaraMeniuStart { get; private set; }
        public List<string>? Asocieri { get; private set; }
        public bool Demo { get; private set; }
        public string? DemoInstalat { get; private set; }
        public string? Captura { get; private set; }
        public bool CapturaReala { get; private set; }
        public bool CompunePachet { get; private set; }
        public string? Eroare { get; private set; }
        public Dictionary<string, string> Parametri { get; } = new(StringComparer.OrdinalIgnoreCase);

        public static LinieComanda Citeste(string[] args)
        {
            var l = new LinieComanda();
            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i].Trim();
                // Advances i past the value it returns, so the loop skips that value. The value is
                // returned untrimmed; at the end of the list it sets Eroare and returns null.
                string? Urmatorul()
                {
                    if (i + 1 < args.Length)
                    {
                        return args[++i];
                    }
                    l.Eroare = "Lipsește valoarea după " + a + ".";
                    return null;
                }

                switch (a.ToLowerInvariant())
                {
                    case "--silent" or "-s" or "/s" or "/silent" or "/verysilent":
                        l.Silentios = true;
                        break;

                    case "--folder" or "-t" or "--installto":
                        l.Folder = Urmatorul();
                        break;

                    case "--fara-desktop":
                        l.FaraDesktop = true;
                        break;

                    case "--fara-meniu-start":
                        l.FaraMeniuStart = true;
                        break;

                    case "--asocieri":
                        // Splits on commas, semicolons or spaces, then drops leading dots and
                        // lowercases, so ".PDF, dxf" gives [pdf, dxf]. "niciuna" or "none" yields
                        // an empty list, which means no associations.
                        var lista = Urmatorul();
                        if (lista != null)
                        {
                            l.Asocieri = new List<string>(lista
                                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(x => x.Trim().TrimStart('.').ToLowerInvariant())
                                .Where(x => x != "niciuna" && x != "none"));
                        }
                        break;

                    case "--demo":
                        l.Demo = true;
                        break;
                    case "--demo-instalat":
                        l.Demo = true;
                        l.DemoInstalat = Urmatorul();
                        break;
                    // --captura also switches on demo mode, while --captura-reala sets only the
                    // capture value.
                    case "--captura":
                        l.Demo = true;
                        l.Captura = Urmatorul();
                        break;
                    case "--captura-reala":
                        l.Captura = Urmatorul();
                        l.CapturaReala = true;
                        break;
                    case "--compune-pachet":
                        l.CompunePachet = true;
                        break;

                    default:
                        // Takes the rest of the trimmed argument as the folder, e.g.
                        // /D=C:\Programe gives C:\Programe.
                        if (a.StartsWith("/D=", StringComparison.OrdinalIgnoreCase))
                        {
                            l.Folder = a.Substring(3);
                        }
                        else if (l.CompunePachet && a.StartsWith("--", StringComparison.Ordinal))
                        {
                            // --Cheie valoare: parametri pentru compunerea pachetului
                            if (Urmatorul() is { } valoare)
                            {
                                // Collected only when --compune-pachet came earlier in the list.
                                // Keys ignore case, and a repeated key keeps the last value.
                                l.Parametri[a.Substring(2)] = valoare;
                            }
                        }
                        else
                        {
                            // Any other argument is recorded as unknown, and parsing continues.
                            l.Eroare = "Argument necunoscut: " + a;
                        }
                        break;
                }
            }

            // Any type outside TipuriOferite replaces Eroare with a message that lists the unknown
            // and the allowed types.
            if (l.Asocieri != null)
            {
                var necunoscute = l.Asocieri.Where(x => !Instalator.TipuriOferite.Contains(x)).ToList();
                if (necunoscute.Count > 0)
                {
                    l.Eroare = "--asocieri: tipuri necunoscute (" + string.Join(", ", necunoscute)
                        + "); se pot alege: " + string.Join(", ", Instalator.TipuriOferite) + ".";
                }
            }
            return l;
        }
    }
}
