using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Extragere;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;
using System.Text.Json.Nodes;

namespace VelviLin.CitireActe.Motor;

/// <summary>Componeaza documentul: per camp un obiect cu stare determinista
/// (calibrator + prag pe camp + cifra de control a MRZ-ului), decupajul,
/// orientarea, MRZ-ul.</summary>
public sealed class ConstructorDocument
{
    public const string ClasificatorAltceva = "altceva";


    private static readonly string[] NumeCampuri =
        [.. CampuriActe.Toate];

    // Motivele de citire, anulate cand valoarea e dovedita de cifrele de control.
    private static readonly HashSet<string> MotiveCitire =
    [
        "CALITATE_INSUFICIENTA", "INCREDERE_SUB_PRAG", "DEZACORD_MOTOARE",
        "ANCORE_PUTINE", "ATRIBUIRE_AMBIGUA",
        "RAND_COMUN", "RANDURI_SUPRAPUSE",
        "VARIANTA_AMBIGUA", "RAND_DEPASESTE_REGIUNEA",
        "POZITIE_NEASTEPTATA", "RANDURI_DISTANTATE",
        "TEXT_NECITIT",
    ];

    private readonly Politici _politici;
    private readonly ICalibratorIncredere _calibrator;
    private readonly string _motorRecunoastere;

    public ConstructorDocument(Politici politici, ICalibratorIncredere calibrator,
                          string motorRecunoastere)
        => (_politici, _calibrator, _motorRecunoastere) =
           (politici, calibrator, motorRecunoastere);

    /// <summary>Construieste documentul unui act citit. Fara tip cunoscut (sau
    /// clasificat „altceva”), documentul iese respins, fara campuri.</summary>
    public Contracte.ModA.DocumentIdentitate Construieste(string id, ActCitit act,
        DefinitieTipAct? tip, GeometrieAct geometrie, Contracte.ModA.Calitate calitate,
        string cheieDecupaj)
    {
        var poligon = geometrie.Colturi.ToList();
        var clasificare = new Contracte.ModA.Clasificare(
            act.Tip ?? ClasificatorAltceva, Math.Round(act.IncredereClasa, 4));

        // Tip necunoscut: documentul iese respins, fara campuri.
        if (tip == null || act.Tip == ClasificatorAltceva)
        {
            return new Contracte.ModA.DocumentIdentitate
            {
                Id = id, Pagina = geometrie.Pagina, Poligon = poligon,
                Tip = clasificare,
                Fata = new Contracte.ModA.Clasificare(act.Fata ?? "necunoscut", 0),
                Respins = true, OrientareGrade = act.OrientareGrade,
                InclinareGrade = Inclinare(poligon), Calitate = calitate,
                Campuri = new CampuriDocument(), Decupaj = cheieDecupaj,
            };
        }

        // Uses the lower of the policy minimum and 0.15; for example, a policy of 0.30 still flags
        // only scores under 0.15.
        var calitateSlaba = calitate.Scor <
            Math.Min(_politici.Abtinere.CalitateMinima, PragCalitateMotiv);

        var regiuni = Regiuni(act, geometrie);

        // Campurile tiparite ca valori proprii ale fetei apar si cand n-au
        // fost citite (ca lipsa).
        var campuriTiparite = tip.Variante[act.Varianta].Fete[act.Fata].Elemente
            .Where(e => e is { Tip: TipElement.Valoare, Grup: null })
            .SelectMany(e => e!.Campuri).ToHashSet();

        var campuri = new Dictionary<string, Contracte.ModA.Camp>();

        // Câmpurile adresei, alcătuite mai jos din secțiuni, nu ca masa plată.
        var adrese = new Dictionary<string, Contracte.ModA.Adresa>();

        // Valorile confirmate de MRZ si de cealalta fata, cu cifrele de control
        // valide, sunt dovedite: motivele de citire cad, increderea urca la
        // IncredereDovada, iar confirmarea se jurnalizeaza ca validare
        // (dovada_cifre_control).
        var dovedite = Dovedite(act.Campuri);

        foreach (var nume in NumeCampuri)
        {
            var c = act.Campuri.GetValueOrDefault(nume);
            // Fields printed as standalone values on this face are emitted as Lipsa even when
            // unread; others that were not read are left out entirely.
            if (c == null && !campuriTiparite.Contains(nume))
                continue;
            bool dovedit = dovedite.Contains(nume);
            var camp = Camp(nume, c, calitateSlaba,
                           regiuni.GetValueOrDefault(nume) ?? [], cheieDecupaj,
                           act.Varianta, dovedit);
            if (CampuriActe.Adrese.Contains(nume))
                adrese[nume] = Adresa(camp, c);
            else
                campuri[nume] = camp;
        }

        // Constantele tipului: ModA nu le vede in imagine; apar acceptate, fara
        // regiune, doar pe fata principala si doar pentru campurile lipsa.
        foreach (var (nume, valoare) in tip.Constante)
        {
            // Constants never overwrite a read or missing field already present, and they appear
            // only on the front face or the data page.
            bool straina = campuri.ContainsKey(nume) ||
                           act.Fata is not ("fata" or "pagina_date");
            if (straina) continue;
            campuri[nume] = new Contracte.ModA.Camp
            {
                Valoare = valoare, Stare = StareCamp.Acceptat, Incredere = 1,
                Surse = new List<SursaCamp>
                {
                    new("constanta-tip", null, 1),
                },
            };
        }

        var document = new Contracte.ModA.DocumentIdentitate
        {
            Id = id,
            Pagina = geometrie.Pagina,
            Poligon = poligon,
            Tip = clasificare,
            Varianta = new Contracte.ModA.Clasificare(act.Varianta, Math.Round(act.IncredereClasa, 4)),
            Fata = new Contracte.ModA.Clasificare(act.Fata, Math.Round(act.IncredereClasa, 4)),
            Respins = false,
            OrientareGrade = act.OrientareGrade,
            InclinareGrade = Inclinare(poligon),
            Calitate = calitate,
            Campuri = Document(campuri, adrese),
            Decupaj = cheieDecupaj,
        };

        var zonaBruta = act.Mrz;
        // The zone is exposed only when the variant declares one, but the mrz.cifra_control
        // validation below is emitted for any MRZ that parses.
        if (zonaBruta != null && tip.Variante[act.Varianta].Mrz != null)
            document = document with { Mrz = ZonaMrz(zonaBruta) };

        var mrz = act.Mrz is { } zona ? VelviLin.CitireActe.ModA.Validare.Mrz.Parseaza(zona) : null;
        document = document with { Validari = mrz == null
            ? []
            : [new Contracte.ModA.Validare("mrz.cifra_control",
                mrz.EsteValid ? RezultatValidare.Trecut : RezultatValidare.Picat)] };
        return document;
    }

    /// <summary>Campurile confirmate de doua canale independente (MRZ si
    /// cealalta fata), fara nicio validare picata pe aceste reguli. CNP-ul
    /// cere in plus cifra proprie valida si coerenta cu data nasterii dovedita;
    /// sexul cere CNP-ul dovedit si coerenta cu el.</summary>
    internal static HashSet<string> Dovedite(IReadOnlyDictionary<string, CampCitit> c)
    {
        bool Trecut(string camp, string[] reguli)
        {
            var v = c.GetValueOrDefault(camp);
            // A derived value is never counted as a confirmation, even if its validations pass. At
            // least one of the given rules must pass and none of them may fail.
            return v is { Valoare: not null, Derivat: null } &&
                   v.Validari?.Any(x => reguli.Contains(x.Regula) &&
                                        x.Rezultat == RezultatValidare.Trecut) == true &&
                   v.Validari.All(x => !reguli.Contains(x.Regula) ||
                                       x.Rezultat != RezultatValidare.Picat);
        }
        var d = new HashSet<string>();
        // Datele citite si in MRZ, si in zona vizuala (sau pe cealalta fata).
        foreach (var data in new[] { "data_nasterii", "data_expirarii", "serie", "numar", "numar_document" })
            if (Trecut(data, ReguliMrz)) d.Add(data);
        // CNP-ul: confirmat de MRZ, cu cifra de control proprie valida si
        // coerent cu data nasterii dovedita.
        if (Trecut("cnp", ReguliMrz) &&
            Trecut("cnp", new[] { "cnp.cifra_control" }) &&
            d.Contains("data_nasterii") &&
            Trecut("data_nasterii", new[] { "cnp~data_nasterii" }))
            d.Add("cnp");
        // Sexul: numai dupa CNP-ul dovedit, confirmat de MRZ si coerent cu CNP-ul.
        if (d.Contains("cnp") && Trecut("sex", ReguliMrz) &&
            Trecut("sex", new[] { "cnp~sex" }))
            d.Add("sex");
        return d;
    }

    private Contracte.ModA.Camp Camp(string nume, CampCitit? c, bool calitateSlaba,
                IReadOnlyList<Contracte.ModA.Regiune> regiuni, string decupaj, string varianta,
                bool dovedit = false)
    {
        if (c == null)
            return new Contracte.ModA.Camp
            {
                Valoare = null, Stare = StareCamp.Lipsa, Incredere = 0,
                Regiuni = regiuni, Decupaj = decupaj,
            };

        var motive = c.Motive.ToList();
        // The quality reason is added before the proof filter, so a proven value also loses it.
        if (calitateSlaba) motive.Add("CALITATE_INSUFICIENTA");
        // Removes only the reading reasons; any reason outside MotiveCitire survives proof and
        // still blocks Acceptat.
        if (dovedit) motive.RemoveAll(m => MotiveCitire.Contains(m));
        var incredere = c.Valoare == null
            ? 0 : Math.Clamp(_calibrator.Calibreaza(nume, c), 0, 1);
        var validari = c.Validari;
        // Confirmarea MRZ ↔ zona vizuala (sau fata ↔ verso) strange
        // incertitudinea ramasa.
        var dovedita = validari?.Any(v =>
            v.Regula is "mrz~zona_vizuala" or "fata~verso" &&
            v.Rezultat == RezultatValidare.Trecut) == true;
        if (dovedita && c.Valoare != null)
            incredere = 1 - (1 - incredere) * 0.01;

        // An explicit engine disagreement wins even over a cross-channel confirmation. An unknown
        // agreement stays null, and then no acord_motoare validation is emitted.
        var acord = c.AcordMotoare == false
            ? false
            : dovedita || c.AcordMotoare == true ? true : (bool?)null;

        // Applied after the cross-channel boost and before rounding, so a proven value is never
        // reported below 0.9999, even when the calibrator was pessimistic.
        if (dovedit) incredere = Math.Max(incredere, IncredereDovada);
        // Rounding happens before the threshold comparison, so a value that differs only past the
        // fifth decimal is judged by its rounded form.
        incredere = Math.Round(incredere, 5);

        // Pragul pe camp: al calibratorului; altfel, pentru campurile de forma
        // inchisa sau confirmate de MRZ, al politicilor; altfel campul nu se
        // accepta automat.
        double prag = _calibrator.Prag(nume)
            ?? (FormaInchisa.Contains(nume) || dovedita
                ? _politici.Prag(nume) : double.PositiveInfinity);
        StareCamp stare;
        // A missing value counts as Nerezolvat rather than Lipsa whenever any reason remains,
        // including CALITATE_INSUFICIENTA added above.
        if (c.Valoare == null)
            stare = motive.Count > 0 ? StareCamp.Nerezolvat : StareCamp.Lipsa;
        else if (motive.Count == 0 && incredere >= prag)
            stare = StareCamp.Acceptat;
        else
        {
            // Sub prag deși nu s-a declanșat nici un motiv nominal: pragul
            // devine el insusi motivul.
            if (motive.Count == 0) motive.Add("INCREDERE_SUB_PRAG");
            stare = StareCamp.DeVerificat;
        }

        return new Contracte.ModA.Camp
        {
            Valoare = c.Valoare,
            ValoareBruta = c.TextBrut,
            Stare = stare,
            Motive = CoduriMotive.Motive(motive),
            Incredere = incredere,
            // textul brut al motorului, apoi recitirile, apoi derivarea
            Surse = c.TextBrut != null
                ? new[] { new SursaCamp(_motorRecunoastere, c.TextBrut,
                      Math.Round(c.Incredere, 5)) }
                    // recitirile individuale, etichetate distinct
                    .Concat(c.Recitiri?.Select(r =>
                    {
                        var (motiv, text, incr) = r;
                        return new SursaCamp(_motorRecunoastere, text, Math.Round(incr, 5),
                            $"recitire:{motiv}");
                    }) ?? System.Linq.Enumerable.Empty<SursaCamp>())
                    .Concat(c.Derivat != null
                        ? new[] { new SursaCamp($"derivat-{c.Derivat}", c.Valoare, Math.Round(c.Incredere, 5)) }
                        : System.Linq.Enumerable.Empty<SursaCamp>())
                    .ToArray()
                : [new SursaCamp("derivat-cnp", null, Math.Round(c.Incredere, 5))],
            AcordMotoare = acord,
            Validari = acord.HasValue
                ? (c.Validari ?? []).Concat([new Contracte.ModA.Validare(
                        "acord_motoare",
                        acord.Value ? RezultatValidare.Trecut : RezultatValidare.Picat)])
                    .Concat(dovedit
                        ? new[] { new Contracte.ModA.Validare(
                            "dovada_cifre_control", RezultatValidare.Trecut) }
                        : System.Linq.Enumerable.Empty<Contracte.ModA.Validare>())
                    .ToArray()
                : c.Validari ?? [],
            Regiuni = regiuni,
            Decupaj = decupaj,
        };
    }

    /// <summary>Reasambleaza adresa emisa de ModA (linii de text + componente)
    /// in obiectul semantic al documentului: cate un camp per componenta
    /// (judet/uat/sector/localitate/artera/...) si candidatii SIRUTA.</summary>
    private static Contracte.ModA.Adresa Adresa(Contracte.ModA.Camp camp,
        CampCitit? citit)
    {
        var componente = citit?.Adresa?.Componente ?? new Dictionary<string, string>();
        var siruta = citit?.Adresa?.Siruta;

        // Each non-empty line of the address value becomes a copy of the field that keeps its
        // state and confidence, with the raw value and validations removed.
        var liniiText = (camp.Valoare ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(l => camp with { Valoare = l, ValoareBruta = null, Validari = [] })
            .ToList();

        // Componenta adresei: rezolvata in SIRUTA, isi pierde incertitudinea
        // daca singurul motiv al adresei era ca e incompleta.
        Contracte.ModA.Camp? Componenta(string nume, bool rezolvat = false)
        {
            var v = componente.GetValueOrDefault(nume);
            if (v == null) return null;
            var copie = camp with { Valoare = v, ValoareBruta = null,
                Validari = [], Regiuni = [] };
            // A component resolved in SIRUTA drops its uncertainty only when every reason of the
            // address is AdresaIncompleta. An address with no reasons also qualifies, leaving its
            // state unchanged.
            bool doarIncompleta = rezolvat &&
                camp.Motive.All(m => m.Cod == CodMotiv.AdresaIncompleta);
            return copie with
            {
                Stare = doarIncompleta && camp.Stare == StareCamp.DeVerificat
                    ? StareCamp.Acceptat
                    : camp.Stare,
                Motive = doarIncompleta ? [] : camp.Motive,
            };
        }

        return new Contracte.ModA.Adresa
        {
            Stare = camp.Stare,
            Motive = camp.Motive.Count > 0 ? camp.Motive : null,
            LiniiText = liniiText,
            Componente = new ComponenteAdresa
            {
                Judet = Componenta("judet", siruta?.Judet != null),
                TipUat = Componenta("tip_uat"),
                Uat = Componenta("uat", siruta?.Uat != null),
                Sector = Componenta("sector"),
                TipLocalitate = Componenta("tip_localitate"),
                Localitate = Componenta("localitate", siruta?.Localitate != null),
                TipArtera = Componenta("tip_artera"),
                Artera = Componenta("artera"),
                Numar = Componenta("numar"),
                Bloc = Componenta("bloc"),
                Scara = Componenta("scara"),
                Etaj = Componenta("etaj"),
                Apartament = Componenta("apartament"),
            },
            Siruta = siruta == null ? null : new CandidatiSiruta
            {
                Uat = siruta.Uat is { } uat
                    ? [new CandidatSiruta(uat.Siruta, uat.Nume, 1.0, uat.Id)]
                    : siruta.CandidatiUat.Select(x => new CandidatSiruta(x.Siruta, x.Nume, x.Scor, x.Id)).ToList(),
                Localitate = siruta.Localitate is { } localitate
                    ? [new CandidatSiruta(localitate.Siruta, localitate.Nume, 1.0, localitate.Id)]
                    : siruta.CandidatiLocalitate.Select(x => new CandidatSiruta(x.Siruta, x.Nume, x.Scor, x.Id)).ToList(),
                UatRezolvat = siruta.Uat != null,
                LocalitateRezolvata = siruta.Localitate != null,
            },
        };
    }

    /// <summary>Masa campurilor documentului: campurile simple din `c`,
    /// adresele din `a`.</summary>
    private static Contracte.ModA.CampuriDocument Document(
        Dictionary<string, Contracte.ModA.Camp> c,
        Dictionary<string, Contracte.ModA.Adresa> a)
    {
        Contracte.ModA.Camp? CampSimplu(string nume) => c.GetValueOrDefault(nume);

        return new Contracte.ModA.CampuriDocument
        {
            Nume = CampSimplu("nume"),
            Prenume = CampSimplu("prenume"),
            NumeAnterior = CampSimplu("nume_anterior"),
            Cnp = CampSimplu("cnp"),
            Sex = CampSimplu("sex"),
            DataNasterii = CampSimplu("data_nasterii"),
            LocNastere = CampSimplu("loc_nastere"),
            Cetatenie = CampSimplu("cetatenie"),
            Serie = CampSimplu("serie"),
            Numar = CampSimplu("numar"),
            NumarDocument = CampSimplu("numar_document"),
            TaraEmitenta = CampSimplu("tara_emitenta"),
            EmisDe = CampSimplu("emis_de"),
            DataEmiterii = CampSimplu("data_emiterii"),
            DataExpirarii = CampSimplu("data_expirarii"),
            PrenumeTata = CampSimplu("prenume_tata"),
            PrenumeMama = CampSimplu("prenume_mama"),
            Domiciliu = a.GetValueOrDefault("domiciliu"),
            Resedinta = a.GetValueOrDefault("resedinta"),
            ValabilitateResedinta = CampSimplu("valabilitate_resedinta"),
        };
    }

    /// <summary>Zona MRZ cu starea data de cifrele de control; null daca
    /// liniile nu se pot parsa.</summary>
    private static Contracte.ModA.ZonaMrz ZonaMrz(IReadOnlyList<string> linii)
    {
        var m = VelviLin.CitireActe.ModA.Validare.Mrz.Parseaza(linii);
        // The caller assigns this result directly, so an unparsable zone leaves document.Mrz null.
        if (m == null)
            return null!;

        var cifre = new Dictionary<string, bool>();
        // Check digits the parser could not determine (null) are left out of the dictionary
        // instead of being reported as false.
        void Adauga(string nume, bool? corecta) { if (corecta.HasValue) cifre[nume] = corecta.Value; }
        Adauga("numar_document",  m.NumarDocument.CifraCorecta);
        Adauga("data_nasterii",   m.DataNasterii.CifraCorecta);
        Adauga("data_expirarii",  m.DataExpirarii.CifraCorecta);
        Adauga("date_optionale",  m.DateOptionale1.CifraCorecta);
        Adauga("compusa",         m.ControlCompus);

        var stare  = m.EsteValid ? StareCamp.Acceptat : StareCamp.Nerezolvat;
        Contracte.ModA.Motiv[] motive = m.EsteValid
            ? []
            : [CoduriMotive.Motiv("MRZ_CIFRA_CONTROL")];

        Contracte.ModA.Camp Linie(string l) => new()
        {
            Valoare = l, Stare = stare, Motive = motive,
            Incredere = m.EsteValid == true ? 1 : 0,
        };

        return new Contracte.ModA.ZonaMrz
        {
            Format = m.Format switch
            {
                FormatMrz.TD1 => FormatZonaMrz.Td1,
                FormatMrz.TD2 => FormatZonaMrz.Td2,
                _             => FormatZonaMrz.Td3,
            },
            Linii = [.. linii.Select(Linie)],
            CifreControl = cifre,
            Valid = m.EsteValid,
        };
    }

    /// <summary>Regiunile fiecarui camp atribuit, aduse in coordonatele
    /// paginii originale.</summary>
    private static Dictionary<string, IReadOnlyList<Contracte.ModA.Regiune>> Regiuni(
        ActCitit act, Motor.GeometrieAct g)
    {
        var rez = new Dictionary<string, IReadOnlyList<Contracte.ModA.Regiune>>();
        if (act.Atribuire is not { } at)
            return rez;

        foreach (var f in at.Campuri.Values)
        {
            var regiuni = f.Linii.SelectMany(l => l.Poligoane)
                .Select(p => new Contracte.ModA.Regiune(g.Pagina,
                    p.Select(q => PePagina(q, act.OrientareGrade, g)).ToList(),
                    RolRegiune.Valoare))
                .ToList();
            // Every field name of one element shares the same region list; a later element naming
            // the same field replaces the earlier one.
            foreach (var n in f.Element.Campuri)
                rez[n] = regiuni;
        }
        return rez;
    }

    // Sub acest scor de calitate (sau sub pragul politicilor, daca e mai mic)
    // campurile primesc motivul CALITATE_INSUFICIENTA.
    public const double PragCalitateMotiv = 0.15;

    // Valoare dovedită de două canale fizice independente (MRZ pe verso + redare
    // pe față): increderea ei minima.
    public const double IncredereDovada = 0.9999;

    private static readonly HashSet<string> FormaInchisa =
    [
        "cnp", "serie", "numar", "numar_document", "data_nasterii",
        "data_expirarii", "data_emiterii", "sex", "valabilitate_resedinta",
    ];

    // Regulile care confirma o valoare prin MRZ sau prin cealalta fata.
    private static readonly string[] ReguliMrz = ["mrz~zona_vizuala", "fata~verso"];

    public static VelviLin.CitireActe.Contracte.Punct PePagina(VelviLin.CitireActe.Contracte.Punct p,
                                        int orientare, Motor.GeometrieAct g)
    {
        int a = g.LatimeDecupaj, b = g.InaltimeDecupaj; // dimensiunea decupajului
        // Normalises any integer angle, negative or above 360, into 0..359 before undoing the
        // reader's rotation; for example orientare = 90 gives or = 270, and orientare = -90 gives
        // 90. Values other than 90, 180 or 270 leave the point unrotated.
        int or = ((360 - orientare) % 360 + 360) % 360;
        // Undoes the rotation inside the crop using its width a and height b; for example with a =
        // 100, b = 60 and or = 180, the point (10, 5) maps to (90, 55). Only after that is the
        // page inverse applied.
        var p1 = or switch
        {
            90  => new VelviLin.CitireActe.Contracte.Punct(p.Y, b - p.X),
            180 => new VelviLin.CitireActe.Contracte.Punct(a - p.X, b - p.Y),
            270 => new VelviLin.CitireActe.Contracte.Punct(a - p.Y, p.X),
            _   => p,
        };
        var p0 = g.Inversa.Aplica(p1);
        return new VelviLin.CitireActe.Contracte.Punct(Math.Round(p0.X, 1), Math.Round(p0.Y, 1));
    }

    private static double Inclinare(IReadOnlyList<VelviLin.CitireActe.Contracte.Punct> p) =>
        p.Count >= 2 ? Math.Round(Math.Atan2(p[1].Y - p[0].Y, p[1].X - p[0].X) * 180 / Math.PI, 2) : 0.0;
}
