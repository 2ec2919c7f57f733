using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Reține între sesiuni vizibilitatea, blocarea și layerele ascunse ale sectoarelor, precum și aspectul planșei.
    /// </summary>
    public static class StareSectoareInrudite
    {
        /// <summary>
        /// Reading and writing sectoare.json run under one lock, so two Retine calls cannot each
        /// read the old file and drop the other's entry.
        /// </summary>
        private static readonly object _blocare = new object();

        /// <summary>Cît estompează sectoarele încărcate — fracția din alb cu care se arată, ca planșa lor să citească altceva decît planșa de bază.</summary>
        public const double EstompareImplicita = 0.50;

        public static string CaleInlocuita { get; set; }

        /// <summary>Fișierul cu aspectul planșei — în folderul utilizatorului ori lîngă calea înlocuită.</summary>
        static string CaleAspect => CaleInlocuita == null
            ? AppPaths.UserFile("aspect.json")
            : Path.Combine(Path.GetDirectoryName(CaleInlocuita) ?? ".", "aspect.json");

        /// <summary>Citește aspectul salvat, cu estomparea adusă în limite; la lipsă ori eroare, aspectul implicit.</summary>
        public static Aspect CitesteAspectul()
        {
            try
            {
                if (File.Exists(CaleAspect))
                {
                    // A file holding the JSON literal null deserializes to null and falls through
                    // to the defaults.
                    var aspect = JsonSerializer.Deserialize<Aspect>(File.ReadAllText(CaleAspect));
                    if (aspect != null)
                    {
                        // Estomparea is capped at 0.9, so a hand-edited file cannot fade the
                        // sectors to pure white; negative values become 0.
                        aspect.Estompare = Math.Clamp(aspect.Estompare, 0, 0.9);
                        return aspect;
                    }
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }

            return new Aspect();
        }

        /// <summary>
        /// Salvează aspectul planșei; o scriere eșuată se ignoră.
        /// </summary>
        public static void RetineAspectul(Aspect aspect)
        {
            // A failed write is swallowed; the next read then falls back to the previous file or
            // the defaults.
            try { File.WriteAllText(CaleAspect, JsonSerializer.Serialize(aspect, new JsonSerializerOptions { WriteIndented = true })); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }

        /// <summary>
        /// With CaleInlocuita set, both files sit next to it: the state at that exact path, the
        /// layout in its folder.
        /// </summary>
        private static string Cale => CaleInlocuita ?? AppPaths.UserFile("sectoare.json");

        public static void Aplica(SectorReferit sector)
        {
            lock (_blocare)
            {
                // Keys are normalized folders compared case-insensitively; a sector with no saved
                // entry keeps its current flags untouched.
                if (!Stari().TryGetValue(Sectoare.InfoSector.Normalizeaza(sector.Folder), out var stare)) return;

                sector.Vizibil = stare.Vizibil;
                sector.Blocat = stare.Blocat;
                sector.LayereAscunse.Clear();
                // Saved hidden layers replace the current set rather than adding to it.
                sector.LayereAscunse.UnionWith(stare.LayereAscunse);
            }
        }

        public static void Retine(SectorReferit sector)
        {
            lock (_blocare)
            {
                // The whole file is read back before writing, so entries for other sectors
                // survive; each call rewrites the full file.
                var stari = Stari();
                stari[Sectoare.InfoSector.Normalizeaza(sector.Folder)] = new Stare
                { Vizibil = sector.Vizibil, Blocat = sector.Blocat, LayereAscunse = sector.LayereAscunse.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList() };

                try { File.WriteAllText(Cale, JsonSerializer.Serialize(stari, new JsonSerializerOptions { WriteIndented = true })); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
                // starea sectoarelor e un plus — dacă scrierea eșuează, la deschiderea următoare se pornește de la capăt
            }
        }

        private static Dictionary<string, Stare> Stari()
        {
            // The deserialized dictionary is copied with an ignore-case comparer, since the JSON
            // one compares keys by exact case.
            try { if (File.Exists(Cale)) return JsonSerializer.Deserialize<Dictionary<string, Stare>>(File.ReadAllText(Cale)) is { } s ? new(s, StringComparer.OrdinalIgnoreCase) : new(StringComparer.OrdinalIgnoreCase); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
            return new(StringComparer.OrdinalIgnoreCase);
        }

        private sealed class Stare
        {
            /// <summary>
            /// Defaults match a new SectorReferit, so an entry missing these fields shows the
            /// sector visible and locked.
            /// </summary>
            public bool Vizibil { get; set; } = true;
            public bool Blocat { get; set; } = true;
            public List<string> LayereAscunse { get; set; } = new();
        }


        /// <summary>Aspectul planșei — pînă unde estompează sectoarele puse peste ea, și dacă le conturează pe lîngă.</summary>
        public sealed class Aspect
        {
            public double Estompare { get; set; } = EstompareImplicita;
            public bool Contur { get; set; } = true;
        }
    }
}
