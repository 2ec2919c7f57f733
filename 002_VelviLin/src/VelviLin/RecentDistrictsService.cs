/*
 * Keeps a most-recently-opened list of district folders. The list is loaded once from a JSON file
 * in the user's data folder when the single shared instance is first created, and the whole file
 * is rewritten after each change. Each of AddRecentDistrict, RemoveRecentDistrict,
 * UpdateDistrictInfo and RefreshDistrictInfo changes the in-memory RecentDistricts list and then
 * calls SaveRecent. Entry details come from ReadDistrictInfo, which reads an XML file inside the
 * district folder and passes its codes to GetAdresaCompleta. That method resolves the codes to
 * names through DataLoader.Instance lookups. Paths are compared case-insensitively everywhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using ConfigLoader;


namespace VelviLin
{
    /// <summary>
    /// Service pentru gestionarea listei de districte recente
    /// </summary>
    public sealed class RecentDistrictsService
    {
        /// <summary>
        /// Lazy delays construction, and with it the file load, until Instance is first read; the
        /// private constructor makes this the only way to get an instance.
        /// </summary>
        private static readonly Lazy<RecentDistrictsService> _instance = 
            new Lazy<RecentDistrictsService>(() => new RecentDistrictsService());
        
        public static RecentDistrictsService Instance => _instance.Value;

        /// <summary>
        /// The file name is stored Base64-encoded and decoded when the field is initialised;
        /// AppPaths.UserFile turns it into the full path.
        /// </summary>
        private readonly string _recentPath = AppPaths.UserFile(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                "UmVjZW50RGlzdHJpY3RzLmpzb24=")), null);
        private const int MaxRecentDistricts = 10;

        /// <summary>
        /// Index 0 holds the newest entry. Callers get the live list, but the service may swap in a
        /// new list object when it loads or trims, so a reference held by a caller can go stale.
        /// </summary>
        public List<RecentDistrict> RecentDistricts { get; private set; } = new();

        private RecentDistrictsService()
        {
            LoadRecent();
        }


        /// <summary>
        /// Entries whose folder no longer exists are dropped on load, so 10 saved entries with 2
        /// deleted folders come back as 8. Any read or parse failure leaves an empty list instead
        /// of throwing out of the constructor.
        /// </summary>
        private void LoadRecent()
        {
            try
            {
                if (File.Exists(_recentPath))
                {
                    var json = File.ReadAllText(_recentPath);
                    var recent = JsonSerializer.Deserialize<List<RecentDistrict>>(json);
                    // A null result, such as a file holding the JSON literal null, keeps the empty
                    // default list.
                    if (recent != null) RecentDistricts = recent.Where(x => Directory.Exists(x.Path)).ToList();
                }
            }
            catch
            {
                RecentDistricts = new List<RecentDistrict>();
            }
        }


        /// <summary>
        /// Serialises the whole list as indented JSON over the existing file; write errors are
        /// swallowed, so the file can lag behind the in-memory list.
        /// </summary>
        public void SaveRecent()
        {
            try
            {
                var json = JsonSerializer.Serialize(RecentDistricts, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_recentPath, json);
            }
            catch
            {
                // ignorăm erorile la scriere
            }
        }
        
        /// <summary>
        /// Puts a folder at the top of the list. A blank path or a missing folder returns without
        /// saving. Explicit adresaCompleta and nrImobile values override those read from the XML,
        /// while the sector id always comes from the XML.
        /// </summary>
        public void AddRecentDistrict(string path, string? adresaCompleta = null, int? nrImobile = null)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return;
            
            // Removing any earlier entry for the same path keeps paths unique, so reopening a
            // listed folder moves it to the front instead of duplicating it.
            RecentDistricts.RemoveAll(d => d.Path.Equals(path, StringComparison.OrdinalIgnoreCase));

            var (addr, nrImob, sectorId) = ReadDistrictInfo(path);

            var districtInfo = new RecentDistrict
            {
                Path = path,
                Name = Path.GetFileName(path),
                AdresaCompleta = adresaCompleta ?? addr,
                NrImobile = nrImobile ?? nrImob,
                SectorId = sectorId,
                LastOpened = DateTime.Now
            };

            RecentDistricts.Insert(0, districtInfo);
            
            // Example: 10 entries plus a new path gives 11 after the insert, and Take keeps the
            // newest 10, dropping the last one. Re-adding a path already in the list stays at 10
            // because of the earlier removal.
            if (RecentDistricts.Count > MaxRecentDistricts)
                RecentDistricts = RecentDistricts.Take(MaxRecentDistricts).ToList();

            SaveRecent();
        }
        
        public void RemoveRecentDistrict(string path)
        {
            // Saves even when no entry matched.
            RecentDistricts.RemoveAll(d => d.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
            SaveRecent();
        }
        
        /// <summary>
        /// Changes only the first matching entry and only the supplied values: a blank address or a
        /// null count leaves the stored value. Nothing is saved when the path is not in the list.
        /// </summary>
        public void UpdateDistrictInfo(string path, string? adresaCompleta, int? nrImobile)
        {
            var existing = RecentDistricts.FirstOrDefault(d => d.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!string.IsNullOrWhiteSpace(adresaCompleta))
                    existing.AdresaCompleta = adresaCompleta;
                if (nrImobile.HasValue)
                    existing.NrImobile = nrImobile.Value;
                SaveRecent();
            }
        }

        /// <summary>
        /// Citește adresa completă, numărul de imobile și ID-ul sectorului din XML
        /// </summary>
        private (string addr, int nrImob, string? sectorId) ReadDistrictInfo(string d)
        {
            // The folder name serves as the fallback address and 0 as the fallback count. Both are
            // returned unchanged when the XML file is missing, lacks the expected child element,
            // or fails to parse.
            var name = System.IO.Path.GetFileName(d) ??
                       System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("bsOvbmsyQ2s/TW5Ybz1LRUxkUE1BPWpPTHhMSkFkbg=="));
            var count = 0;
            string? sectorId = null;
            var xymlPath = System.IO.Path.Combine(d,
                System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("RGF0YVNlY3Rvci54bWw=")));
            if (!File.Exists(xymlPath)) return (name, count, sectorId);

            try
            {
                // The data element is a named child of the document root, not the root itself.
                var root = XDocument.Load(xymlPath).Root?.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                    "ZGF0YVNlY3Rvcg==")));
                if (root == null) return (name, count, sectorId);

                sectorId = root.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("U2VjdG9ySWQ=")))?.Value;

                var siStart = root.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("TnJJbWJTdGFydA==")))?.Value;
                var siFin = root.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("TnJJbWJFbmQ=")))?.Value;
                // The count is an inclusive range: start 5 and end 12 give 12 - 5 + 1 = 8. An end
                // below start is clamped to 0, and a missing or non-numeric value leaves the count
                // at 0.
                if (int.TryParse(siStart, out var start) && int.TryParse(siFin, out var end))
                    count = Math.Max(0, end - start + 1);
                
                var siruta = root.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("U2lydXRhSXM=")))?.Value;
                var sirsup = root.Element(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("U2lyU3Vw")))?.Value;
                var sirpg = root.Element(System.Text.Encoding.UTF8
                   .GetString(Convert.FromBase64String("U2lycGc=")))
                   ?.Value;
                // The address replaces the folder name only if every step before it succeeds. An
                // exception after sectorId is read keeps that sectorId together with the folder
                // name.
                name = GetAdresaCompleta(siruta, sirsup, sirpg, sectorId);
            }
            catch { /* ignoră erorile */ }
            
            return (name, count, sectorId);
        }

        /// <summary>
        /// Generează adresa completă folosind datele din DataLoader
        /// </summary>
        private string GetAdresaCompleta(string? siruta, string? sirsup, string? sirpg, string? sectorId)
        {
            // Resolves names in up to three passes, each of which runs only if earlier ones left
            // gaps. The first treats siruta as a locality whose UAT leads to a commune and its
            // county. The second treats siruta as a commune code. The third uses sirsup as a
            // commune code for the county.
            var parts = new List<string>();
            
            string? localitateName = null;
            string? comunaName = null;
            string? judetName = null;

            if (!string.IsNullOrWhiteSpace(siruta))
            {
                // Linear scan over all localities; the first match wins.
                var loc = DataLoader.Instance.Localitati.Values.FirstOrDefault(l => l.Siruta == siruta);
                if (loc != null)
                {
                    localitateName = loc.Nume;
                    if (!string.IsNullOrWhiteSpace(loc.UAT) && 
                        DataLoader.Instance.Comune.TryGetValue(loc.UAT, out var comWithLoc))
                    {
                        comunaName = comWithLoc.Nume;
                        if (!string.IsNullOrWhiteSpace(comWithLoc.JudetId) &&
                            DataLoader.Instance.Judete.TryGetValue(comWithLoc.JudetId, out var jud))
                            judetName = jud.Nume;
                    }
                }
            }

            if (localitateName == null && !string.IsNullOrWhiteSpace(siruta))
            {
                var comDirect = DataLoader.Instance.Comune.Values.FirstOrDefault(c => c.Siruta == siruta);
                if (comDirect != null)
                {
                    comunaName = comDirect.Nume;
                    if (!string.IsNullOrWhiteSpace(comDirect.JudetId) &&
                        DataLoader.Instance.Judete.TryGetValue(comDirect.JudetId, out var jud))
                        judetName = jud.Nume;
                }
            }

            // Skipped when sirsup equals siruta, because that code was already tried as a commune.
            // This pass fills the commune name only if it is still empty, but always sets the
            // county when found.
            if (judetName == null && !string.IsNullOrWhiteSpace(sirsup) && sirsup != siruta)
            {
                var comSup = DataLoader.Instance.Comune.Values.FirstOrDefault(c => c.Siruta == sirsup);
                if (comSup != null)
                {
                    if (comunaName == null)
                        comunaName = comSup.Nume;
                    if (!string.IsNullOrWhiteSpace(comSup.JudetId) &&
                        DataLoader.Instance.Judete.TryGetValue(comSup.JudetId, out var jud))
                        judetName = jud.Nume;
                }
            }

            // The locality is left out when it equals the commune name, so the same name does not
            // appear twice.
            if (!string.IsNullOrWhiteSpace(localitateName) && localitateName != comunaName)
                parts.Add(localitateName);
            
            if (!string.IsNullOrWhiteSpace(comunaName))
                parts.Add(comunaName);
            else if (!string.IsNullOrWhiteSpace(sirpg))
                parts.Add(sirpg);

            if (!string.IsNullOrWhiteSpace(judetName))
                parts.Add(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("SnVkLiA=")) + judetName);

            if (!string.IsNullOrWhiteSpace(sectorId))
                parts.Add(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("U2VjdG9y")) + sectorId);

            // Parts are joined in the order locality, commune, prefixed county, prefixed sector,
            // using an encoded separator. With no parts, an encoded default string is returned.
            return parts.Count > 0 ? string.Join(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                "IC0g")), parts) : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String("TmV1dGlsaXphdA=="));
        }
        
        /// <summary>
        /// Unlike UpdateDistrictInfo, this overwrites all three fields from the XML. When the XML
        /// is missing, that resets the count to 0 and the address to the folder name. Nothing
        /// happens for a path that is not in the list.
        /// </summary>
        public void RefreshDistrictInfo(string path)
        {
            var existing = RecentDistricts.FirstOrDefault(d => d.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                var (addr, nrImob, sectorId) = ReadDistrictInfo(path);
                existing.AdresaCompleta = addr;
                existing.NrImobile = nrImob;
                existing.SectorId = sectorId;
                SaveRecent();
            }
        }
    }

    /// <summary>
    /// One list entry as stored in the file. The JsonPropertyName attributes fix the camelCase
    /// keys, so renaming a property does not change the file format. Text properties fall back to
    /// the same encoded default when absent from the JSON.
    /// </summary>
    public class RecentDistrict
    {
        [JsonPropertyName("path")] public string Path { get; set; } =
            System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                "bmV1dGlsaXphdA=="));

        [JsonPropertyName("name")] public string Name { get; set; } =
            System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                "bmV1dGlsaXphdA=="));

        [JsonPropertyName("adresaCompleta")] public string AdresaCompleta { get; set; } =
            System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                "bmV1dGlsaXphdA=="));

        [JsonPropertyName("nrImobile")] public int NrImobile { get; set; }

        [JsonPropertyName("sectorId")] public string? SectorId { get; set; }

        /// <summary>
        /// Local time from DateTime.Now; only AddRecentDistrict sets it.
        /// </summary>
        [JsonPropertyName("lastOpened")] public DateTime LastOpened { get; set; }
    }
}
