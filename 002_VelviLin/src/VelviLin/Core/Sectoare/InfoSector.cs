/*
 * Reads a sector's identity from config.xml in its folder and provides the path helpers that the
 * group code uses for member matching. A folder counts as a sector only when that file exists.
 * Citeste builds an immutable instance, or returns null on any failure. Normalizeaza and
 * AcelasiFolder compare absolute paths without trailing separators and ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelviLin.Core.Sectoare
{
    /// <summary>
    /// Identitatea unui sector, citita din config.xml din folderul lui.
    /// </summary>
    public sealed class InfoSector
    {
        public const string NumeConfig = "config.xml";
        /// <summary>
        /// Drawing file used when config.xml gives no non-blank calePlansa.
        /// </summary>
        private const string PlansaImplicita = "sector.dxf";

        private InfoSector(string folder, string numeComuna, string sectorId, string calePlansa, IReadOnlyDictionary<string, string> roluri)
        {
            Folder = folder;
            NumeComuna = numeComuna;
            SectorId = sectorId;
            CalePlansa = calePlansa;
            Roluri = roluri;
        }

        public string Folder { get; }
        public string NumeComuna { get; }
        public string SectorId { get; }
        public string CalePlansa { get; }
        public IReadOnlyDictionary<string, string> Roluri { get; }

        /// <summary>Eticheta afisata: "sec{id} — {comuna}"; fara id, numele folderului.</summary>
        public string Eticheta => (string.IsNullOrWhiteSpace(SectorId) ? Path.GetFileName(Folder) : "sec" + SectorId) +
            (string.IsNullOrWhiteSpace(NumeComuna) ? "" : " — " + NumeComuna);

        /// <summary>Forma scurta: "sec{id}"; fara id, numele folderului.</summary>
        public string Scurt => string.IsNullOrWhiteSpace(SectorId) ? Path.GetFileName(Folder) : "sec" + SectorId.Trim();

        /// <summary>Un folder e sector doar daca are config.xml.</summary>
        public static bool EsteSector(string folder) => !string.IsNullOrWhiteSpace(folder) && File.Exists(Path.Combine(folder, NumeConfig));

        /// Cale absoluta, fara separator final, pentru comparatii.
        public static string Normalizeaza(string folder) => Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        /// <summary>
        /// Both sides are normalized, so "C:\S\a\" and "c:\s\a" compare equal; a null on either
        /// side gives false.
        /// </summary>
        public static bool AcelasiFolder(string a, string b) => a is not null && b is not null &&
            string.Equals(Normalizeaza(a), Normalizeaza(b), StringComparison.OrdinalIgnoreCase);

        /// Citeste config.xml. Returneaza null daca folderul nu e sector sau fisierul nu se poate citi.
        public static InfoSector? Citeste(string folder)
        {
            if (!EsteSector(folder)) return null;
            try
            {
                string f = Normalizeaza(folder);
                XElement ? el = XElement.Load(Path.Combine(f, NumeConfig));
                var proprietati = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Properties come from the root's grandchildren, that is, the elements inside each
                // section. When a name repeats, the first occurrence wins, and values are trimmed
                // per field below.
                foreach (XElement m in el.Elements().SelectMany(ch => ch.Elements()))
                    proprietati.TryAdd(m.Name.LocalName, m.Value ?? "");
                var roluri = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Roles are the direct children of a root-level roluri element; a repeated name
                // overwrites the earlier value.
                foreach (XElement membru in el.Element("roluri")?.Elements() ?? Enumerable.Empty<XElement>())
                    roluri[membru.Name.LocalName] = (membru.Value ?? "").Trim();
                // The drawing path is resolved against the sector folder, so a relative calePlansa
                // becomes absolute.
                string plan = proprietati.TryGetValue("calePlansa", out string? v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : PlansaImplicita;
                return new InfoSector(f,
                    proprietati.TryGetValue("numeComuna", out string? nc) ? nc.Trim() : "",
                    proprietati.TryGetValue("sectorId", out string? nid) ? nid.Trim() : "",
                    Path.GetFullPath(Path.Combine(f, plan)), roluri);
            }
            catch (Exception)
            {
                // Malformed XML or read errors give null, the same as a folder that is not a
                // sector.
                return null;
            }
        }
    }
}
