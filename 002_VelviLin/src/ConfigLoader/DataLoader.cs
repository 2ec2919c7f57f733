/*
 * Loads the lookup lists shipped with the program once, on first use of Instance.
 * nomenclatoare.xml gives code → label dictionaries, each named after its field, plus per-right
 * flags in TipuriDrept. siruta.xml gives a county → UAT → locality tree, flattened into three
 * dictionaries keyed by county id, UAT code and locality SIRUTA code, with postal codes kept aside
 * in ZipCodes. The parent objects hold child keys rather than child objects, so lookups go through
 * the dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ConfigLoader
{
    /// <summary>
    /// Nomenclatoarele livrate cu programul (Data/Nomenclatoare): listele cod → etichetă din
    /// nomenclatoare.xml și județele, UAT-urile și localitățile din siruta.xml.
    /// </summary>
    public class DataLoader
    {
        public sealed class Judet
        {
            public string Id, Cod, Nume, Siruta;
            /// <summary>
            /// UAT codes of this county, in file order; each is a key into Comune.
            /// </summary>
            public IEnumerable<string> Comune;
        }

        public sealed class Comuna
        {
            public string UAT, Nume, Siruta, JudetId;
            /// <summary>
            /// SIRUTA codes of this UAT's localities; each is a key into Localitati and ZipCodes.
            /// </summary>
            public IEnumerable<string> Localitati;
        }

        public sealed class Localitate
        {
            public string Id, Nume, UAT, Siruta;
        }

        /// <summary>Ce cere un tip de drept și în ce parte a cărții funciare se înscrie.</summary>
        public sealed class InfoTipDrept
        {
            public bool Partea2, Partea3, CereTitlu, CereCota, CereValoare;
        }

        /// <summary>
        /// Lazy builds the instance on first access and reads Config.dataPath only then. Later
        /// changes to dataPath do not reach the existing instance.
        /// </summary>
        private static readonly Lazy<DataLoader> _instance = new(() => new DataLoader(Path.Combine(Config.dataPath, "Nomenclatoare")));
        public static DataLoader Instance => _instance.Value;

        /// <summary>
        /// Each dictionary comes from the nomenclatoare.xml element with the same name. A missing
        /// element gives an empty dictionary. Keys compare case-sensitively, unlike TipuriDrept.
        /// </summary>
        public Dictionary<string, string> UseCat, BuildDest, DocType, IdCardType, RegistrationType, StreetType,
            TitleType, RightName, Country, Currency, QuotaType, District;
        /// <summary>
        /// Keyed by locality SIRUTA code; only localities that carry a cp attribute appear.
        /// </summary>
        public Dictionary<string, string> ZipCodes = new();
        public Dictionary<string, Judet> Judete = new();
        public Dictionary<string, Comuna> Comune = new();
        public Dictionary<string, Localitate> Localitati = new();
        public Dictionary<string, InfoTipDrept> TipuriDrept = new(StringComparer.OrdinalIgnoreCase);

        public DataLoader(string folder)
        {
            var liste = XElement.Load(Path.Combine(folder, "nomenclatoare.xml"));
            // Reads <e cod="...">label</e> children, trimming the label. A repeated or missing cod
            // makes ToDictionary throw, which fails the whole loader.
            Dictionary<string, string> Lista(string nume) =>
                (liste.Element(nume)?.Elements("e") ?? Enumerable.Empty<XElement>()).ToDictionary(e => (string)e.Attribute("cod"), e => e.Value.Trim());
            UseCat = Lista(nameof(UseCat));
            BuildDest = Lista(nameof(BuildDest));
            DocType = Lista(nameof(DocType));
            IdCardType = Lista(nameof(IdCardType));
            RegistrationType = Lista(nameof(RegistrationType));
            StreetType = Lista(nameof(StreetType));
            TitleType = Lista(nameof(TitleType));
            RightName = Lista(nameof(RightName));
            Country = Lista(nameof(Country));
            Currency = Lista(nameof(Currency));
            QuotaType = Lista(nameof(QuotaType));
            District = Lista(nameof(District));
            // Flags come from the RightName entries themselves. An absent attribute means false,
            // so <e cod="X" partea2="true"> gives Partea2 true and the other four flags false.
            foreach (var e in liste.Element(nameof(RightName))?.Elements("e") ?? Enumerable.Empty<XElement>())
                TipuriDrept[(string)e.Attribute("cod")] = new InfoTipDrept
                {
                    Partea2 = (bool?)e.Attribute("partea2") ?? false,
                    Partea3 = (bool?)e.Attribute("partea3") ?? false,
                    CereTitlu = (bool?)e.Attribute("cereTitlu") ?? false,
                    CereCota = (bool?)e.Attribute("cereCota") ?? false,
                    CereValoare = (bool?)e.Attribute("cereValoare") ?? false,
                };

            // Indexer assignment means a repeated county id replaces the earlier Judet.
            foreach (var j in XElement.Load(Path.Combine(folder, "siruta.xml")).Elements("judet"))
            {
                var judet = Judete[(string)j.Attribute("id")] = new Judet
                {
                    Id = (string)j.Attribute("id"), Cod = (string)j.Attribute("cod"),
                    Nume = (string)j.Attribute("nume"), Siruta = (string)j.Attribute("siruta"),
                    Comune = j.Elements("uat").Select(u => (string)u.Attribute("cod")).ToList(),
                };
                foreach (var u in j.Elements("uat"))
                {
                    // If a UAT code appears under two counties, Comune keeps the last one, while
                    // both Judet.Comune lists still contain the code.
                    string uat = (string)u.Attribute("cod");
                    Comune[uat] = new Comuna
                    {
                        UAT = uat, Nume = (string)u.Attribute("nume"), Siruta = (string)u.Attribute("siruta"), JudetId = judet.Id,
                        Localitati = u.Elements("localitate").Select(l => (string)l.Attribute("siruta")).ToList(),
                    };
                    foreach (var l in u.Elements("localitate"))
                    {
                        string siruta = (string)l.Attribute("siruta");
                        Localitati[siruta] = new Localitate { Id = siruta, Nume = (string)l.Attribute("nume"), UAT = uat, Siruta = siruta };
                        // The postal code is stored only when the cp attribute is present. A
                        // repeated SIRUTA code overwrites both the locality and its code.
                        if ((string)l.Attribute("cp") is { } cp) ZipCodes[siruta] = cp;
                    }
                }
            }
        }
    }
}
