/*
 * Turns the result of the document-reading stage into verification records, one per physical
 * identity act. Converteste first merges non-rejected documents that the result groups together
 * into sets of faces. Reconciliaza then builds each act: Alege picks one value per identity field
 * across the faces, and Adresa resolves the domicile against the UAT, locality, county and
 * postal-code nomenclatures. When a person list was supplied, the act is matched to a listed
 * person by CNP or by card series and number, and each field is reconciled with that person's
 * data. Every field ends as a CampVerificare in one dictionary keyed by Chei, which the later
 * steps read and overwrite in turn, so their order matters. AdresaDinText reuses the same
 * nomenclature lookups for a free-text address.
 */
using System.Globalization;
using System.Text;
using static ConfigLoader.DataLoader;
using DxfClasses;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;
using VelviLin.CitireActe.Contracte.ModA;
using MA = VelviLin.CitireActe.ModA;

namespace VelviLin;

/// <summary>
/// Adaptor Contracte.ModA.RezultatModA → List&lt;ActVerificare&gt;: unește fețele aceluiași act, rezolvă domiciliul
/// și, opțional, reconciliază persoana cu lista de persoane.
/// </summary>
public sealed class CitireActeAdaptor
{
    /// <summary>Chei calificate ale domeniului ActVerificare (Campuri).</summary>
    public static class Chei
    {
        public const string Nume = "nume";
        public const string Prenume = "prenume";
        public const string Cnp = "cnp";
        public const string TipAct = "tip_act";
        public const string Serie = "serie";
        public const string Numar = "numar";
        public const string Cetatenie = "cetatenie";
        // domiciliu
        public const string Judet = "domiciliu.judet";
        public const string Uat = "domiciliu.uat";
        public const string Localitate = "domiciliu.localitate";
        public const string TipArtera = "domiciliu.tip_artera";
        public const string Artera = "domiciliu.artera";
        public const string NumarPostal = "domiciliu.numar";
        public const string Bloc = "domiciliu.bloc";
        public const string Scara = "domiciliu.scara";
        public const string Etaj = "domiciliu.etaj";
        public const string Apartament = "domiciliu.apartament";
        public const string CodPostal = "domiciliu.cod_postal";

        /// <summary>
        /// Every domicile key, in the order used when all address fields are marked missing or are
        /// relabelled as taken from the person list.
        /// </summary>
        public static readonly IReadOnlyList<string> Adresa =
        [ Judet, Uat, Localitate, TipArtera, Artera, NumarPostal, Bloc, Scara, Etaj, Apartament, CodPostal ];
    }

    /// <summary>Codul poștal folosit când localitatea este chiar reședința UAT-ului.</summary>
    public const string CodPostalAcelasiCod = "999999";

    /// <summary>Scorul minim de la care primul candidat se preselectează.</summary>
    public const double PragPreselectare = 0.8;

    /// <summary>Diferența minimă dintre primul și al doilea candidat sub care nu se preselectează automat.</summary>
    public const double MarjaPreselectare = 0.05;

    private readonly NomenclatoareOcr _n;
    /// <summary>
    /// UAT catalog built once from the same nomenclatures and handed to ParserAdresa for parsing
    /// and for locality lookups.
    /// </summary>
    private readonly CatalogUatVelviLin _catalog;
    /// <summary>
    /// Maps the classifier's act type to a form that Normalizeaza then matches against the act-type
    /// nomenclature.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _mapareTip;
    /// <summary>
    /// Optional person list; when null, acts are returned without any matching to a listed person.
    /// </summary>
    private readonly IReadOnlyDictionary<string, Person>? _persoane;

    /// <summary>
    /// An act is kept only if at least one of these fields got a value from some face; otherwise
    /// Reconciliaza drops it.
    /// </summary>
    private static readonly string[] CampuriIdentitate = [Chei.Cnp, Chei.Nume, Chei.Prenume, Chei.Serie, Chei.Numar];

    public CitireActeAdaptor(NomenclatoareOcr nomenclatoare, IReadOnlyDictionary<string, string> mapareTipAct, IReadOnlyDictionary<string, Person>? persoaneLista = null)
    {
        _n = nomenclatoare;
        _catalog = new CatalogUatVelviLin(nomenclatoare);
        _mapareTip = mapareTipAct;
        _persoane = persoaneLista;
    }

    /// <summary>
    /// Each group of faces becomes at most one act; groups with no identity value yield null, which
    /// OfType filters out.
    /// </summary>
    public IReadOnlyList<ActVerificare> Converteste(RezultatModA rezultat)
        => Dedup(rezultat)
            .Select(Reconciliaza)
            .OfType<ActVerificare>()
            .ToList();

    /// <summary>
    /// Union-find over the non-rejected documents: every document starts as its own root, each
    /// result group links its members to the root of its first surviving member, and the final
    /// grouping is by root. Groups that share a document merge transitively; for example, groups
    /// {A,B} and {B,C} yield one act with faces A, B and C.
    /// </summary>
    private static List<List<DocumentIdentitate>> Dedup(RezultatModA rezultat)
    {
        var lista = rezultat.Documente.Where(d => !d.Respins).ToList();
        var parinte = lista.ToDictionary(d => d.Id, d => d.Id);
        // Finds the root and compresses the path on the way back, so later lookups of the same id
        // are direct.
        string Gaseste(string x) => parinte[x] == x ? x : parinte[x] = Gaseste(parinte[x]);
        // documentele din același grup sunt fețe ale aceluiași act
        foreach (var grup in rezultat.Grupuri)
        {
            // Rejected or unknown ids are skipped, since they have no entry in parinte.
            var membri = grup.Documente.Where(parinte.ContainsKey).ToList();
            foreach (var m in membri.Skip(1)) parinte[Gaseste(m)] = Gaseste(membri[0]);
        }

        // Documents that no group mentions remain their own root and become single-face acts.
        return lista.GroupBy(d => Gaseste(d.Id)).Select(g => g.ToList()).ToList();
    }

    private ActVerificare? Reconciliaza(List<DocumentIdentitate> fete)
    {
        // The act type comes from the face whose classification has the highest confidence; on
        // ties, First keeps the earliest face.
        var tip = fete.OrderByDescending(d => d.Tip.Incredere).First().Tip;
        var campuri = new Dictionary<string, CampVerificare>();
        // Helper that runs Alege for one key and stores the result, so the loop below fills the
        // dictionary in place.
        var camp = (Func<CampuriDocument, Camp?> sel, string cheie) => campuri[cheie] = Alege(cheie, fete, sel);
        // The document number is read from Numar and falls back to NumarDocument when a face lacks
        // it.
        foreach (var (cheie, sel) in new (string, Func<CampuriDocument, Camp?>)[]
                 { (Chei.Nume, c => c.Nume), (Chei.Prenume, c => c.Prenume), (Chei.Cnp, c => c.Cnp), (Chei.Serie, c => c.Serie), (Chei.Numar, c => (Camp?)c.Numar ?? c.NumarDocument), (Chei.Cetatenie, c => c.Cetatenie) })
            camp(sel, cheie);
        // Returning null here drops the act; type and citizenship are not counted because they
        // receive defaults below.
        if (!CampuriIdentitate.Any(k => campuri[k].Valoare is not null)) return null;
        // The act type comes from the classification through the mapping, not from any face field.
        campuri[Chei.TipAct] = Converteste(tip);
        // Citizenship is turned into the Romania code or flagged; see ImplicitCetatenie.
        campuri[Chei.Cetatenie] = ImplicitCetatenie(campuri[Chei.Cetatenie]);
        // The person is built from the chosen values. Adresa also writes every domicile key into
        // campuri, so it must run before the list reconciliation reads those keys.
        var persoana = new Person
        {
            IsPhysical = true, Identified = true,
            LastName = campuri[Chei.Nume].Valoare, FirstName = campuri[Chei.Prenume].Valoare, IdCode = campuri[Chei.Cnp].Valoare,
            IdCardType = campuri[Chei.TipAct].Valoare, IdCardSerialNo = campuri[Chei.Serie].Valoare,
            IdCardNumber = campuri[Chei.Numar].Valoare, CitizenshipCountry = campuri[Chei.Cetatenie].Valoare ?? Nomenclatoare.RomaniaCod,
            Address = Adresa(fete, campuri),
        };
        // Person-list matching runs last, because it compares against, and may overwrite, both the
        // person and the fields built above.
        var (persoanaLista, dupaCnp) = GasestePersoanaLista(persoana);
        if (persoanaLista is not null) ReconciliazaPersoanaLista(persoana, persoanaLista, campuri, dupaCnp);
        return new() { Fete = fete, TipAct = tip.Valoare, Persoana = persoana, Campuri = campuri, PersoanaDinLista = persoanaLista, ListaDupaCnp = dupaCnp };
    }

    /// <summary>
    /// Picks one reading for a field among the faces of an act and reports whether the faces
    /// disagree.
    /// </summary>
    private static CampVerificare Alege(string cheie, IReadOnlyList<DocumentIdentitate> fete, Func<CampuriDocument, Camp?> selector)
    {
        var propuneri = fete.Select(d => (Camp: selector(d.Campuri), Doc: d)).Where(x => x.Camp is not null).ToList();
        // No face has this field, so it is marked missing, with an implicit source and no value.
        if (propuneri.Count == 0) return new() { Cheie = cheie, Stare = StareCamp.Lipsa, Sursa = SursaValoareOcr.Implicit };
        // Sides are ranked by state first (Ok and Reconciliat before Neconcordanta, Incert, Necitit)
        // and by confidence second, so a confirmed reading beats an uncertain one that has higher
        // confidence.
        var castigator = propuneri.OrderBy(x => StareOrdine(x.Camp!.Stare)).ThenByDescending(x => x.Camp!.Incredere).First();
        var c = castigator.Camp!;
        // Faces disagree when their non-null values still differ after Normalizare, which ignores
        // case, diacritics and extra spaces; for example, 'Ștefan' and 'STEFAN' do not conflict.
        var conflict = propuneri.Where(x => x.Camp!.Valoare is not null).Select(x => Normalizare(x.Camp!.Valoare!)).Distinct().Count() > 1;
        var motive = c.Motive.Select(m => m.Mesaj).ToList();
        if (conflict) motive.Add("conflict între documentele persoanei");
        // A conflict downgrades an accepted or reconciled winner to Neconcordanta, while a winner
        // that is already uncertain or unread keeps its translated state. Example: face 1 reads
        // 'POPESCU' as Acceptat at 0.70 and face 2 reads 'POPESCO' as DeVerificat at 0.95. Face 1
        // wins by state, the values differ, so the field becomes Neconcordanta with the conflict
        // reason added.
        return new()
        {
            Cheie = cheie, Valoare = c.Valoare, Stare = conflict && DinMotor(c.Stare) is StareCamp.Ok or StareCamp.Reconciliat ? StareCamp.Neconcordanta : DinMotor(c.Stare),
            Sursa = SursaValoareOcr.Citire, Incredere = c.Incredere, Motive = motive,
            Document = castigator.Doc.Id, Regiuni = c.Regiuni, Decupaj = c.Decupaj,
        };
    }

    /// <summary>
    /// Sort rank for faces; engine states are translated first, so Acceptat ranks with Ok, and any
    /// other state, such as Lipsa, ranks last.
    /// </summary>
    private static int StareOrdine(StareCamp s) => DinMotor(s) switch { StareCamp.Ok or StareCamp.Reconciliat => 0, StareCamp.Neconcordanta => 1, StareCamp.Incert => 2, StareCamp.Necitit => 3, _ => 4 };

    /// <summary>Starea dată de motor (Acceptat/DeVerificat/Nerezolvat) în vocabularul verificării.</summary>
    private static StareCamp DinMotor(StareCamp s) => s switch { StareCamp.Acceptat => StareCamp.Ok, StareCamp.DeVerificat => StareCamp.Incert, StareCamp.Nerezolvat => StareCamp.Necitit, _ => s };

    /// <summary>
    /// Builds the act-type field: the classifier value is mapped through _mapareTip and then
    /// matched in the act-type nomenclature by Normalizeaza.
    /// </summary>
    private CampVerificare Converteste(Clasificare tip)
    {
        var tipUg = _mapareTip.GetValueOrDefault(tip.Valoare);
        string? tipBd = tipUg is null ? null : Normalizeaza(tipUg);
        // A match yields the nomenclature key with state Reconciliat; no match leaves the value
        // null and flags the field.
        var rezultat = new CampVerificare { Cheie = Chei.TipAct, Valoare = tipBd, Stare = tipBd is null ? StareCamp.Neconcordanta : StareCamp.Reconciliat, Sursa = SursaValoareOcr.Citire, Incredere = tip.Incredere };
        // On failure the unmatched form is kept for display: the mapped form if the mapping had
        // one, otherwise the raw classifier value.
        rezultat = rezultat with { ValoareCitita = tipBd is null ? tipUg ?? tip.Valoare : null };
        // The reason distinguishes a type that mapped but has no nomenclature entry from a type
        // that was not mapped at all.
        rezultat = rezultat with { Motive = tipBd is not null ? [] : tipUg is not null ? ["tip de document care nu poate alimenta câmpul „Act Autentic”"] : ["tipul actului nu s-a stabilit"] };
        return rezultat;
    }

    /// <summary>
    /// Citizenship is stored as a code: Romanian readings become Nomenclatoare.RomaniaCod, and any
    /// other reading is left empty and flagged.
    /// </summary>
    private static CampVerificare ImplicitCetatenie(CampVerificare campCetatenie)
    {
        // When nothing was read, the default code is applied and the field counts as reconciled.
        if (campCetatenie.Valoare is null)
            return campCetatenie with { Valoare = Nomenclatoare.RomaniaCod, Stare = StareCamp.Reconciliat, Sursa = SursaValoareOcr.Implicit };
        var val = Normalizare(campCetatenie.Valoare);
        // Romanian is recognised loosely: any normalised text containing 'ROMAN' or starting with
        // 'RO', for example 'Română' or 'ROU'.
        var esteRo = val.Contains("ROMAN", StringComparison.Ordinal) || val.StartsWith("RO", StringComparison.Ordinal);
        if (esteRo)
            return campCetatenie with { Valoare = Nomenclatoare.RomaniaCod, ValoareCitita = campCetatenie.Valoare };
        return campCetatenie with
        {
            Valoare = null, ValoareCitita = campCetatenie.Valoare, Stare = StareCamp.Neconcordanta,
            Motive = [.. campCetatenie.Motive, "cetățenia nu se regăsește în nomenclatorul dosarului"],
        };
    }

    /// <summary>
    /// Resolves the domicile from the best face, fills every domicile key in campuri and returns
    /// the Address. The UAT is resolved first, because the locality, county and postal code all
    /// depend on it.
    /// </summary>
    private Address Adresa(IReadOnlyList<DocumentIdentitate> fete, Dictionary<string, CampVerificare> campuri)
    {
        // OrderBy is stable, so among faces with the same state rank the earlier face wins.
        var surse = fete.Select(d => (Camp: d.Campuri.Domiciliu, Doc: d)).Where(x => x.Camp is not null).OrderBy(x => StareOrdine(x.Camp!.Stare)).ToList();
        if (surse.Count == 0)
        {
            // No face has a domicile, so every address field is marked missing and an empty
            // Address is returned.
            foreach (var cheie in Chei.Adresa) campuri[cheie] = new() { Cheie = cheie, Stare = StareCamp.Lipsa, Sursa = SursaValoareOcr.Implicit };
            return new();
        }
        var (lav, doc) = surse.First();
        var comp = lav!.Componente;
        // Reasons attached to the whole address reading are merged into the UAT field below when
        // the UAT is not resolved.
        var motiveAdresa = lav.Motive?.Select(m => m.Mesaj).ToList() ?? [];
        // Regions of the first text line serve as a fallback highlight for components that have
        // none of their own.
        var regiuniAdresa = lav.LiniiText.FirstOrDefault()?.Regiuni ?? [];
        // Turns one address component into a field; an absent component becomes Necitit but still
        // points to the document and the address regions.
        CampVerificare UatCitit(string cheie, Camp? c) => c is null
            ? new() { Cheie = cheie, Stare = StareCamp.Necitit, Sursa = SursaValoareOcr.Citire, Document = doc.Id, Regiuni = regiuniAdresa }
            : new()
            {
                Cheie = cheie, Valoare = c.Valoare, Stare = DinMotor(c.Stare), Sursa = SursaValoareOcr.Citire, Incredere = c.Incredere,
                Motive = [.. c.Motive.Select(m => m.Mesaj)], Document = doc.Id, Regiuni = c.Regiuni.Count > 0 ? c.Regiuni : regiuniAdresa, Decupaj = c.Decupaj,
            };
        var adresa = new Address { Sirsup = null, Siruta = null, Intravilan = false, Zipcode = null };
        var siruta = lav.Siruta;
        // The UAT counts as resolved only when the engine marked it so and gave exactly one
        // candidate with a catalog id that exists among the communes.
        var comunaPrint = siruta is { UatRezolvat: true, Uat: [{ IdCatalog: { } idUat }] } ? _n.Comune.GetValueOrDefault(idUat) : null;
        var candidatiUatLista = Candidati(siruta?.Uat);
        // Without a resolved UAT, a candidate may still be preselected (see PreselectaCandidat);
        // it is used, but the field stays flagged.
        var candidatiUat = comunaPrint is null && PreselectaCandidat(candidatiUatLista) is { } cu ? _n.Comune.GetValueOrDefault(cu.IdCatalog) : null;
        var comuna = comunaPrint ?? candidatiUat;
        var uatCitit = UatCitit(Chei.Uat, comp.Uat);
        // For an unresolved UAT, the value becomes the preselected candidate's name or null, and
        // the read text goes to ValoareCitita. The state is Necitit only when nothing was read and
        // no candidate exists; otherwise it is Neconcordanta, with the candidates attached.
        campuri[Chei.Uat] = comunaPrint is null
            ? uatCitit with
            {
                Valoare = candidatiUat?.Nume, ValoareCitita = uatCitit.Valoare,
                Stare = candidatiUat is null && uatCitit.Stare == StareCamp.Necitit && comp.Uat is null && candidatiUatLista.Count == 0 ? StareCamp.Necitit : StareCamp.Neconcordanta,
                Motive = [.. uatCitit.Motive, .. motiveAdresa.Where(m => !uatCitit.Motive.Contains(m)), candidatiUat is null ? "UAT-ul nu se regăsește în nomenclatorul dosarului" : "UAT-ul este un candidat probabil"],
                Candidati = candidatiUatLista,
            }
            : uatCitit with { Valoare = comunaPrint.Nume, ValoareCitita = uatCitit.Valoare };
        // Sirsup holds the commune's UAT code, whether the commune was resolved or preselected.
        if (comuna is not null) adresa.Sirsup = comuna.UAT;

        ConfigLoader.DataLoader.Localitate? localitatePrint = null;
        IReadOnlyList<CandidatNomenclator> candidatiLoc = Array.Empty<CandidatNomenclator>();
        if (comunaPrint is not null)
        {
            // A resolved locality is accepted only if it is unique and belongs to the resolved
            // UAT.
            localitatePrint = siruta is { LocalitateRezolvata: true, Localitate: [{ IdCatalog: { } idLoc }] }
                && _n.Localitati.GetValueOrDefault(idLoc) is { } locRez && locRez.UAT == comunaPrint.UAT ? locRez : null;
            candidatiLoc = Candidati(siruta?.Localitate);
        }
        else if (candidatiUat is not null)
        {
            // With only a probable UAT, the locality name is the read locality, or the UAT's own
            // name when no locality type was read either.
            var numeLoc = comp.Localitate?.Valoare ?? (comp.TipLocalitate is null ? candidatiUat.Nume : null);
            if (numeLoc is not null)
            {
                // Searches for the locality inside the probable UAT; a direct hit is used,
                // otherwise the returned near matches become candidates.
                var (loc, lipsa) = ParserAdresa.LocalitateInUat((ICatalogUat)_catalog, candidatiUat.UAT, numeLoc);
                localitatePrint = loc is null ? null : _n.Localitati.GetValueOrDefault(loc.Id);
                candidatiLoc = lipsa.Select(c => new CandidatNomenclator(c.Id, c.Nume, c.Scor)).ToList();
            }
        }
        // Same preselection rule as for the UAT, applied only when no locality was found directly.
        var candidatLoc = localitatePrint is null && PreselectaCandidat(candidatiLoc) is { } cl ? _n.Localitati.GetValueOrDefault(cl.IdCatalog) : null;
        var localitate = localitatePrint ?? candidatLoc;

        var campLoc = UatCitit(Chei.Localitate, comp.Localitate);
        if (localitate is null)
        {
            // No locality was found: the value is null, the read text is kept, the state is
            // Neconcordanta, and the candidates are attached for manual choice.
            campuri[Chei.Localitate] = campLoc with { Valoare = null, ValoareCitita = campLoc.Valoare, Stare = StareCamp.Neconcordanta,
                Motive = [.. campLoc.Motive, "localitatea nu s-a regăsit în UAT"], Candidati = candidatiLoc };
        }
        else
        {
            // With a read locality, the nomenclature name replaces the read text; without one, the
            // name is derived and inherits the UAT field's state.
            var derivat = comp.Localitate is not null
                ? campLoc with { Valoare = localitate.Nume, ValoareCitita = campLoc.Valoare }
                : campLoc with { Valoare = localitate.Nume, Stare = campuri[Chei.Uat].Stare, Sursa = SursaValoareOcr.Derivat };
            // Any guess, either of the locality itself or of the UAT it derives from, forces
            // Neconcordanta so the value gets reviewed.
            campuri[Chei.Localitate] = candidatLoc is not null || candidatiUat is not null
                ? derivat with { Stare = StareCamp.Neconcordanta, Candidati = candidatiLoc,
                    Motive = [.. derivat.Motive, candidatLoc is not null ? "localitatea este un candidat probabil" : "localitatea se derivă dintr-un UAT probabil"] }
                : derivat;
        }
        // A found locality sets Siruta and marks the address intravilan; otherwise both keep their
        // initial values.
        if (localitate is not null) { adresa.Siruta = localitate.Id; adresa.Intravilan = true; }

        var campJudet = UatCitit(Chei.Judet, comp.Judet);
        // The county is never taken from the read text: it is the commune's county and shares the
        // UAT field's state. Without a commune, the field is flagged with a null value.
        campuri[Chei.Judet] = comuna is not null && _n.Judete.GetValueOrDefault(comuna.JudetId) is { } judet
            ? campJudet with { Valoare = judet.Nume, ValoareCitita = campJudet.Valoare, Sursa = SursaValoareOcr.Derivat, Stare = campuri[Chei.Uat].Stare }
            : campJudet with { Valoare = null, ValoareCitita = campJudet.Valoare, Stare = StareCamp.Neconcordanta };

        var campTip = UatCitit(Chei.TipArtera, comp.TipArtera);
        // A missing street type is flagged only when a street name was read; with neither present,
        // it is simply missing.
        if (comp.TipArtera is null)
        {
            campuri[Chei.TipArtera] = comp.Artera is not null
                ? campTip with { Stare = StareCamp.Neconcordanta, Motive = ["tipul arterei lipsă"] }
                : campTip with { Stare = StareCamp.Lipsa, Sursa = SursaValoareOcr.Implicit };
        }
        else
        {
            // A known form becomes the nomenclature key, which also goes into the Address; an
            // unknown form leaves StreetType unset and flags the field.
            var canonic = CanonicTipArtera(comp.TipArtera.Valoare);
            if (canonic is not null)
            {
                campuri[Chei.TipArtera] = campTip with { Valoare = canonic, ValoareCitita = campTip.Valoare };
                adresa.StreetType = canonic;
            }
            else
            {
                campuri[Chei.TipArtera] = campTip with { Valoare = null, ValoareCitita = campTip.Valoare, Stare = StareCamp.Neconcordanta, Motive = [.. campTip.Motive, "tip de arteră necunoscut"] };
            }
        }

        // Street, number, block, entry, floor and apartment are copied as read, each paired with
        // the setter that writes it into the Address.
        var director = new (string Cheie, Camp? Camp, Action<string?> Punere)[] { (Chei.Artera, comp.Artera, s => adresa.StreetName = s),
            (Chei.NumarPostal, comp.Numar, s => adresa.PostalNumber = s), (Chei.Bloc, comp.Bloc, s => adresa.Block = s),
            (Chei.Scara, comp.Scara, s => adresa.Entry = s), (Chei.Etaj, comp.Etaj, s => adresa.Floor = s),
            (Chei.Apartament, comp.Apartament, s => adresa.ApNo = s) };
        foreach (var (cheie, camp, punere) in director)
        {
            var c = UatCitit(cheie, camp);
            // An absent component is marked missing rather than unread, and its null value is
            // still written to the Address.
            campuri[cheie] = camp is not null ? c : c with { Stare = StareCamp.Lipsa, Sursa = SursaValoareOcr.Implicit };
            punere(c.Valoare);
        }

        // The postal code is derived from the resolved locality and takes the locality field's
        // state.
        campuri[Chei.CodPostal] = CodPostal(adresa, campuri[Chei.Localitate].Stare);
        adresa.Zipcode = campuri[Chei.CodPostal].Valoare;
        return adresa;
    }

    /// <summary>
    /// Preselects the top candidate only when its score is at least PragPreselectare and leads the
    /// runner-up by at least MarjaPreselectare; a lone candidate is compared with 0. For example,
    /// 0.92 and 0.80 gives a lead of 0.12, so 0.92 is chosen; 0.92 and 0.90 gives 0.02, so none is
    /// chosen; 0.75 alone is below the threshold.
    /// </summary>
    private static CandidatNomenclator? PreselectaCandidat(IReadOnlyList<CandidatNomenclator> lista)
    {
        var candidati = lista.OrderByDescending(c => c.Scor).ToList();
        return candidati.Count == 0 ? null : candidati[0].Scor >= PragPreselectare && candidati[0].Scor - (candidati.Count > 1 ? candidati[1].Scor : 0.0) >= MarjaPreselectare ? candidati[0] : null;
    }

    /// <summary>
    /// Converts engine candidates to nomenclature candidates, dropping those without a catalog id;
    /// a null list gives an empty one.
    /// </summary>
    private static IReadOnlyList<CandidatNomenclator> Candidati(IReadOnlyList<VelviLin.CitireActe.Contracte.ModA.CandidatSiruta>? lista)
        => lista?.Where(c => c.IdCatalog is not null).Select(c => new CandidatNomenclator(c.IdCatalog!, c.Denumire, c.Scor)).ToList() ?? [];

    private CampVerificare CodPostal(Address adresa, StareCamp stareUat)
    {
        // No locality means no code. A locality whose code equals the UAT code gets
        // CodPostalAcelasiCod; otherwise the code is looked up by locality.
        var cp = adresa.Siruta is null ? null : adresa.Sirsup == adresa.Siruta ? CodPostalAcelasiCod : _n.CoduriPostale.GetValueOrDefault(adresa.Siruta);
        // A found code inherits the given state; a missing one is flagged.
        var rezultat = new CampVerificare { Cheie = Chei.CodPostal, Valoare = cp, Stare = cp is null ? StareCamp.Neconcordanta : stareUat, Sursa = SursaValoareOcr.Derivat };
        rezultat = rezultat with { Motive = cp is not null ? [] : ["codul poștal nu a fost găsit"] };
        return rezultat;
    }

    /// <summary>
    /// Resolves an act-type form to a key of the act-type nomenclature: an exact key first, then a
    /// unique key equal after Normalizare, then a unique name equal after Normalizare. Several key
    /// matches fall through to the name step, and several name matches give null.
    /// </summary>
    internal string? Normalizeaza(string forma)
    {
        if (_n.TipuriAct.ContainsKey(forma)) return forma;
        var dupaCod = _n.TipuriAct.Keys.Where(k => Normalizare(k) == Normalizare(forma)).ToList() is [var c] ? c : null;
        if (dupaCod is not null) return dupaCod;
        return _n.TipuriAct.Where(p => Normalizare(p.Value) == Normalizare(forma)).Select(p => p.Key).ToList() is [var t] ? t : null;
    }

    /// <summary>Mapează forma citită a tipului de arteră la cheia nomenclatorului. Forma necunoscută → null.</summary>
    internal string? CanonicTipArtera(string? forma)
    {
        if (forma is null) return null;
        // The raw form is looked up exactly in FormeArtera to get its known variants; an unlisted
        // form stands for itself. Every variant is reduced by Forma to letters and digits, so
        // 'Bd.' becomes 'BD'.
        var forme = FormeArtera.GetValueOrDefault(forma)?.Select(Forma).ToArray() ?? [Forma(forma)];
        // Keys are tried before names, and each step succeeds only with exactly one match;
        // variants that hit two keys fall through to the name step.
        var ocr = _n.TipuriArtera.Keys.Where(k => forme.Contains(Forma(k))).ToList();
        if (ocr is [var c]) return c;
        // Distinct collapses several names that point at the same key into one.
        var canonic = _n.TipuriArtera.Where(p => forme.Contains(Forma(p.Value))).Select(p => p.Key).Distinct().ToList();
        return canonic is [var v] ? v : null;
    }

    /// <summary>Adresa rezolvată dintr-un text liber, după aceleași nomenclatoare.</summary>
    public Address AdresaDinText(string text)
    {
        // Parses the text with the same catalog; unlike Adresa, no fields are produced, only the
        // Address.
        var pars = ParserAdresa.Parseaza(text, AsezareAdresa.Domiciliu, (ICatalogUat)_catalog);
        // The parser names components without the "domiciliu." prefix that the Chei keys carry.
        var comp = pars.Componente.ToDictionary(p => "domiciliu." + p.Key, p => p.Value);
        var rez = pars.Siruta;
        var adresa = new Address { Sirsup = null, Siruta = null, Intravilan = false, Zipcode = null };
        // A resolved UAT wins; otherwise the preselection rule picks among the parser's UAT
        // candidates.
        var comuna = rez?.Uat is { } uat ? _n.Comune.GetValueOrDefault(uat.Id)
            : PreselectaCandidat(rez?.CandidatiUat) is { } c ? _n.Comune.GetValueOrDefault(c.Id) : null;
        if (comuna is not null)
        {
            adresa.Sirsup = comuna.UAT;
            // The parser's locality is used only when the UAT itself was resolved, not
            // preselected.
            var loc = rez?.Uat is not null && rez.Localitate is { } lc ? _n.Localitati.GetValueOrDefault(lc.Id) : null;
            if (loc is null)
            {
                // Without a read locality, the commune name is tried only if no UAT component was
                // read either.
                var numeLoc = comp.GetValueOrDefault(Chei.Localitate) ?? (comp.ContainsKey(Chei.Uat) ? null : comuna.Nume);
                if (numeLoc is not null)
                {
                    var (locat, lipsa) = ParserAdresa.LocalitateInUat((ICatalogUat)_catalog, comuna.UAT, numeLoc);
                    // A direct hit is used; otherwise the near matches go through the same
                    // preselection rule.
                    loc = locat is null ? PreselectaCandidat(lipsa) is { } cnd ? _n.Localitati.GetValueOrDefault(cnd.Id) : null : _n.Localitati.GetValueOrDefault(locat.Id);
                }
            }
            // The locality must belong to the chosen commune before Siruta and intravilan are set.
            if (loc is not null && loc.UAT == comuna.UAT) { adresa.Siruta = loc.Id; adresa.Intravilan = true; }
        }
        // Street fields are copied from the parser as they are; only the street type is mapped to
        // the nomenclature.
        adresa.StreetType = CanonicTipArtera(comp.GetValueOrDefault(Chei.TipArtera));
        adresa.StreetName = comp.GetValueOrDefault(Chei.Artera);
        adresa.PostalNumber = comp.GetValueOrDefault(Chei.NumarPostal);
        adresa.Block = comp.GetValueOrDefault(Chei.Bloc);
        adresa.Entry = comp.GetValueOrDefault(Chei.Scara);
        adresa.Floor = comp.GetValueOrDefault(Chei.Etaj);
        adresa.ApNo = comp.GetValueOrDefault(Chei.Apartament);
        // Same postal-code rule as CodPostal, but without producing a field or a state.
        adresa.Zipcode = adresa.Siruta is null ? null : adresa.Sirsup == adresa.Siruta ? CodPostalAcelasiCod : _n.CoduriPostale.GetValueOrDefault(adresa.Siruta);
        return adresa;
    }

    /// <summary>Formele cunoscute ale tipurilor de arteră.</summary>
    private static readonly Dictionary<string, string[]> FormeArtera = new(StringComparer.Ordinal)
    {
        ["artera"] = ["artera", "art"],
        ["arter"] = ["arter", "arterã"],
        ["alee"] = ["alee", "aleeacces", "aleepompieri"],
        ["aleea"] = ["aleea"],
        ["bulevard"] = ["bulevard", "bulevardul", "bl", "blvd"],
        ["cale"] = ["cale", "calea"],
        ["calea"] = ["calea"],
        ["intrare"] = ["intrare", "intr"],
        ["piata"] = ["piasta", "piata", "p", "pta"],
        ["piateta"] = ["piateta"],
        ["platou"] = ["platou", "platoul"],
        ["sos"] = ["sos", "soseaua", "sosea"],
    };

    /// <summary>
    /// Same preselection rule as the other overload, for the parser's candidate type; a null list
    /// counts as empty.
    /// </summary>
    internal static VelviLin.CitireActe.ModA.Adrese.CandidatSiruta? PreselectaCandidat(IReadOnlyList<VelviLin.CitireActe.ModA.Adrese.CandidatSiruta>? lista)
    {
        var candidati = (lista ?? Array.Empty<VelviLin.CitireActe.ModA.Adrese.CandidatSiruta>()).OrderByDescending(c => c.Scor).ToList();
        return candidati.Count == 0 ? null : candidati[0].Scor >= PragPreselectare && candidati[0].Scor - (candidati.Count > 1 ? candidati[1].Scor : 0.0) >= MarjaPreselectare ? candidati[0] : null;
    }

    /// <summary>
    /// Finds the listed person for an act, by CNP first and then by card series and number. The
    /// flag tells whether the match came from the CNP, which later decides whether the card fields
    /// are reconciled.
    /// </summary>
    private (Person? Persoana, bool DupaCnp) GasestePersoanaLista(Person persoana)
    {
        if (_persoane is null) return (null, false);
        var cnp = Compacteaza(persoana.IdCode);
        // Only a valid CNP is searched: the dictionary key is tried first, then every physical
        // person whose compacted CNP matches.
        if (MA.Validare.Cnp.EsteValid(cnp))
        {
            var dupaCnp = _persoane.TryGetValue(cnp, out var gasit) && gasit.IsPhysical ? gasit : _persoane.Values.FirstOrDefault(x => x.IsPhysical && Compacteaza(x.IdCode) == cnp);
            if (dupaCnp is not null) return (dupaCnp, true);
        }
        // Without a card number there is nothing left to match on.
        if (string.IsNullOrWhiteSpace(persoana.IdCardNumber)) return (null, false);
        var serie = Compacteaza(persoana.IdCardSerialNo);
        var numar = Compacteaza(persoana.IdCardNumber);
        // A card match requires equal compacted number and series among physical persons; when the
        // series is empty, the normalised card type must match too. Exactly one candidate is
        // required; none or several give no match.
        return (_persoane.Values.Where(p => p.IsPhysical && Compacteaza(p.IdCardNumber) == numar && Compacteaza(p.IdCardSerialNo) == serie).Distinct()
            .Where(p => serie.Length > 0 || Normalizare(p.IdCardType) == Normalizare(persoana.IdCardType)).ToList() is [var candidat]
            ? candidat : null, false);
    }

    /// <summary>
    /// Reconciles the fields of a scanned act with the matched listed person, writing accepted list
    /// values into the Person and its Address through setters. Set handles names, CNP, citizenship
    /// and address, while SetDocument handles the card fields, where a confident reading is kept
    /// over the list.
    /// </summary>
    private void ReconciliazaPersoanaLista(Person p, Person lista, Dictionary<string, CampVerificare> campuri, bool dupaCnp)
    {
        var adresa = p.Address;
        var adresaLista = lista.Address ?? new Address();
        var temei = dupaCnp ? "potrivirea cu CNP" : "potrivirea cu nr. buletin";
        // The UAT field is missing when no face had a domicile, so this tells whether an address
        // was read at all.
        var daDomiciliu = campuri[Chei.Uat].Stare != StareCamp.Lipsa;
        // Without a read domicile, the person's address is rebuilt from the list's address, and
        // the address fields are relabelled further down.
        if (!daDomiciliu) p.Address = adresa = new Address(adresaLista);
        // Identity counts as confirmed when the non-empty normalised last name or first name
        // equals the listed one.
        var identitateConfirmata = Normalizare(p.LastName) is { Length: > 0 } nsc && nsc == Normalizare(lista.LastName)
            || Normalizare(p.FirstName) is { Length: > 0 } psc && psc == Normalizare(lista.FirstName);
        // Captured before Set can move the CNP field from Neconcordanta to Reconciliat.
        var stareCnp = campuri[Chei.Cnp].Stare;
        void Set(string cheie, string? dinLista, Action<string> pune, Func<string, string?>? denumire = null)
        {
            if (string.IsNullOrWhiteSpace(dinLista)) return;
            var c = campuri[cheie];
            // For UAT, locality and street type, the comparison uses the codes held in the
            // Address, not the display name in the field; a locality counts only when intravilan.
            var curent = cheie == Chei.Uat ? adresa.Sirsup
                : cheie == Chei.Localitate ? adresa.Intravilan ? adresa.Siruta : null
                : cheie == Chei.TipArtera ? adresa.StreetType
                : c.Valoare;
            // For codes, the field shows the name looked up from the code, while the code itself
            // goes to the Address.
            var val = denumire?.Invoke(dinLista) ?? dinLista;
            // With no current value, the list value is taken and counts as reconciled, except that
            // a missing field stays missing.
            if (curent is null)
            {
                pune(dinLista);
                campuri[cheie] = c with { Valoare = val, ValoareLista = val, Sursa = SursaValoareOcr.PersoaneLista,
                    Stare = c.Stare == StareCamp.Lipsa ? StareCamp.Lipsa : StareCamp.Reconciliat };
                return;
            }
            if (Normalizare(curent) == Normalizare(dinLista))
            {
                // When the values are equal after Normalizare, the list spelling replaces the
                // reading only if it carries more diacritic letters and is not a code.
                var preferaLista = denumire is null && PunctajeLexicale(dinLista) > PunctajeLexicale(curent);
                if (preferaLista) pune(dinLista);
                // An earlier disagreement is resolved by the list, and its reasons are replaced
                // with the concordance message.
                campuri[cheie] = c with { Valoare = preferaLista ? dinLista : c.Valoare, ValoareLista = val,
                    Stare = c.Stare == StareCamp.Neconcordanta ? StareCamp.Reconciliat : c.Stare,
                    Motive = c.Stare == StareCamp.Neconcordanta
                        ? [$"{Nomenclatoare.TextConcordantaFisa}{temei}{Nomenclatoare.TextArataLista}"] : c.Motive };
                return;
            }
            // When the values differ, the list wins, the reading is kept in ValoareCitita, and the
            // field is flagged.
            pune(dinLista);
            campuri[cheie] = c with { Valoare = val, ValoareLista = val, ValoareCitita = c.Valoare,
                Sursa = SursaValoareOcr.PersoaneLista, Stare = StareCamp.Neconcordanta,
                Motive = [.. c.Motive, $"valoare diferită de lista de persoane, după {temei}{Nomenclatoare.TextArataLista}"] };
        }

        void SetDocument(string cheie, string? dinLista, Action<string> pune)
        {
            // Card fields that no face read stay missing, even if the list has them.
            if (string.IsNullOrWhiteSpace(dinLista) || campuri[cheie].Stare == StareCamp.Lipsa) return;
            var c = campuri[cheie];
            // An unread card field is filled from the list but still flagged.
            if (c.Valoare is null)
            {
                pune(dinLista);
                campuri[cheie] = c with { Valoare = dinLista, ValoareLista = dinLista, Sursa = SursaValoareOcr.PersoaneLista,
                    Stare = StareCamp.Neconcordanta, Motive = [.. c.Motive, "valoare preluată din lista de persoane"] };
                return;
            }
            // Values are compared after Compacteaza; equal values confirm the reading.
            if (Compacteaza(c.Valoare) == Compacteaza(dinLista))
            {
                campuri[cheie] = c with { ValoareLista = dinLista,
                    Stare = c.Stare == StareCamp.Neconcordanta ? StareCamp.Reconciliat : c.Stare,
                    Motive = c.Stare == StareCamp.Neconcordanta ? ["valoare confirmată de lista de persoane"] : c.Motive };
                return;
            }
            // A confident reading that differs from the list is kept and flagged, not overwritten.
            if (c.Stare is StareCamp.Ok or StareCamp.Reconciliat)
            {
                campuri[cheie] = c with { ValoareLista = dinLista, Stare = StareCamp.Neconcordanta,
                    Motive = [.. c.Motive, "valoarea citită diferă de lista de persoane"] };
                return;
            }
            // A weak reading that differs from the list is replaced by the list value and flagged.
            pune(dinLista);
            campuri[cheie] = c with { Valoare = dinLista, ValoareLista = dinLista, ValoareCitita = c.Valoare,
                Sursa = SursaValoareOcr.PersoaneLista, Stare = StareCamp.Neconcordanta,
                Motive = [.. c.Motive, "valoare înlocuită din lista de persoane"] };
        }

        // Names, CNP and citizenship are reconciled for either kind of match.
        Set(Chei.Nume, lista.LastName, s => p.LastName = s);
        Set(Chei.Prenume, lista.FirstName, s => p.FirstName = s);
        Set(Chei.Cnp, lista.IdCode, s => p.IdCode = s);
        Set(Chei.Cetatenie, lista.CitizenshipCountry, s => p.CitizenshipCountry = s);
        if (dupaCnp)
        {
            // If the CNP was already disputed and neither name agrees, the CNP stays
            // Neconcordanta: any concordance message that Set added is removed and
            // TextPacientScanat is added.
            if (stareCnp == StareCamp.Neconcordanta && !identitateConfirmata)
                campuri[Chei.Cnp] = campuri[Chei.Cnp] with { Stare = StareCamp.Neconcordanta,
                    Motive = [.. campuri[Chei.Cnp].Motive.Where(m => !m.StartsWith(Nomenclatoare.TextConcordantaFisa, StringComparison.Ordinal)), Nomenclatoare.TextPacientScanat] };
            // Card fields are reconciled only after a CNP match; a card-number match already
            // agreed on series and number.
            SetDocument(Chei.Serie, lista.IdCardSerialNo, s => p.IdCardSerialNo = s);
            SetDocument(Chei.Numar, lista.IdCardNumber, s => p.IdCardNumber = s);
            SetDocument(Chei.TipAct, lista.IdCardType, s => p.IdCardType = s);
        }
        // With no read domicile, the address already comes from the list, so each address field is
        // only relabelled and the method ends.
        if (!daDomiciliu) { foreach (var cheie in Chei.Adresa) campuri[cheie] = campuri[cheie] with { Sursa = SursaValoareOcr.PersoaneLista, Stare = StareCamp.Reconciliat }; return; }
        // UAT and locality are compared as codes and shown by name.
        Set(Chei.Uat, adresaLista.Sirsup, s => adresa.Sirsup = s, NumeComuna);
        // A listed locality that is not intravilan is treated as absent; the setter keeps
        // Intravilan in step with Siruta.
        Set(Chei.Localitate, adresaLista.Intravilan ? adresaLista.Siruta : null, s => { adresa.Siruta = s; adresa.Intravilan = s is not null; }, NumeLocalitate);
        Set(Chei.TipArtera, adresaLista.StreetType, s => adresa.StreetType = s);
        Set(Chei.Artera, adresaLista.StreetName, s => adresa.StreetName = s);
        Set(Chei.NumarPostal, adresaLista.PostalNumber, s => adresa.PostalNumber = s);
        Set(Chei.Bloc, adresaLista.Block, s => adresa.Block = s);
        Set(Chei.Scara, adresaLista.Entry, s => adresa.Entry = s);
        Set(Chei.Etaj, adresaLista.Floor, s => adresa.Floor = s);
        Set(Chei.Apartament, adresaLista.ApNo, s => adresa.ApNo = s);
        // The postal code is recomputed only when the locality came from the list; if the lookup
        // finds no code, the list's own postal code is kept in the Address.
        if (campuri[Chei.Localitate].Sursa == SursaValoareOcr.PersoaneLista)
        {
            campuri[Chei.CodPostal] = CodPostal(adresa, campuri[Chei.Localitate].Stare) with { Sursa = SursaValoareOcr.PersoaneLista };
            adresa.Zipcode = campuri[Chei.CodPostal].Valoare ?? adresaLista.Zipcode;
        }
    }

    /// <summary>
    /// Code-to-name lookups used by Set for display; an unknown code gives null, so Set shows the
    /// code itself.
    /// </summary>
    private string? NumeComuna(string cod) => _n.Comune.GetValueOrDefault(cod)?.Nume;

    private string? NumeLocalitate(string cod) => _n.Localitati.GetValueOrDefault(cod)?.Nume;

    // ── Normalizare și potriviri ─────────────────────────────────────────────

    private static string Normalizare(string? s)
    {
        // Blank input returns Nomenclatoare.TextVid. Otherwise the text is upper-cased with the
        // configured culture, decomposed so that diacritics become separate marks, stripped of
        // those marks, and its whitespace runs collapsed to one space; for example, '  Ștefan
        // cel  Mare ' becomes 'STEFAN CEL MARE'.
        if (string.IsNullOrWhiteSpace(s)) return Nomenclatoare.TextVid;
        var normal = s.Trim().ToUpper(CultureInfo.GetCultureInfo(Nomenclatoare.CulturaInvariantului)).Normalize(NormalizationForm.FormD);
        StringBuilder sb = new(normal.Length);
        var ultimSpatiu = false;
        foreach (var ch in normal)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue; // diacritice
            if (char.IsWhiteSpace(ch)) { ultimSpatiu = true; continue; }
            // A space is written only between two non-space characters, so leading and trailing
            // whitespace never appears in the result.
            if (ultimSpatiu && sb.Length > 0) sb.Append(' ');
            ultimSpatiu = false;
            sb.Append(ch);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Normalizare, with every occurrence of Nomenclatoare.TextSemnalulBitotezi replaced by the
    /// normalised blank value; used where identifiers such as CNP, series and card number are
    /// compared.
    /// </summary>
    private static string Compacteaza(string? s) => Normalizare(s).Replace(Nomenclatoare.TextSemnalulBitotezi, Normalizare(null));
    /// <summary>
    /// Counts the characters listed in Nomenclatoare.LitereDiacritice; Set uses it to prefer the
    /// more accented of two equal spellings.
    /// </summary>
    private static int PunctajeLexicale(string f) => f.Count(ch => Nomenclatoare.LitereDiacritice.Contains(ch));

    /// <summary>
    /// Keeps only the letters and digits of the normalised text, so punctuation and spaces do not
    /// affect street-type matching.
    /// </summary>
    private static string Forma(string f) => new(Normalizare(f).Where(char.IsLetterOrDigit).ToArray());
}
