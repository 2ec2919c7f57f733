/*
 * Validates a CGXml editor document by running rule sets against a copy of it and turning the rule
 * engine's simulated messages and auto-fix changes into Problema entries tied to editor entities
 * and fields. A caller gathers rule sets with SeturiPentru and builds the copy with Pregateste.
 * Pregateste also returns a reference-keyed map from copy objects to view-model entities, and
 * Ruleaza needs that map to route results back. Address changes are grouped per address object and
 * summarized into one readable suggestion through SugestieFixAdresa and its name-resolution
 * helpers. ProblemeDeFormat collects field format errors on its own, and Distribuie pushes any
 * list of problems onto fields, entities and the document before notifying it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentManager;
using DxfClasses;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;
using RuleEngine;
using PresetManager;
using static DocumentManager.PresetManager;
using static DxfClasses.Address.Grupuri;

namespace VelviLin.Core.CgxmlEditor.Validare;

/// <summary>
/// Orchestratorul motorului de validare CGXml: preia copia documentului și seturile de
/// reguli, le dă motorului <see cref="SimulareReguli"/> pe o sursă in-memory, iar produce
/// o listă de <see cref="Problema"/> atașate entităților editorului.
/// </summary>
public static class ValidatorCgxml
{
    public const string NumeSetEditor = "validareCgxml";
    public const string NumeSetValidare = "Validare CGXml";

    /// <summary>Sursa problemei de format: se raportează instantaneu, pe text.</summary>
    public const string SursaFormat = "Format";

    /// <summary>Sursa problemei de ansamblu: se produce doar la salvarea documentului.</summary>
    public const string SursaSalvare = "La salvare";

    private const string PrefixAdresa = "Adresă › ";

    /// <summary>
    /// Built once and shared; FormateazaGrup reads capture groups 1 and 2 of a successful match to
    /// phrase a person's group label.
    /// </summary>
    private static readonly Regex _grupPersoana = new(
        Sir.EtichetaPersoanaRegex,
        RegexOptions.CultureInvariant);

    // ===================== Seturile de reguli =====================

    /// <summary>Regulile editorului, dacă sunt încărcate.</summary>
    public static XDocument? ReguliEditor
    {
        get
        {
            // The editor rule document is returned only when the store holds it under the editor
            // name and it has a root element; a stored null or rootless document yields null.
            return RuleDocsStore.Instance.ruleDocs.TryGetValue(Sir.NumeEditor, out var d)
                && d?.Root != null ? d : null;
        }
    }

    /// <summary>
    /// Setul editorului plus — dacă e cerut și e configurat — setul unui sector.
    /// </summary>
    public static IReadOnlyList<SetValidare> SeturiPentru(bool dinSector)
    {
        var rezultat = new List<SetValidare>();
        // The editor set is added first and flagged as not belonging to a sector; Ruleaza uses
        // that flag to decide whether any non-sector rules exist.
        if (ReguliEditor is { } eds)
            rezultat.Add(new SetValidare(NumeSetValidare, eds, false));

        // Unless sector sets are requested and a district path is configured, the result holds
        // only the editor set, or nothing at all.
        if (!dinSector || string.IsNullOrWhiteSpace(ConfigLoader.Config.districtPath))
            return rezultat;

        // I/O, access and invalid-operation failures while listing sector sets are swallowed, so
        // the caller still receives the editor set already added; any other exception propagates.
        try
        {
            // Every stored rule document except the editor's, and except null entries, is offered
            // as a source for the district listing; keys come from a dictionary, so ToDictionary
            // meets no duplicates.
            var surse = RuleDocsStore.Instance.ruleDocs
                .Where(kv => kv.Key != Sir.NumeEditor && kv.Value != null)
                .ToDictionary(kv => kv.Key, kv => kv.Value!);
            // Planned sector sets are appended in the order Plan returns them and are flagged as
            // belonging to the sector.
            foreach (var set in SeturiReguli.Plan(SeturiReguli.Listeaza(ConfigLoader.Config.districtPath, surse, false)))
                rezultat.Add(new SetValidare(set.Nume, set.Continut, true));
        }
        catch (Exception e) when (e is System.IO.IOException or UnauthorizedAccessException
                                       or InvalidOperationException) { }
        return rezultat;
    }

    // ===================== Pregătire și rulare =====================

    /// <summary>Copia documentului + harta entitate VM↔DxfClasses, în notiunile RuleEngine.</summary>
    public static (CGXmlDoc copie, Dictionary<object, EntitateVM> harta) Pregateste(DocumentCgxmlVM document)
    {
        // Reference equality keeps two copy objects that compare equal under their own Equals from
        // sharing one entity. The map is passed to ConstruiesteCopie and returned with the copy.
        var harta = new Dictionary<object, EntitateVM>(ReferenceEqualityComparer.Instance);
        var doc = document.ConstruiesteCopie(harta);
        return (doc, harta);
    }

    /// <summary>
    /// Rulează seturile pe copie; mesajele de ieșire devin <see cref="Problema"/>, iar schimbările
    /// auto-fix devin <see cref="Problema"/>-uri Informare, cu sugestie de fix.
    /// </summary>
    public static RezultatValidare Ruleaza(
        CGXmlDoc copie,
        IReadOnlyDictionary<object, EntitateVM> harta,
        DocumentCgxmlVM document,
        IReadOnlyList<SetValidare> seturi)
    {
        var cronometru = Stopwatch.StartNew();
        var rezultat = new RezultatValidare();

        // True when at least one sector set is present; it enables warning application during the
        // simulation and turns on the auto-fix report below.
        var avertismente = seturi.Any(s => s.AlSectorului);
        // When no non-sector set exists, a document-level warning is added. With an empty list the
        // text ends in "."; with only sector sets it gains the extra sentence.
        if (!seturi.Any(s => !s.AlSectorului))
            rezultat.Probleme.Add(new Problema(NivelProblema.Avertisment,
                "Nu există seturi de reguli pentru validare; se aplică validarea structurală (XSD)" +
                (avertismente ? ". Sectorul nu are reguli." : "."),
                NumeSetValidare, null, null));

        RezultatSimulare simul;
        // The using scope keeps warning application active only for the simulation call, and it is
        // disposed before results are processed.
        using (RuleHelpers.AplicareAvertismente(avertismente))
            simul = SimulareReguli.Ruleaza(copie, seturi.Select(s => (s.Nume, s.Reguli)), false);

        var vizate = new HashSet<(NivelProblema Nivel, string Text, EntitateVM? Entitate, Camp? Camp)>();
        foreach (var mesaj in simul.Mesaje)
        {
            // The message context is looked up by reference; a null or unmapped context leaves the
            // entity null.
            EntitateVM? entitate =
                mesaj.Context != null && harta.TryGetValue(mesaj.Context, out var evmCtx) ? evmCtx : null;

            // When the message source element has a name attribute, the field is searched in the
            // entity or, without one, in the document, and a found field replaces the entity with
            // its owner.
            var urmaCamp = mesaj.Sursa?.Attribute(Sir.Nume)?.Value;
            Camp? targetCamp = urmaCamp is null ? null : (entitate ?? document).GasesteCamp(urmaCamp);
            if (targetCamp is not null) entitate = targetCamp.Entitate;

            // Problems on the document itself are stored with a null entity so that Distribuie
            // routes them to the document-level list.
            if (ReferenceEquals(entitate, document)) entitate = null;
            var nivel = Problema.DinSeveritate(mesaj.Severitate);
            // Duplicates are dropped on level, text, entity and field; the set named by the first
            // such message is the one kept.
            if (!vizate.Add((nivel, mesaj.Text, entitate, targetCamp))) continue;
            rezultat.Probleme.Add(new Problema(nivel, mesaj.Text, mesaj.Set, entitate, targetCamp));
        }

        if (avertismente)
        {
            // Address changes are grouped per Address instance by reference, so each address
            // yields one combined suggestion rather than one line per change.
            var grupuri = simul.Schimbari
                .Where(s => s.Obiect is Address)
                .GroupBy(s => s.Obiect, ReferenceEqualityComparer.Instance)
                .ToDictionary(g => g.Key, g => g.ToList(), ReferenceEqualityComparer.Instance!);

            foreach (var schimbare in simul.Schimbari)
            {
                if (schimbare.Obiect is Address adresa)
                {
                    // Removing the group makes the first change of an address emit the suggestion;
                    // later changes of the same address find no group and are skipped.
                    if (!grupuri.Remove(adresa, out var grupul))
                        continue;
                    // The entity is set only when the mapped entry is an AdresaVM; otherwise the
                    // suggestion has no entity and no field.
                    var adresaVm = harta.TryGetValue(adresa, out var e) ? e as AdresaVM : null;
                    rezultat.Probleme.Add(new Problema(
                        NivelProblema.Informare,
                        SugestieFixAdresa(grupul, adresa, document.Nomenclatoare),
                        "Auto-corectare",
                        adresaVm,
                        GasesteCampEditabilConsacrat(adresaVm, grupul)));
                    continue;
                }
                // Attribute additions and removals get their own wording; every other change is
                // shown as group, field, then before → after.
                var text = schimbare.Tip switch
                {
                    TipSchimbare.Adaugat when schimbare.Camp == Calea.AdaugaAtribut =>
                        $"Adăugat {schimbare.Grup} (valoare: {schimbare.Dupa})",
                    TipSchimbare.Eliminat when schimbare.Camp == Calea.EliminaAtribut =>
                        $"Eliminat {schimbare.Grup} (valoare: {schimbare.Inainte})",
                    _ => $"{schimbare.Grup}, {schimbare.Camp}: {schimbare.Inainte} → {schimbare.Dupa}"
                };
                rezultat.Probleme.Add(new Problema(NivelProblema.Informare, text,
                    "Auto-corectare", null, null));
            }

            foreach (var nota in simul.Note)
                rezultat.Probleme.Add(new Problema(NivelProblema.Informare, nota, "Auto-corectare", null, null));
        }

        rezultat.Durata = cronometru.Elapsed;
        return rezultat;
    }

    // ===================== Sugestie de fix =====================

    internal static string SugestieFixAdresa(
        IReadOnlyList<SchimbareSimulare> schimbari,
        Address adresa,
        InstantaneuNomenclatoare nom)
    {
        // The first sirsup change and the first siruta change are picked out by member; all
        // remaining changes are phrased generically below.
        var sirsupSchimbat = schimbari.FirstOrDefault(s => s.Membru == LocalitateSirsupActiv);
        var sirutaSchimbat = schimbari.FirstOrDefault(s => s.Membru == LocalitateSirutaActiv);
        // When sirsup did not change, the address's current sirsup serves as both the before and
        // after values for resolving siruta names.
        var sirsupInainte = sirsupSchimbat != null ? sirsupSchimbat.Inainte : adresa.Sirsup;
        var sirsupDupa = sirsupSchimbat != null ? sirsupSchimbat.Dupa : adresa.Sirsup;

        var parti = new List<string>();
        if (sirsupSchimbat != null)
            parti.Add($"localitatea silvică {NumeSir(sirsupSchimbat.Inainte, nom)}" +
                      $" → {NumeSir(sirsupSchimbat.Dupa, nom)}");
        if (sirutaSchimbat != null)
        {
            var (inainte, rezolvatInainte) = NumeLocalitate(sirutaSchimbat.Inainte, sirsupInainte, nom);
            var (dupa, rezolvatDupa) = NumeLocalitate(sirutaSchimbat.Dupa, sirsupDupa, nom);
            // The localitate line is left out only when both siruta values resolved to a UAT and
            // sirsup also changed.
            if (!(rezolvatInainte && rezolvatDupa && sirsupSchimbat != null))
                parti.Add($"localitatea {inainte} → {dupa}");
        }

        parti.AddRange(schimbari
            .Where(s => s != sirsupSchimbat && s != sirutaSchimbat)
            .Select(s =>
            {
                // The act-attribute prefix is stripped from the field path, so the label is the
                // bare attribute name.
                var atribut = s.Camp.StartsWith(Calea.GrupAtributAct, StringComparison.Ordinal)
                    ? s.Camp[Calea.GrupAtributAct.Length..]
                    : s.Camp;
                // The water change reads "nu mai are apă" only when the new value equals ValFalse;
                // any other new value reads "are apă".
                return s.Membru switch
                {
                    _ when s.Membru == ValCodPostal => $"cod poștal {Frumos(s.Inainte)}" +
                             $" → {Frumos(s.Dupa)}",
                    _ when s.Membru == ValApa => s.Dupa == ValFalse ? "nu mai are apă" : "are apă",
                    _ => $"{atribut.ToLowerInvariant()}: {s.Inainte} → {s.Dupa}"
                };
            }));

        // The raw sirsup and siruta codes are repeated in a second sentence, with blanks shown as
        // the placeholder.
        var nearadaptate = new List<string>();
        if (sirsupSchimbat != null)
            nearadaptate.Add($"localitatea silvică {Frumos(sirsupSchimbat.Inainte)}" +
                              $" → {Frumos(sirsupSchimbat.Dupa)}");
        if (sirutaSchimbat != null)
            nearadaptate.Add($"cod siruta {Frumos(sirutaSchimbat.Inainte)}" +
                              $" → {Frumos(sirutaSchimbat.Dupa)}");

        // The label comes from the first change's group, so the list must be non-empty; each group
        // built in Ruleaza holds at least one change.
        var motiv = FormateazaGrup(schimbari[0].Grup);
        return $"Adresa {motiv}: {string.Join(", ", parti)}." +
               (nearadaptate.Count > 0 ? $" Numeric adaptat: {string.Join(", ", nearadaptate)}." : "");
    }

    private static string FormateazaGrup(string grup)
    {
        // An empty group gives "(fără grup)", a regex match gives "persoanei" followed by group 2
        // and group 1, and any other group is quoted.
        if (grup == string.Empty)
            return "(fără grup)";
        var potrivire = _grupPersoana.Match(grup);
        if (!potrivire.Success)
            return "„" + grup + "”";
        return "persoanei " + potrivire.Groups[2].Value + ", " + potrivire.Groups[1].Value;
    }

    private static string Frumos(string valoare)
        => string.IsNullOrWhiteSpace(valoare) ? Sir.AdresaFaraTrunchi : valoare.Trim();

    /// <summary>
    /// A blank code gives the placeholder, an unknown UAT gives the unknown-code prefix plus the
    /// trimmed code, and a known one gives its name.
    /// </summary>
    private static string NumeSir(string sirsup, InstantaneuNomenclatoare nom)
        => string.IsNullOrWhiteSpace(sirsup)
            ? Sir.AdresaFaraTrunchi
            : nom.Uat(sirsup)?.Nume ?? (Sir.AdresaCodNecunoscutFs + sirsup.Trim());

    private static (string Nume, bool Rezolvat) NumeLocalitate(
        string valoare,
        string sirsupAsociat,
        InstantaneuNomenclatoare nom)
    {
        // Resolution tries a localitate by the trimmed code first, then the associated UAT if its
        // siruta or sirsup equals the code ignoring case, then a UAT by the code itself. Rezolvat
        // is true only for a UAT match.
        if (string.IsNullOrWhiteSpace(valoare))
            return (Sir.AdresaFaraTrunchi, false);
        valoare = valoare.Trim();
        if (nom.Localitate(valoare) is { } localitate)
            return (localitate.Nume, false);
        var uat = nom.Uat(sirsupAsociat);
        var uatGasit = uat != null
            && (string.Equals(uat.Siruta, valoare, StringComparison.OrdinalIgnoreCase)
                || string.Equals(uat.Sirsup, valoare, StringComparison.OrdinalIgnoreCase))
            ? uat
            : nom.Uat(valoare);
        if (uatGasit == null)
            return (Sir.AdresaCodNecunoscutFs + valoare, false);
        return ("UAT „" + uatGasit.Nume + "”", true);
    }

    /// <summary>Câmpul adresei cel mai probabil de editat pentru schimbările propuse.</summary>
    private static Camp? GasesteCampEditabilConsacrat(AdresaVM? adresa, IReadOnlyList<SchimbareSimulare> schimbari)
    {
        // Priority is a sirsup change, then siruta, then postal code; with none of them no field
        // is chosen, and the problem stays on the address entity.
        if (adresa == null)
            return null;
        var campuriSchimbate = schimbari.Select(s => s.Membru).ToHashSet();
        if (campuriSchimbate.Contains(LocalitateSirsupActiv))
            return adresa.Uat;
        if (campuriSchimbate.Contains(LocalitateSirutaActiv))
            return adresa.Localitate;
        if (campuriSchimbate.Contains(ValCodPostal))
            return adresa.CodPostal;
        return null;
    }

    // ===================== Format (instantaneu) =====================

    /// <summary>Per-câmp formatul este şi aşa verificat imediat, instantaneu, de CampText şi CampData prin ProblemaFormat.</summary>
    public static List<Problema> ProblemeDeFormat(DocumentCgxmlVM document)
    {
        // Only CampText and CampData fields report format messages here, and each one becomes an
        // Eroare with the Format source.
        var rezultat = new List<Problema>();
        foreach (EntitateVM entitate in document.CuDescendentii())
        foreach (Camp camp in entitate.Campuri)
        {
            var mesaj = camp switch
            {
                CampText ct => ct.ProblemaFormat,
                CampData cd => cd.ProblemaFormat,
                _ => null
            };
            if (mesaj != null)
                rezultat.Add(new Problema(NivelProblema.Eroare, mesaj,
                    SursaFormat, entitate, camp));
        }

        return rezultat;
    }

    // ===================== Distribuire =====================

    /// <summary>
    /// Împarte problemele pe câmpuri și pe entități și notifică elementele grafice.
    /// </summary>
    public static void Distribuie(DocumentCgxmlVM document, IReadOnlyList<Problema> probleme)
    {
        // A problem with a field goes to that field. One with an entity but no field goes to the
        // entity. One with neither goes to the document.
        var peCamp = probleme.Where(p => p.Camp != null)
            .GroupBy(p => p.Camp!)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<Problema>)g.ToList());
        var peEntitate = probleme.Where(p => p.Camp == null && p.Entitate != null)
            .GroupBy(p => p.Entitate!)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<Problema>)g.ToList());
        var peDocument = probleme.Where(p => p.Camp == null && p.Entitate == null).ToList();

        // Every field and every entity receives a list, empty when it has no problems, and the
        // document itself always receives the document-level list.
        foreach (var entitate in document.CuDescendentii())
        {
            foreach (var camp in entitate.Campuri)
                camp.Actualizeaza(peCamp.TryGetValue(camp, out var listaCamp) ? listaCamp : []);
            entitate.SeteazaProblemeProprii(ReferenceEquals(entitate, document) ? peDocument
                : peEntitate.TryGetValue(entitate, out var lista) ? lista : []);
        }
        // Notification happens once, after all fields and entities have been updated.
        document.NotificaProbleme();
    }
}
