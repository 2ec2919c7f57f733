using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ConfigLoader
{
    /// <summary>
    /// Configurarea sectorului deschis: config.xml din folderul lui. Cheile sunt elementele de pe
    /// al doilea nivel (secțiunea nu contează); la un nume repetat, primul câștigă.
    /// </summary>
    public static class Config
    {
        public const string NumeFisier = "config.xml";

        public static string districtPath;

        /// <summary>Fișierele livrate cu programul (nomenclatoare, configurarea implicită).</summary>
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");

        public static Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

        private static string Fisier => Path.Combine(districtPath, NumeFisier);

        /// <summary>Deschide sectorul din <paramref name="folder"/>.</summary>
        public static void Load(string folder)
        {
            var valori = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in XElement.Load(Path.Combine(folder, NumeFisier)).Elements().SelectMany(s => s.Elements()))
                valori.TryAdd(e.Name.LocalName, e.Value);
            districtPath = folder;
            values = valori;
        }

        /// <summary>Schimbă o valoare și o scrie în config.xml.</summary>
        public static void UpdateValue(string key, string val)
        {
            values[key] = val;
            var xml = XDocument.Load(Fisier);
            var el = xml.Root.Elements().SelectMany(s => s.Elements()).FirstOrDefault(e => string.Equals(e.Name.LocalName, key, StringComparison.OrdinalIgnoreCase));
            if (el != null) el.Value = val;
            else (xml.Root.Elements().FirstOrDefault() ?? Adauga(xml.Root, new XElement("general"))).Add(new XElement(key, val));
            xml.Save(Fisier);
        }

        public static void UpdateLayerName(string key, string name) => UpdateValue(key, name);

        /// <summary>Configurarea implicită, livrată cu programul.</summary>
        public static XDocument ConfigurareImplicita() => XDocument.Load(Path.Combine(dataPath, NumeFisier));

        private static XElement Adauga(XElement parinte, XElement copil)
        {
            parinte.Add(copil);
            return copil;
        }
    }

    public static class ConfigFormat
    {
        /// <summary>
        /// Adaugă în config.xml cheile configurării implicite care lipsesc, în secțiunea lor, și
        /// întoarce numele celor adăugate.
        /// </summary>
        public static List<string> PatchMissingKeys(string path, XDocument configImplicita)
        {
            var xml = XDocument.Load(path);
            var existente = xml.Root.Elements().SelectMany(s => s.Elements()).Select(e => e.Name.LocalName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var adaugate = new List<string>();
            foreach (var sectiune in configImplicita.Root.Elements())
                foreach (var cheie in sectiune.Elements().Where(e => !existente.Contains(e.Name.LocalName)))
                {
                    var tinta = xml.Root.Element(sectiune.Name);
                    if (tinta == null) xml.Root.Add(tinta = new XElement(sectiune.Name));
                    tinta.Add(new XElement(cheie));
                    adaugate.Add(cheie.Name.LocalName);
                }
            if (adaugate.Count > 0) xml.Save(path);
            return adaugate;
        }
    }
}
