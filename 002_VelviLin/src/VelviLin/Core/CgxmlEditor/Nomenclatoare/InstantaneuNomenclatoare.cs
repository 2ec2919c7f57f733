/*
 * Holds a snapshot of lookup data whose indexes are all built in the constructor: named code
 * lists, counties, administrative units, localities, postal codes and right types. Input with
 * blank keys is skipped, the first entry wins on most duplicate keys, grouped lists are sorted by
 * name with Romanian rules, and every index ignores case. Query methods only read these
 * dictionaries and return null or an empty list on a miss. DinDataLoader copies the loader's
 * collections into this shape, and FurnizorNomenclatoare calls it whenever it rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.CgxmlEditor.Nomenclatoare
{
    /// <summary>
    /// Nomenclatoarele aplicației, fixate la un moment dat: listele derulante, județele,
    /// UAT-urile, localitățile, codurile poștale și tipurile de drept.
    ///
    /// Este construit din ConfigLoader.DataLoader. Indicii sunt construiți o singură
    /// dată, în constructor.
    /// </summary>
    public sealed class InstantaneuNomenclatoare
    {
        // Sortare după nume, fără majuscule, cu regulile limbii române.
        private static readonly StringComparer Ro =
            StringComparer.Create(new System.Globalization.CultureInfo("ro-RO"), ignoreCase: true);

        /// <summary>
        /// Built from the liste argument; each value is wrapped in its own ListaCoduri.
        /// </summary>
        private readonly Dictionary<string, ListaCoduri> _liste;
        /// <summary>
        /// County by Id; holds only the first county for each Id.
        /// </summary>
        private readonly Dictionary<string, JudetN> _judete;
        /// <summary>
        /// Units grouped by county Id, each group sorted by name; units without a county sit under
        /// the "" key.
        /// </summary>
        private readonly Dictionary<string, List<UatN>> _uatDupaJudet;
        /// <summary>
        /// Unit by its Sirsup; the first unit seen for a given Sirsup is the only one kept.
        /// </summary>
        private readonly Dictionary<string, UatN> _uatDupaSirsup;
        /// <summary>
        /// Localities grouped by their Sirsup, which links each one to its unit.
        /// </summary>
        private readonly Dictionary<string, List<LocalitateN>> _localitatiDupaUat;
        /// <summary>
        /// Primary locality index, tried first by Localitate.
        /// </summary>
        private readonly Dictionary<string, LocalitateN> _localitatiDupaId;
        /// <summary>
        /// Secondary index by Siruta, used when the Id lookup misses.
        /// </summary>
        private readonly Dictionary<string, LocalitateN> _localitatiDupaSiruta;
        /// <summary>
        /// Copied from the argument, so later changes to the source do not show here.
        /// </summary>
        private readonly Dictionary<string, string> _coduriPostale;
        /// <summary>
        /// Keys stored in the form Normalizeaza produces, so lookups must normalize the same way.
        /// </summary>
        private readonly Dictionary<string, ConfigLoader.DataLoader.InfoTipDrept> _tipuriDrept;

        public InstantaneuNomenclatoare(
            IReadOnlyDictionary<string, IEnumerable<KeyValuePair<string, string>>> liste,
            IEnumerable<JudetN> judete,
            IEnumerable<UatN> uaturi,
            IEnumerable<LocalitateN> localitati,
            IReadOnlyDictionary<string, string> coduriPostale,
            IReadOnlyDictionary<string, ConfigLoader.DataLoader.InfoTipDrept> tipuriDrept)
        {
            // List names are looked up without regard to case, so Lista("usecat") finds the
            // "USECAT" list; duplicate names differing only by case would make ToDictionary
            // throw.
            _liste = liste.ToDictionary(kv => kv.Key, kv => new ListaCoduri(kv.Key, kv.Value), StringComparer.OrdinalIgnoreCase);

            // Counties with a blank Id are dropped; Judete keeps duplicate Ids while _judete holds
            // only the first.
            Judete = judete.Where(j => !string.IsNullOrWhiteSpace(j.Id)).OrderBy(j => j.Nume, Ro).ToList();
            _judete = new Dictionary<string, JudetN>(StringComparer.OrdinalIgnoreCase);
            foreach (var j in Judete) _judete.TryAdd(j.Id, j);

            _uatDupaSirsup = new Dictionary<string, UatN>(StringComparer.OrdinalIgnoreCase);
            _uatDupaJudet = new Dictionary<string, List<UatN>>(StringComparer.OrdinalIgnoreCase);
            foreach (var u in uaturi.Where(u => !string.IsNullOrWhiteSpace(u.Sirsup)))
            {
                // A repeated Sirsup is skipped entirely, so that unit joins no county group
                // either.
                if (!_uatDupaSirsup.TryAdd(u.Sirsup, u)) continue; // primul câștigă
                // A null county Id maps to ""; UaturiDin("") finds these units, UaturiDin(null)
                // returns empty.
                if (!_uatDupaJudet.TryGetValue(u.JudetId ?? "", out var grup))
                    _uatDupaJudet[u.JudetId ?? ""] = grup = [];
                grup.Add(u);
            }
            // Each group is sorted once after all additions rather than kept ordered while
            // inserting.
            foreach (var grup in _uatDupaJudet.Values)
                grup.Sort((a, b) => Ro.Compare(a.Nume, b.Nume));

            _localitatiDupaId = new Dictionary<string, LocalitateN>(StringComparer.OrdinalIgnoreCase);
            _localitatiDupaSiruta = new Dictionary<string, LocalitateN>(StringComparer.OrdinalIgnoreCase);
            _localitatiDupaUat = new Dictionary<string, List<LocalitateN>>(StringComparer.OrdinalIgnoreCase);
            foreach (var l in localitati.Where(l => !string.IsNullOrWhiteSpace(l.Id)))
            {
                // A duplicate Id is skipped entirely; only the first locality per Siruta enters
                // the Siruta index.
                if (!_localitatiDupaId.TryAdd(l.Id, l)) continue;
                if (!string.IsNullOrWhiteSpace(l.Siruta))
                    _localitatiDupaSiruta.TryAdd(l.Siruta, l);
                // A null Sirsup groups under "", which LocalitatiDin reaches with "" or whitespace
                // after trimming.
                if (!_localitatiDupaUat.TryGetValue(l.Sirsup ?? "", out var grup))
                    _localitatiDupaUat[l.Sirsup ?? ""] = grup = [];
                grup.Add(l);
            }
            foreach (var grup in _localitatiDupaUat.Values)
                grup.Sort((a, b) => Ro.Compare(a.Nume, b.Nume));

            // Postal codes whose keys differ only by case would make this copy throw.
            _coduriPostale = new Dictionary<string, string>(coduriPostale, StringComparer.OrdinalIgnoreCase);
            _tipuriDrept = new Dictionary<string, ConfigLoader.DataLoader.InfoTipDrept>(StringComparer.OrdinalIgnoreCase);
            foreach (var (cod, info) in tipuriDrept)
                _tipuriDrept[Normalizeaza(cod)] = info;
        }

        /// <summary>
        /// Există nomenclatoare reale (vreo listă nevidă sau județe)?
        /// </summary>
        public bool Disponibile =>
            _liste.Values.Any(l => !l.EsteGoala) || Judete.Count > 0;

        /// <summary>
        /// True when at least one right type was supplied.
        /// </summary>
        public bool AreTipuriDrept => _tipuriDrept.Count > 0;

        /// <summary>Instantaneu vid, folosit când nomenclatoarele nu pot fi citite.</summary>
        public static InstantaneuNomenclatoare Gol { get; } =
            new(new Dictionary<string, IEnumerable<KeyValuePair<string, string>>>(),
                Array.Empty<JudetN>(), Array.Empty<UatN>(), Array.Empty<LocalitateN>(),
                new Dictionary<string, string>(), new Dictionary<string, ConfigLoader.DataLoader.InfoTipDrept>());

        /// <summary>
        /// A missing name gives a fresh empty list carrying that name, so callers never get null;
        /// it is not cached.
        /// </summary>
        public ListaCoduri Lista(string nume) =>
            _liste.TryGetValue(nume, out var lista) ? lista : new ListaCoduri(nume, Array.Empty<KeyValuePair<string, string>>());

        /// <summary>
        /// Sorted by name, blank Ids removed, possibly with duplicate Ids.
        /// </summary>
        public IReadOnlyList<JudetN> Judete { get; }

        /// <summary>
        /// The Id is used as given, without trimming, unlike Uat and Localitate.
        /// </summary>
        public JudetN? Judet(string? id) =>
            id is not null && _judete.TryGetValue(id, out var j) ? j : null;

        /// <summary>
        /// The Sirsup is trimmed before lookup, so " 123 " matches "123".
        /// </summary>
        public UatN? Uat(string? sirsup) =>
            sirsup is not null && _uatDupaSirsup.TryGetValue(sirsup.Trim(), out var u) ? u : null;

        /// <summary>
        /// UAT-urile unui județ, sortate după nume.
        /// </summary>
        public IReadOnlyList<UatN> UaturiDin(string? judetId) =>
            judetId is not null && _uatDupaJudet.TryGetValue(judetId, out var l) ? l : Array.Empty<UatN>();

        /// <summary>Localitățile unui UAT, sortate alfabetic la fel.</summary>
        public IReadOnlyList<LocalitateN> LocalitatiDin(string? sirsup) =>
            sirsup is not null && _localitatiDupaUat.TryGetValue(sirsup.Trim(), out var l) ? l : Array.Empty<LocalitateN>();

        /// <summary>Caută localitatea după identificator, apoi după codul SIRUTA.</summary>
        public LocalitateN? Localitate(string? siruta)
        {
            // Although named siruta, the argument is tried as Id first, so an Id match wins over a
            // different locality with that Siruta.
            if (string.IsNullOrWhiteSpace(siruta)) return null;
            siruta = siruta.Trim();
            if (_localitatiDupaId.TryGetValue(siruta, out var l)) return l;
            return _localitatiDupaSiruta.TryGetValue(siruta, out var byS) ? byS : null;
        }

        /// <summary>Codul poștal pentru cheia dată.</summary>
        public string? CodPostal(string? cheie) =>
            !string.IsNullOrWhiteSpace(cheie) && _coduriPostale.TryGetValue(cheie.Trim(), out var cod)
                ? cod
                : null;

        /// <summary>
        /// Uses the same normalization as the stored keys, so " b_c " finds the entry stored as "B
        /// C".
        /// </summary>
        public ConfigLoader.DataLoader.InfoTipDrept? TipDrept(string? cod) =>
            !string.IsNullOrWhiteSpace(cod) && _tipuriDrept.TryGetValue(Normalizeaza(cod), out var info)
                ? info
                : null;

        // Cheia tipului de drept: fără spații la capete, '_' devine spațiu, majuscule.
        private static string Normalizeaza(string s) => s.Trim().Replace('_', ' ').ToUpperInvariant();

        /// <summary>
        /// Construiește instantaneul din DataLoader. Listele sunt copiate aici; ulterior
        /// instantaneul nu mai depinde de DataLoader.
        /// </summary>
        public static InstantaneuNomenclatoare DinDataLoader(ConfigLoader.DataLoader dl) => new(
            liste: new Dictionary<string, IEnumerable<KeyValuePair<string, string>>>
            {
                [Liste.Folosinta] = dl.UseCat.ToList(),
                [Liste.DestinatieConstructie] = dl.BuildDest.ToList(),
                [Liste.TipAct] = dl.DocType.ToList(),
                [Liste.TipActIdentitate] = dl.IdCardType.ToList(),
                [Liste.TipInscriere] = dl.RegistrationType.ToList(),
                [Liste.TipArtera] = dl.StreetType.ToList(),
                [Liste.ModDobandire] = dl.TitleType.ToList(),
                [Liste.TipDrept] = dl.RightName.ToList(),
                [Liste.Tara] = dl.Country.ToList(),
                [Liste.Moneda] = dl.Currency.ToList(),
                [Liste.TipCota] = dl.QuotaType.ToList(),
                [Liste.TipZona] = dl.District.ToList(),
            },
            judete: dl.Judete.Values.Select(j => new JudetN(j.Id, j.Nume)).ToList(),
            uaturi: dl.Comune.Values.Select(u => new UatN(u.UAT, u.Nume, u.Siruta, u.JudetId)).ToList(),
            localitati: dl.Localitati.Values.Select(l => new LocalitateN(l.Id, l.Siruta, l.Nume, l.UAT)).ToList(),
            coduriPostale: new Dictionary<string, string>(dl.ZipCodes),
            tipuriDrept: new Dictionary<string, ConfigLoader.DataLoader.InfoTipDrept>(dl.TipuriDrept));
    }
}
