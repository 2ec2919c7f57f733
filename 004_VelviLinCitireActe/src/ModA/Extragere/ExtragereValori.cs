using System.Globalization;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;
using ValidareCamp = VelviLin.CitireActe.Contracte.ModA.Validare;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Din textul atribuit elementelor, valorile canonice ale câmpurilor: despărțirea după șablon
/// (datele ISO), motivele atribuirii, comparația cu MRZ-ul, derivatele, CNP-ul, regulile actului
/// (forme și date) și adresele.
/// </summary>
public static class ExtragereValori
{
    public const string RegulaMrz = "mrz~zona_vizuala";
    public const string RegulaCifraCnp = "cnp.cifra_control";
    public const string RegulaCnpData = "cnp~data_nasterii";
    public const string RegulaCnpSex = "cnp~sex";

    /// <param name="dif">Indicii elementelor în care varianta aleasă diferă de cea de pe locul doi.</param>
    /// <param name="liniiMrz">Liniile MRZ citite pe fața aceasta, dacă sunt.</param>
    /// <param name="scorVizual">Încrederea decodării forțate a unui text pe rândul câmpului.</param>
    public static Dictionary<string, CampCitit> Extrage(DefinitieTipAct tip, VariantaTipAct varianta,
        RezultatAtribuire atribuire, HashSet<int> dif, IReadOnlyList<string>? liniiMrz, DateOnly? azi,
        ICatalogUat? nomenclator, Func<string, string, double?> scorVizual)
    {
        var campuri = new Dictionary<string, CampCitit>();
        foreach (var (idx, atribuit) in atribuire.Campuri.OrderBy(kv => kv.Key))
        {
            var e = atribuit.Element;
            if (e.Tip != TipElement.Valoare || e.SablonDescompus is not { } sablon) continue;
            var motive = atribuit.Motive.ToList();
            if (dif.Contains(idx)) motive.Add("VARIANTA_AMBIGUA");
            var text = atribuit.Text;
            var incredere = atribuit.Incredere;

            if (atribuit.Linii.Count == 0 || text.Trim().Length == 0)
            {
                // Nimic citit: câmpurile apar doar dacă atribuirea a dat un motiv.
                if (motive.Count > 0)
                    foreach (var camp in e.Campuri)
                        campuri.TryAdd(camp, new CampCitit(camp, null!, 0, text, motive));
                continue;
            }

            var (valori, esuate) = sablon.DesparteTolerant(text, azi);
            foreach (var camp in e.Campuri)
            {
                if (campuri.TryGetValue(camp, out var existent) && existent.Valoare is not null) continue;
                var motiveCamp = new List<string>(motive);
                string? valoare = valori?.GetValueOrDefault(camp);
                // Textul nu se desparte după șablon (sau data nu e o dată): valoarea rămâne necitită.
                if (valori is null || esuate.Contains(camp)) motiveCamp.Add("FORMAT_INVALID");
                AdresaCitita? adresa = null;
                if (e.Adresa is { } asezare && valoare is not null)
                {
                    adresa = ParserAdresa.Parseaza(valoare, asezare, nomenclator);
                    motiveCamp.AddRange(adresa.Motive);
                }
                campuri[camp] = new CampCitit(camp, valoare!, incredere, text, motiveCamp.Distinct().ToList(), [], adresa);
            }
        }

        if (varianta.Mrz is { } def && liniiMrz is { Count: > 0 } && def.Fata == atribuire.Fata)
            ComparaMrz(campuri, liniiMrz, def, azi, RegulaMrz, "MRZ_DISCORDANT", scorVizual);
        Deriva(tip, campuri);
        VerificaCnp(campuri, azi);
        AplicaReguli(tip, campuri, azi);
        return campuri;
    }

    /// <summary>
    /// Compară câmpurile cu zona MRZ dată: fiecare câmp comparabil primește validarea
    /// <paramref name="regula"/> (Trecut/Picat), iar la nepotrivire motivul <paramref name="codMotiv"/>.
    /// Câmpurile MRZ cu cifra de control greșită nu se compară. Cu <paramref name="scorVizual"/>,
    /// o valoare tipărită la fel ca în MRZ se înlocuiește cu cea din MRZ când rândul o citește mai bine.
    /// </summary>
    public static void ComparaMrz(Dictionary<string, CampCitit> campuri, IReadOnlyList<string> mrz,
        DefinitieMrz def, DateOnly? azi, string regula, string codMotiv,
        Func<string, string, double?>? scorVizual = null)
    {
        if (Mrz.Parseaza(mrz) is not { } m) return;
        var cnpMrz = MrzRomania.Cnp(m, def.DateOptionale);
        string? serie = null, numar = null, numarDocument = null;
        if (def.NumarDocument == NumarDocumentMrz.SerieNumar && m.NumarDocument.Valoare.Length > 2)
            (serie, numar) = (m.NumarDocument.Valoare[..2], m.NumarDocument.Valoare[2..]);
        else if (def.NumarDocument == NumarDocumentMrz.NouaCartePf)
            numarDocument = m.NumarDocument.Valoare;
        string? Data(CampMrz c, bool nastere) =>
            Mrz.Data(c.Valoare, nastere, azi)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        // (câmp, cifra de control a câmpului MRZ, valoarea din MRZ tipărită ca pe act sau null, acordul)
        var comparatii = new (string Camp, bool? Cifra, string? FormaMrz, Func<string, bool?> Acord)[]
        {
            ("nume", true, null, v => m.Nume.Length == 0 ? null : Litere(v) == m.Nume),
            ("prenume", true, null, v => m.Prenume.Length == 0 ? null : Litere(v) == m.Prenume),
            ("data_nasterii", m.DataNasterii.CifraCorecta, null, v => Data(m.DataNasterii, true) is { } d ? d == v : null),
            ("data_expirarii", m.DataExpirarii.CifraCorecta, null, v => Data(m.DataExpirarii, false) is { } d ? d == v : null),
            ("sex", true, null, v => m.Sex is { } s ? v == s.ToString() : null),
            ("cnp", m.DateOptionale1.CifraCorecta, cnpMrz.Complet, cnpMrz.Concorda),
            ("serie", m.NumarDocument.CifraCorecta, serie, v => serie is null ? null : v == serie),
            ("numar", m.NumarDocument.CifraCorecta, numar, v => numar is null ? null : v == numar),
            ("numar_document", m.NumarDocument.CifraCorecta, numarDocument, v => numarDocument is null ? null : v == numarDocument),
        };
        foreach (var (camp, cifra, formaMrz, acord) in comparatii)
        {
            if (cifra == false || campuri.GetValueOrDefault(camp) is not { Valoare: { } valoare } c) continue;
            if (acord(valoare) is not { } potrivit) continue;
            if (!potrivit && formaMrz is not null && scorVizual?.Invoke(camp, formaMrz) is { } scorMrz
                && scorMrz > (scorVizual(camp, valoare) ?? c.Incredere))
            {
                c = c with { Valoare = formaMrz, Incredere = scorMrz };
                potrivit = true;
            }
            campuri[camp] = c with
            {
                Validari = [.. c.Validari ?? [], new ValidareCamp(regula, potrivit ? RezultatValidare.Trecut : RezultatValidare.Picat)],
                Motive = potrivit ? c.Motive : [.. c.Motive.Append(codMotiv).Distinct()],
            };
        }
    }

    /// <summary>Numele în forma MRZ: majuscule fără diacritice, despărțite de un spațiu.</summary>
    private static string Litere(string nume) => MrzRomania.Nume(nume, "", nume.Length + 2).TrimEnd('<').Replace('<', ' ');

    /// <summary>Câmpurile derivate ale tipului, doar unde nu s-au citit: din CNP, data nașterii și sexul.</summary>
    private static void Deriva(DefinitieTipAct tip, Dictionary<string, CampCitit> campuri)
    {
        if (campuri.GetValueOrDefault("cnp") is not { Valoare: { } cnp } sursa || Cnp.Analizeaza(cnp) is not { EsteValid: true } a)
            return;
        foreach (var (camp, din) in tip.Derivate)
        {
            if (din != SursaDerivata.Cnp || campuri.GetValueOrDefault(camp)?.Valoare is not null) continue;
            string? valoare = camp switch
            {
                "data_nasterii" => a.DataNasterii?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "sex" => a.Sex?.ToString(),
                _ => null,
            };
            if (valoare is not null)
                campuri[camp] = new CampCitit(camp, valoare, sursa.Incredere, null!, [], Derivat: "cnp");
        }
    }

    /// <summary>Cifra de control a CNP-ului și concordanța lui cu data nașterii și sexul citite.</summary>
    private static void VerificaCnp(Dictionary<string, CampCitit> campuri, DateOnly? azi)
    {
        if (campuri.GetValueOrDefault("cnp") is not { Valoare: { } cnp } c) return;
        var a = Cnp.Analizeaza(cnp, azi);
        if (a.Problema is ProblemaCnp.Format or ProblemaCnp.PrimaCifra or ProblemaCnp.DataNasterii or ProblemaCnp.Judet)
        {
            campuri["cnp"] = Adauga(c, null, "FORMAT_INVALID");
            return;
        }
        campuri["cnp"] = Adauga(c, new ValidareCamp(RegulaCifraCnp, a.EsteValid ? RezultatValidare.Trecut : RezultatValidare.Picat),
            a.EsteValid ? null : "CNP_CIFRA_CONTROL");

        void Concorda(string camp, string regula, string? dinCnp, string cod)
        {
            if (dinCnp is null || campuri.GetValueOrDefault(camp) is not { Valoare: { } v, Derivat: null } cc) return;
            var ok = v == dinCnp;
            campuri[camp] = Adauga(cc, new ValidareCamp(regula, ok ? RezultatValidare.Trecut : RezultatValidare.Picat), ok ? null : cod);
            if (!ok) campuri["cnp"] = Adauga(campuri["cnp"], null, cod);
        }
        Concorda("data_nasterii", RegulaCnpData, a.DataNasterii?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "CNP_DISCORDANT_DATA_NASTERII");
        Concorda("sex", RegulaCnpSex, a.Sex?.ToString(), "CNP_DISCORDANT_SEX");
    }

    /// <summary>Regulile tipului (forme, ordinea datelor, valabilitatea), pe valorile canonice.
    /// Fără data curentă nu se judecă datele din viitor.</summary>
    private static void AplicaReguli(DefinitieTipAct tip, Dictionary<string, CampCitit> campuri, DateOnly? azi)
    {
        var valori = campuri.Values.Where(c => c.Valoare is not null && c.Adresa is null)
            .ToDictionary(c => c.Camp, c => c.Valoare);
        foreach (var r in ReguliAct.Verifica(tip, valori, azi ?? DateOnly.MaxValue))
        {
            var cod = r.Rezultat != RezultatValidare.Eroare ? null
                : r.Regula == ReguliAct.Format ? "FORMAT_INVALID" : "DATE_INCOERENTE";
            foreach (var camp in r.Campuri)
                if (campuri.GetValueOrDefault(camp) is { } c)
                    campuri[camp] = Adauga(c, new ValidareCamp(r.Regula, r.Rezultat), cod);
        }
    }

    private static CampCitit Adauga(CampCitit c, ValidareCamp? validare, string? motiv) => c with
    {
        Validari = validare is null ? c.Validari : [.. c.Validari ?? [], validare],
        Motive = motiv is null ? c.Motive : [.. c.Motive.Append(motiv).Distinct()],
    };
}
