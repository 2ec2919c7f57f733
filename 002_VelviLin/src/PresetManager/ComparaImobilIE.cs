/*
 * Compares two CGXmlDoc snapshots and fills a ComparatieImportIE. The first argument, acum, is
 * treated as the document side. The second, dupa, is treated as the IE side. The land gets one
 * section. Buildings are matched by id, parcels by position, and registrations by a similarity
 * search. Registrations are paired in three passes with looser and looser keys, each pass taking
 * the highest-scoring free pairs first. Leftovers become added or removed entries, and the save
 * effects in EfecteSalvare add ignored entries and extra notes. Field differences can be tagged
 * with explanations from GreseliComparatie. Shared normalisation helpers turn text, names and
 * dates into keys, so spacing, case, diacritics and date format do not break matches.
 */
using System.Globalization;
using System.Text;
using ConfigLoader;
using DocumentManager;
using DxfClasses;

namespace PresetManager;

/// <summary>
/// Holds no mutable state: the only fields are lookup tables, built once by the static
/// initialisers.
/// </summary>
public static class ComparaImobilIE
{
    /// <summary>
    /// Parcel field names passed to GreseliComparatie.Explicatie for each parcel pair in
    /// ComparaParcele.
    /// </summary>
    private static readonly string[] CampuriParcela =
    {
        baa.cal.Cu(), baa.cal.bs(), baa.cal.Cv(), baa.cal.Ct(),
        baa.cal.Cr(), baa.cal.Cs(), baa.cal.bw(), baa.cal.Cq()
    };

    /// <summary>
    /// Maps each registration field label to the Registration field names and the Deed field names
    /// that GreseliComparatie is asked about. The keys are exactly the 13 labels CampuriInscriere
    /// yields. Only the first four, the deed fields, have a non-empty Act list.
    /// </summary>
    private static readonly Dictionary<string, (string[] Inscriere, string[] Act)> CampuriModelInscriere = new()
    {
        [baa.cal.cy()] = (new[] { baa.cal.gZ() }, new[] { baa.cal.cY() }),
        [baa.cal.cw()] = (new[] { baa.cal.gz() }, new[] { baa.cal.cW() }),
        [baa.cal.HA()] = (new[] { baa.cal.Ha() }, new[] { baa.cal.cX() }),
        [baa.cal.cz()] = (new[] { baa.cal.HB() }, new[] { baa.cal.cZ() }),
        [baa.cal.Hb()] = (new[] { baa.cal.cH() }, Array.Empty<string>()),
        [baa.cal.co()] = (new[] { baa.cal.cO() }, Array.Empty<string>()),
        [baa.cal.ck()] = (new[] { baa.cal.cK(), baa.cal.cI() }, Array.Empty<string>()),
        [baa.cal.cj()] = (new[] { baa.cal.cJ() }, Array.Empty<string>()),
        [baa.cal.cm()] = (new[] { baa.cal.cM(), baa.cal.cL() }, Array.Empty<string>()),
        [baa.cal.HC()] = (new[] { baa.cal.cG() }, Array.Empty<string>()),
        [baa.cal.gN()] = (new[] { baa.cal.cR() }, Array.Empty<string>()),
        [baa.cal.cn()] = (new[] { baa.cal.cN() }, Array.Empty<string>()),
        [baa.cal.Hc()] = (new[] { baa.cal.cU() }, Array.Empty<string>())
    };

    /// <summary>
    /// The four deed labels. AdaugaPersoanele and InscrieriFaraModif skip these fields, because the
    /// deed is already shown through DescriereAct.
    /// </summary>
    private static readonly HashSet<string> CampuriAct = new()
    {
        baa.cal.cy(), baa.cal.cw(), baa.cal.HA(), baa.cal.cz()
    };

    /// <summary>
    /// Compara replaces rezultat.Teren and rezultat.Parcele but appends to Cladiri and Inscrieri,
    /// so a second call on the same result adds buildings and registrations again. The land of acum
    /// is read without a null check, so acum.land must be set.
    /// </summary>
    public static void Compara(CGXmlDoc acum, CGXmlDoc dupa, ComparatieImportIE rezultat,
        EfecteSalvare? salvare = null, GreseliComparatie? greseli = null)
    {
        salvare ??= new EfecteSalvare();
        greseli ??= GreseliComparatie.Niciuna;
        rezultat.Teren = ComparaTeren(acum, dupa, greseli);
        rezultat.Cladiri.AddRange(ComparaCladiri(acum, dupa, greseli));
        rezultat.Parcele = ComparaParcele(acum.parcels ?? [], dupa.parcels ?? [], greseli);
        rezultat.Inscrieri.AddRange(ComparaInscrieri(acum, dupa, salvare, greseli));
    }

    // Explicatia se adauga doar la campul cu eticheta data, daca acesta exista in sectiune.
    private static void AdaugaGreseliSectiune(SectiuneComparata sectiune, string eticheta,
        GreseliComparatie greseli, object cgxml, object ie, params string[] campuri)
    {
        // Only the first field with this label is marked.
        CampComparat? camp = sectiune.Campuri.FirstOrDefault(c => c.Camp == eticheta);
        if (camp != null)
        {
            string? explicatie = greseli.Explicatie(cgxml, ie, campuri);
            if (explicatie != null)
                camp.MarcheazaGresealaIe(explicatie);
        }
    }

    /// <summary>
    /// The area row is built with context: true and has no entry in the error loop below, so it
    /// never gets an explanation.
    /// </summary>
    private static SectiuneComparata ComparaTeren(CGXmlDoc acum, CGXmlDoc dupa, GreseliComparatie greseli)
    {
        SectiuneComparata rezultat = new(baa.cal.bl());
        rezultat.Campuri.AddRange(
        [
            new CampComparat(baa.cal.gc(), FormatAria(acum.land.Area),
                FormatAria(dupa.land.Area), context: true),
            new CampComparat(baa.cal.gD(), FormatAria(acum.land.legalArea), FormatAria(dupa.land.legalArea)),
            new CampComparat(baa.cal.bQ(), acum.land.paperCadNo, dupa.land.paperCadNo),
            new CampComparat(baa.cal.bR(), acum.land.paperLbNo, dupa.land.paperLbNo),
            new CampComparat(baa.cal.bS(), acum.land.TopoNo, dupa.land.TopoNo),
            new CampComparat(baa.cal.l(), acum.land.notes, dupa.land.notes)
        ]);
        // Pairs each section label with the model field name that GreseliComparatie knows. Each
        // label is checked twice: once on the whole documents with a prefixed field name, and once
        // on the land objects with the bare name.
        foreach ((string eticheta, string camp) in new[]
                 {
                     (baa.cal.gD(), baa.cal.bZ()),
                     (baa.cal.bQ(), baa.cal.bp()),
                     (baa.cal.bR(), baa.cal.bq()),
                     (baa.cal.bS(), baa.cal.br()),
                     (baa.cal.l(), baa.cal.bw())
                 })
        {
            AdaugaGreseliSectiune(rezultat, eticheta, greseli, acum, dupa, baa.cal.gd() + camp);
            AdaugaGreseliSectiune(rezultat, eticheta, greseli, acum.land, dupa.land, camp);
        }

        return rezultat;
    }

    /// <summary>
    /// Yields sections lazily, ordered by the building number on the first side. A building is
    /// reported only when the second document has one with the same buildingId. If several share
    /// that id, the first is used. Buildings found only on the second side never appear.
    /// </summary>
    private static IEnumerable<SectiuneComparata> ComparaCladiri(CGXmlDoc acum, CGXmlDoc dupa, GreseliComparatie greseli)
    {
        foreach (Building cladire in (acum.buildings ?? []).OrderBy(c => c.buildNo))
        {
            Building? ieCladire = dupa.buildings?.FirstOrDefault(c => c.buildingId == cladire.buildingId);
            if (ieCladire == null)
                continue;

            // The subtitle uses the area from the first side only.
            SectiuneComparata sectiune = new(baa.cal.fN() + cladire.buildNo)
            {
                Subtitlu = $"{cladire.Area}{baa.cal.avY()}"
            };
            sectiune.Campuri.AddRange(new[]
            {
                new CampComparat(baa.cal.cb(), FormatDaNu(cladire.isLegal), FormatDaNu(ieCladire.isLegal)),
                new CampComparat(baa.cal.gD(), FormatAria(cladire.legalArea), FormatAria(ieCladire.legalArea)),
                new CampComparat(baa.cal.Cy(),
                    EtichetaCod(DataLoader.Instance.BuildDest, cladire.buildingDestination),
                    EtichetaCod(DataLoader.Instance.BuildDest, ieCladire.buildingDestination)),
                new CampComparat(baa.cal.Cz(), cladire.levelsNo.ToString(CultureInfo.InvariantCulture), ieCladire.levelsNo.ToString(CultureInfo.InvariantCulture)),
                new CampComparat(baa.cal.l(), cladire.notes, ieCladire.notes),
                new CampComparat(baa.cal.bQ(), cladire.paperCadNo, ieCladire.paperCadNo),
                new CampComparat(baa.cal.bR(), cladire.paperLbNo, ieCladire.paperLbNo),
                new CampComparat(baa.cal.bS(), cladire.TopoNo, ieCladire.TopoNo),
                new CampComparat(baa.cal.bP(), cladire.e2Identifier, ieCladire.e2Identifier)
            });

            // Every field added above has an entry here, so any of them can carry an explanation.
            foreach ((string eticheta, string camp) in new[]
                     {
                         (baa.cal.cb(), baa.cal.cB()),
                         (baa.cal.gD(), baa.cal.bZ()),
                         (baa.cal.Cy(), baa.cal.CY()),
                         (baa.cal.Cz(), baa.cal.CZ()),
                         (baa.cal.l(), baa.cal.bw()),
                         (baa.cal.bQ(), baa.cal.bp()),
                         (baa.cal.bR(), baa.cal.bq()),
                         (baa.cal.bS(), baa.cal.br()),
                         (baa.cal.bP(), baa.cal.bo())
                     })
            {
                AdaugaGreseliSectiune(sectiune, eticheta, greseli, cladire, ieCladire, camp);
            }

            yield return sectiune;
        }
    }

    /// <summary>
    /// Parcels are paired by list position, not by any identifier. With 3 parcels on the first side
    /// and 2 on the second, rows 1 to 3 are produced. Row 3 has the fallback value on the right and
    /// is not checked for errors.
    /// </summary>
    private static SectiuneComparata ComparaParcele(List<Parcel> acum, List<Parcel> dupa, GreseliComparatie greseli)
    {
        // When the counts are equal, the subtitle shows one count with a singular or plural word.
        // Otherwise it shows both counts.
        SectiuneComparata rezultat = new(baa.cal.k())
        {
            Subtitlu = acum.Count == dupa.Count
                ? $"{acum.Count}{baa.cal.gF()}{(acum.Count == 1 ? baa.cal.gG() : baa.cal.gf())}"
                : $"{acum.Count}{baa.cal.gE()}{dupa.Count}{baa.cal.ge()}"
        };
        for (int i = 0; i < Math.Max(acum.Count, dupa.Count); i++)
        {
            CampComparat camp = new(baa.cal.fM() + (i + 1),
                i < acum.Count ? FormatParcela(acum[i]) : baa.cal.v(),
                i < dupa.Count ? FormatParcela(dupa[i]) : baa.cal.v());
            if (i < acum.Count && i < dupa.Count)
            {
                string? explicatie = greseli.Explicatie(acum[i], dupa[i], CampuriParcela);
                if (explicatie != null)
                    camp.MarcheazaGresealaIe(explicatie);
            }

            rezultat.Campuri.Add(camp);
        }

        return rezultat;
    }

    /// <summary>
    /// Always starts with three parts: the use category (or its fallback), the area, and the
    /// intravilan flag. The number, parcel, title and note parts follow, each only when it is not
    /// blank, and each is trimmed and prefixed.
    /// </summary>
    internal static string FormatParcela(Parcel p)
    {
        List<string> parti =
        [
            string.IsNullOrWhiteSpace(p.useCat) ? baa.cal.gg() : p.useCat.Trim(),
            FormatAria(p.Area),
            p.intravilan ? baa.cal.Cv() : baa.cal.gH()
        ];
        if (!string.IsNullOrWhiteSpace(p.landPlotNo))
            parti.Add(baa.cal.gh() + p.landPlotNo.Trim());
        if (!string.IsNullOrWhiteSpace(p.parcelNo))
            parti.Add(baa.cal.gI() + p.parcelNo.Trim());
        if (!string.IsNullOrWhiteSpace(p.titleNo))
            parti.Add(baa.cal.gi() + p.titleNo.Trim());
        if (!string.IsNullOrWhiteSpace(p.notes))
            parti.Add(baa.cal.gJ() + p.notes.Trim());
        return string.Join(baa.cal.gj(), parti);
    }

    // ---------------------------------------------------------------------
    // Inscrierile
    // ---------------------------------------------------------------------

    // Perechile se aleg in ordinea scorului de asemanare, doar intre inscrierile cu aceeasi cheie.
    private static void AdaugaPerechi(List<Registration> ramaseAcum, CGXmlDoc docAcum,
        List<Registration> ramaseDupa, CGXmlDoc docDupa,
        List<(Registration Acum, Registration Dupa)> perechi, Func<Registration, string> cheie)
    {
        // Builds every cross pair whose keys are equal, scores it, and sorts by score, highest
        // first. OrderByDescending is stable, so ties keep the order of the first list, then of
        // the second. This costs one score per candidate pair.
        List<(Registration Acum, Registration Dupa, int Scor)> posibile = ramaseAcum
            .SelectMany(r => ramaseDupa.Where(c => cheie(c) == cheie(r))
                .Select(c => (Acum: r, Dupa: c)))
            .Select(p => (p.Acum, p.Dupa, Scor: ScorAsemanareInscriere(p.Acum, docAcum, p.Dupa, docDupa)))
            .OrderByDescending(p => p.Scor)
            .ToList();
        // Takes pairs greedily. A pair is used only while both sides are still free, and removing
        // them from the shared lists keeps each registration in at most one pair across all
        // passes. For example, with scores A1-D1 10, A1-D2 9 and A2-D1 8, only A1-D1 is taken, and
        // A2 and D2 stay free for the later passes.
        foreach ((Registration doc, Registration ie, _) in posibile)
        {
            if (!ramaseAcum.Contains(doc) || !ramaseDupa.Contains(ie))
                continue;

            perechi.Add((doc, ie));
            ramaseAcum.Remove(doc);
            ramaseDupa.Remove(ie);
        }
    }

    /// <summary>
    /// The score counts the unchanged field rows (the 13 labels zipped in order), plus the
    /// unchanged persons, plus 1 when the positions match after normalising. ComparaPersoane is
    /// called without greseli, so only its key pass and its name-and-CNP pass count here.
    /// </summary>
    private static int ScorAsemanareInscriere(Registration acum, CGXmlDoc docAcum, Registration dupa, CGXmlDoc docDupa)
    {
        int scor = CampuriInscriere(acum, docAcum)
            .Zip(CampuriInscriere(dupa, docDupa), (a, d) => new CampComparat(a.Camp, a.Valoare, d.Valoare))
            .Count(c => c.Tip == TipSchimbare.Neschimbat);
        scor += ComparaPersoane(acum.Persons ?? [], dupa.Persons ?? [], null)
            .Count(p => p.Tip == TipSchimbare.Neschimbat);
        scor += Normalizeaza(acum.Position) == Normalizeaza(dupa.Position) ? 1 : 0;
        return scor;
    }

    /// <summary>
    /// Maps each trimmed deed authority from the second list to a shorter authority on a first-list
    /// registration with the same CheieInscriere. Only the first first-list candidate, in list
    /// order, that is strictly shorter is used. A 30-character authority whose match has 12
    /// characters is mapped. One with an equal or longer match is left out.
    /// </summary>
    internal static Dictionary<string, string> VarianteLimba(IEnumerable<Registration> listaCgxml,
        IEnumerable<Registration> listaIe)
    {
        Dictionary<string, string> rezultat = new(StringComparer.Ordinal);
        List<Registration> ramase = listaCgxml
            .Where(r => r != null && !string.IsNullOrWhiteSpace(r.deed?.Authority))
            .ToList();
        foreach (Registration ie in listaIe.Where(e => e != null))
        {
            string lung = ie.deed?.Authority?.Trim() ?? baa.cal.v();
            // The first occurrence of a long text decides its mapping. Later registrations with
            // the same text are skipped.
            if (lung.Length == 0 || rezultat.ContainsKey(lung))
                continue;

            string cheie = CheieInscriere(ie);
            string? scurt = ramase.Where(r => CheieInscriere(r) == cheie)
                .Select(r => r.deed.Authority.Trim())
                .FirstOrDefault(s => s.Length < lung.Length);
            if (scurt != null)
                rezultat[lung] = scurt;
        }

        return rezultat;
    }

    /// <summary>
    /// The base key is the normalised registration type, right type and deed number, plus the deed
    /// date. CheieData puts the date into one fixed format, so different date spellings match.
    /// </summary>
    private static string CheieInscriere(Registration r)
    {
        string cheie = baa.cal.gK();
        return string.Join(cheie, Normalizeaza(r.RegistrationType), Normalizeaza(r.RightType),
            Normalizeaza(r.deed?.DeedNumber), CheieData(r.deed?.DeedDate));
    }

    /// <summary>
    /// The strictest key adds the normalised title and the person keys. The person keys are sorted
    /// ordinally, so the order of persons does not matter.
    /// </summary>
    private static string CheieInscriereCompleta(Registration r)
    {
        string cheie = baa.cal.gK();
        return string.Join(cheie, CheieInscriere(r), Normalizeaza(r.Title),
            string.Join(baa.cal.Gu(), (r.Persons ?? [])
                .Where(p => p != null)
                .Select(CheiePersoana)
                .OrderBy(q => q, StringComparer.Ordinal)));
    }

    /// <summary>
    /// The loosest key leaves out the deed number and date but keeps the title and the persons. It
    /// can therefore pair registrations whose deed details were changed.
    /// </summary>
    private static string CheieFaraAct(Registration r)
    {
        string cheie = baa.cal.gK();
        return string.Join(cheie, Normalizeaza(r.RegistrationType), Normalizeaza(r.RightType), Normalizeaza(r.Title),
            string.Join(baa.cal.Gu(), (r.Persons ?? [])
                .Where(p => p != null)
                .Select(CheiePersoana)
                .OrderBy(q => q, StringComparer.Ordinal)));
    }

    private static List<InscriereComparata> ComparaInscrieri(CGXmlDoc acum, CGXmlDoc dupa,
        EfecteSalvare salvare, GreseliComparatie greseli)
    {
        // The working lists drop null entries. AdaugaPerechi then shrinks them as pairs are found.
        List<Registration> ramaseAcum = [.. (acum.registrations ?? []).Where(r => r != null)];
        List<Registration> ramaseDupa = [.. (dupa.registrations ?? []).Where(r => r != null)];
        List<(Registration Acum, Registration Dupa)> perechi = [];

        // The strictest key runs first, so registrations that match exactly are paired before a
        // looser pass can give them to a weaker partner.
        AdaugaPerechi(ramaseAcum, acum, ramaseDupa, dupa, perechi, CheieInscriereCompleta);
        AdaugaPerechi(ramaseAcum, acum, ramaseDupa, dupa, perechi, CheieInscriere);
        AdaugaPerechi(ramaseAcum, acum, ramaseDupa, dupa, perechi, CheieFaraAct);

        List<InscriereComparata> rezultat = [];
        // Second-side registrations left unpaired are reported as added, and first-side ones left
        // unpaired as removed.
        rezultat.AddRange(ramaseDupa.Select(r =>
            ComparaInscriereNeperecheata(r, dupa, TipSchimbare.Adaugat, salvare, greseli)));
        rezultat.AddRange(perechi.Select(p => ComparaPereche(p.Acum, acum, p.Dupa, dupa, salvare, greseli)));
        rezultat.AddRange(ramaseAcum.Select(r =>
            ComparaInscriereNeperecheata(r, acum, TipSchimbare.Eliminat, salvare, greseli)));
        // Registrations from salvare.Sterse are never paired. They are shown against the second
        // document as ignored.
        rezultat.AddRange(salvare.Sterse.Where(r => r != null)
            .Select(r => ComparaInscriereStearsa(r, dupa, greseli)));
        // Ordinea de afisare: adaugate, modificate, eliminate, ignorate, apoi restul.
        return rezultat.OrderBy(i => i.Tip switch
        {
            TipSchimbare.Adaugat => 0,
            TipSchimbare.Modificat => 1,
            TipSchimbare.Eliminat => 2,
            TipSchimbare.Ignorat => 3,
            _ => i.AdaugataLaSalvare ? 3 : 4
        }).ToList();
    }

    private static InscriereComparata ComparaInscriereNeperecheata(Registration r, CGXmlDoc doc,
        TipSchimbare tip, EfecteSalvare salvare, GreseliComparatie greseli)
    {
        // An added registration counts as created by the save only when it is in salvare.Adaugate.
        // Only these skip the sheet reference, the import note and the error messages.
        bool adaugataLaSalvare = tip == TipSchimbare.Adaugat && salvare.Adaugate.Contains(r);
        InscriereComparata rezultat = new(tip, TipInscriere(r), DescriereAct(r))
        {
            AdaugataLaSalvare = adaugataLaSalvare,
            TipSiDrept = DreptSiTipAct(r),
            InscriereCf = tip == TipSchimbare.Adaugat && !adaugataLaSalvare ? SinteticaInscrieri(r) : null
        };
        if (adaugataLaSalvare)
            rezultat.Note.Add(baa.cal.gk() + ExplicatieApelSpecial(salvare) + baa.cal.az());
        else
            rezultat.AdaugaNotaDespreImport(tip == TipSchimbare.Adaugat
                ? baa.cal.gl()
                : baa.cal.gL());
        AdaugaPersoanele(rezultat, r, doc, r.Notes);
        if (tip == TipSchimbare.Adaugat && !adaugataLaSalvare)
            AdaugaGreseliIe(rezultat, r, greseli);
        return rezultat;
    }

    /// <summary>
    /// Gathers the messages for the registration, its deed and each non-null person, with exact
    /// duplicates removed. All of them go into one note, each wrapped the same way. Nothing is
    /// added when there are no messages.
    /// </summary>
    private static void AdaugaGreseliIe(InscriereComparata rezultat, Registration r, GreseliComparatie greseli)
    {
        List<string> mesaje = greseli.InIe.Mesaje(r)
            .Concat(greseli.InIe.Mesaje(r.deed))
            .Concat((r.Persons ?? []).Where(p => p != null).SelectMany(p => greseli.InIe.Mesaje(p)))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        if (mesaje.Count > 0)
            rezultat.Note.Add(baa.cal.gM() + string.Join(baa.cal.V(), mesaje.Select(m => baa.cal.au() + m + baa.cal.aV())));
    }

    /// <summary>
    /// Deleted registrations are always of type Ignorat and always show their sheet reference. For
    /// the notes, the text taken from the IE is used first, falling back to Notes.
    /// </summary>
    private static InscriereComparata ComparaInscriereStearsa(Registration r, CGXmlDoc doc,
        GreseliComparatie greseli)
    {
        InscriereComparata rezultat = new(TipSchimbare.Ignorat, TipInscriere(r), DescriereAct(r))
        {
            TipSiDrept = DreptSiTipAct(r),
            InscriereCf = SinteticaInscrieri(r),
            Note = { baa.cal.gm() + DescriereIe(r) + baa.cal.az() }
        };
        AdaugaPersoanele(rezultat, r, doc, r.NotesDinIE ?? r.Notes);
        AdaugaGreseliIe(rezultat, r, greseli);
        return rezultat;
    }

    /// <summary>
    /// Every person gets the same change type as the registration. Field values go on the left for
    /// removed registrations and on the right otherwise, so the other side holds the fallback
    /// value.
    /// </summary>
    private static void AdaugaPersoanele(InscriereComparata rezultat, Registration r,
        CGXmlDoc doc, string? textNotare)
    {
        foreach (Person p in (r.Persons ?? []).Where(c => c != null))
            rezultat.Persoane.Add(new PersoanaComparata(EtichetaPersoana(p), Cnp(p), rezultat.Tip)
            {
                Decedat = p.Defunct
            });

        foreach ((string eticheta, string val) in CampuriInscriere(r, doc))
        {
            // For a notation, the notes field shows the text passed in, not the value from
            // CampuriInscriere. This lets a deleted registration show its IE notes.
            string text = eticheta == baa.cal.gN() && r.RegistrationType == baa.cal.Fe()
                ? textNotare?.Trim() ?? baa.cal.v()
                : val;
            // Fields without a value and deed fields are left out.
            if (text.Length == 0 || CampuriAct.Contains(eticheta))
                continue;

            // For ignored registrations the notes field is shown under a different label.
            string c = eticheta == baa.cal.gN() && rezultat.Tip == TipSchimbare.Ignorat ? baa.cal.gn() : eticheta;
            rezultat.Campuri.Add(rezultat.Tip == TipSchimbare.Eliminat
                ? new CampComparat(c, text, baa.cal.v())
                : new CampComparat(c, baa.cal.v(), text));
        }
    }

    /// <summary>
    /// Compares the persons and the 13 field rows of a matched pair. The registration is modified
    /// when any person or any row is not unchanged. The labels, sheet reference and title come from
    /// the second side.
    /// </summary>
    private static InscriereComparata ComparaPereche(Registration acum, CGXmlDoc docAcum, Registration dupa, CGXmlDoc docDupa,
        EfecteSalvare salvare, GreseliComparatie greseli)
    {
        List<PersoanaComparata> persoane = ComparaPersoane(acum.Persons ?? [], dupa.Persons ?? [], greseli);
        // Zip lines up the rows because both sequences yield the same labels in the same order.
        List<CampComparat> campuri = CampuriInscriere(acum, docAcum)
            .Zip(CampuriInscriere(dupa, docDupa), (a, d) => new CampComparat(a.Camp, a.Valoare, d.Valoare))
            .ToList();

        // Registrations created by the save get no error explanations.
        if (!salvare.Adaugate.Contains(dupa))
            foreach (CampComparat camp in campuri)
            {
                string? explicatie = ExplicatieCamp(camp.Camp, greseli, acum, dupa);
                if (explicatie != null)
                    camp.MarcheazaGresealaIe(explicatie);
            }

        bool modificat = persoane.Any(p => p.Tip != TipSchimbare.Neschimbat)
                         || campuri.Any(c => c.Tip != TipSchimbare.Neschimbat);
        bool adaugataLaSalvare = salvare.Adaugate.Contains(dupa);
        InscriereComparata rezultat = new(modificat ? TipSchimbare.Modificat : TipSchimbare.Neschimbat, TipInscriere(dupa), DescriereAct(dupa))
        {
            AdaugataLaSalvare = adaugataLaSalvare,
            TipSiDrept = DreptSiTipAct(dupa),
            InscriereCf = adaugataLaSalvare ? null : SinteticaInscrieri(dupa)
        };
        rezultat.Persoane.AddRange(persoane);
        rezultat.Campuri.AddRange(campuri);
        // A registration created by the save gets a save note, with different endings for modified
        // and unchanged. Otherwise only a modified registration gets the import note.
        if (adaugataLaSalvare)
            rezultat.Note.Add(modificat
                ? baa.cal.gk() + ExplicatieApelSpecial(salvare) + baa.cal.go()
                : baa.cal.gk() + ExplicatieApelSpecial(salvare) + baa.cal.gO());
        else if (modificat)
            rezultat.AdaugaNotaDespreImport(baa.cal.gP());
        return rezultat;
    }

    /// <summary>
    /// The note text depends on whether the save ran for land without ownership.
    /// </summary>
    private static string ExplicatieApelSpecial(EfecteSalvare salvare)
        => salvare.TerenFaraProprietate
            ? baa.cal.gQ()
            : baa.cal.gp();

    /// <summary>
    /// Chooses among three texts: one for a non-notation or a notation with its own notes, one for
    /// a notation whose notes come only from the IE, and one for a notation with neither.
    /// </summary>
    private static string DescriereIe(Registration r)
    {
        if (r.RegistrationType != baa.cal.Fe() || !string.IsNullOrWhiteSpace(r.Notes))
            return baa.cal.gq();
        return !string.IsNullOrWhiteSpace(r.NotesDinIE)
            ? baa.cal.gR()
            : baa.cal.gr();
    }

    // Explicatia unei diferente se cauta intai pe campurile inscrierii, apoi pe cele ale actului.
    private static string? ExplicatieCamp(string eticheta, GreseliComparatie greseli, Registration acum, Registration dupa)
    {
        // A label that is not in the table gets no explanation.
        if (!CampuriModelInscriere.TryGetValue(eticheta, out (string[] Inscriere, string[] Act) p))
            return null;

        string? rezultat = greseli.Explicatie(acum, dupa, p.Inscriere);
        // The deed is checked only when the registration fields gave no explanation and the label
        // has deed fields.
        if (rezultat == null && p.Act.Length > 0)
            rezultat = greseli.Explicatie(acum.deed, dupa.deed, p.Act);
        return rezultat;
    }

    /// <summary>
    /// Matches persons in up to three passes. First, equal CheiePersoana keys are matched. Second,
    /// when greseli is given, a person with an IE error message is matched to a person with the
    /// same unique name and no matching error on the first side. Third, two persons with the same
    /// unique name are matched when only one side has a CNP. The result lists added persons first,
    /// then removed ones, then matched ones.
    /// </summary>
    private static List<PersoanaComparata> ComparaPersoane(List<Person> acum, List<Person> dupa, GreseliComparatie? greseli = null)
    {
        // Second-side persons still free to match. Matched ones are removed.
        List<Person> ramase = [.. dupa.Where(p => p != null)];
        List<PersoanaComparata> rezultat = [];
        List<Person> neperecheateAcum = [];

        foreach (Person p in acum.Where(p => p != null))
        {
            string id = CheiePersoana(p);
            // Matches the first free second-side person with the same key. Duplicate keys are
            // paired in list order.
            Person? potrivire = ramase.FirstOrDefault(q => CheiePersoana(q) == id);
            if (potrivire != null)
            {
                ramase.Remove(potrivire);
                // Label and CNP come from the second-side person, while Decedat comes from the
                // first-side person.
                rezultat.Add(new PersoanaComparata(EtichetaPersoana(potrivire), Cnp(potrivire), TipSchimbare.Neschimbat)
                {
                    Decedat = p.Defunct
                });
                continue;
            }

            neperecheateAcum.Add(p);
        }

        if (greseli != null)
            foreach (Person p in ramase.ToList())
            {
                string? explicatie = greseli.InIe.Mesaj(p, new[] { baa.cal.DJ() });
                if (explicatie == null)
                    continue;

                string nume = NumeComplet(p);
                List<Person> candidati = neperecheateAcum.Where(q => NumeComplet(q) == nume).ToList();
                // Matches only when the name is unique on both sides. If two free second-side
                // persons are both named "POP ION", neither is matched and both stay added.
                if (candidati.Count == 1 && ramase.Count(q => NumeComplet(q) == nume) == 1)
                {
                    Person potrivire = candidati[0];
                    if (greseli.InCgxml.Mesaj(potrivire, new[] { baa.cal.DJ() }) == null)
                    {
                        neperecheateAcum.Remove(potrivire);
                        ramase.Remove(p);
                        rezultat.Add(new PersoanaComparata(EtichetaPersoana(potrivire), Cnp(potrivire), TipSchimbare.Neschimbat)
                        {
                            Decedat = potrivire.Defunct,
                            GresealaIe = explicatie,
                            CodIe = string.IsNullOrWhiteSpace(p.IdCode) ? baa.cal.v() : p.IdCode.Trim()
                        });
                    }
                }
            }

        // Aceeasi persoana dupa nume, cu CNP doar intr-una din parti.
        foreach (Person p in ramase.ToList())
        {
            string nume = NumeComplet(p);
            List<Person> candidati = neperecheateAcum.Where(q => NumeComplet(q) == nume).ToList();
            if (candidati.Count == 1 && ramase.Count(q => NumeComplet(q) == nume) == 1)
            {
                Person q = candidati[0];
                // cnpInIe is true when the first-side person has no CNP, so only the second side
                // has one. cnpInDocument is true in the opposite case. The pair matches only when
                // exactly one side lacks a CNP.
                bool cnpInIe = FaraCnp(q.IdCode);
                bool cnpInDocument = FaraCnp(p.IdCode);
                if (cnpInIe != cnpInDocument)
                {
                    neperecheateAcum.Remove(q);
                    ramase.Remove(p);
                    // The CNP shown is taken from whichever side has one.
                    rezultat.Add(new PersoanaComparata(EtichetaPersoana(q), cnpInIe ? Cnp(p) : Cnp(q), TipSchimbare.Neschimbat)
                    {
                        Decedat = q.Defunct,
                        CnpDoarInIe = cnpInIe,
                        CnpDoarInDocument = cnpInDocument
                    });
                }
            }
        }

        IEnumerable<PersoanaComparata> eliminate = neperecheateAcum.Select(p =>
            new PersoanaComparata(EtichetaPersoana(p), Cnp(p), TipSchimbare.Eliminat)
            {
                Decedat = p.Defunct
            });
        // Persons still free on the second side are added. Persons unmatched on the first side are
        // removed.
        return ramase.Select(p => new PersoanaComparata(EtichetaPersoana(p), Cnp(p), TipSchimbare.Adaugat)
            {
                Decedat = p.Defunct
            })
            .Concat(eliminate)
            .Concat(rezultat)
            .ToList();
    }

    /// <summary>
    /// Always yields 13 rows in a fixed order. A missing value falls back to the same default each
    /// time. For a notation, the right comment is dropped and the notes are kept. For any other
    /// registration, the opposite holds.
    /// </summary>
    private static IEnumerable<(string Camp, string Valoare)> CampuriInscriere(Registration r, CGXmlDoc doc)
    {
        bool notare = r.RegistrationType == baa.cal.Fe();
        // Amount and currency are trimmed and joined, with blank parts skipped.
        string suma = string.Join(baa.cal.V(), new[] { r.ValueAmount, r.ValueCurrency }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        yield return (baa.cal.cy(), EtichetaCod(DataLoader.Instance.DocType, r.deed?.DeedType));
        yield return (baa.cal.cw(), r.deed?.DeedNumber?.Trim() ?? baa.cal.v());
        yield return (baa.cal.HA(), FormatData(r.deed?.DeedDate));
        yield return (baa.cal.cz(), r.deed?.Authority?.Trim() ?? baa.cal.v());
        yield return (baa.cal.Hb(), EtichetaCod(DataLoader.Instance.TitleType, r.Title));
        yield return (baa.cal.co(), r.LBPartNo?.Trim() ?? baa.cal.v());
        yield return (baa.cal.ck(), r.ActualQuota?.Trim() ?? baa.cal.v());
        yield return (baa.cal.cj(), r.InitialQuota?.Trim() ?? baa.cal.v());
        yield return (baa.cal.cm(), suma);
        yield return (baa.cal.HC(), notare ? baa.cal.v() : r.RightComment?.Trim() ?? baa.cal.v());
        yield return (baa.cal.gN(), notare ? r.Notes?.Trim() ?? baa.cal.v() : baa.cal.v());
        yield return (baa.cal.cn(), r.Comments?.Trim() ?? baa.cal.v());
        // The last row lists the properties the registration refers to.
        yield return (baa.cal.Hc(), ListaImobile(r, doc));
    }

    /// <summary>
    /// Builds one token per referenced property. A land reference sorts first with order -1. A
    /// building sorts by its number. An unknown building id sorts last with int.MaxValue. Other
    /// entity types are ignored.
    /// </summary>
    private static string ListaImobile(Registration r, CGXmlDoc doc)
    {
        List<(int Ordine, string Tok)> tokenuri = [];
        foreach (RegistrationXEntity? e in r.registrationXEntities ?? [])
        {
            if (e == null) continue;
            if (e.type == baa.cal.bL())
                tokenuri.Add((-1, baa.cal.BG()));
            else if (e.type == baa.cal.Fj())
            {
                Building? cladire = doc.buildings?.FirstOrDefault(c => c.buildingId == e.reffrId);
                tokenuri.Add(cladire == null
                    ? (int.MaxValue, baa.cal.gS())
                    : (cladire.buildNo, baa.cal.gs() + cladire.buildNo));
            }
        }

        // Distinct removes repeated references before sorting. References land, building 3,
        // building 1, building 3 give land, 1, 3.
        return string.Join(baa.cal.aQ(), tokenuri.Distinct().OrderBy(t => t.Ordine).Select(t => t.Tok));
    }

    /// <summary>
    /// Joins the act type, then the sheet reference when there is one, then the right name when it
    /// has a label.
    /// </summary>
    private static string TipInscriere(Registration r)
    {
        string rezultat = TipAct(r);
        string sintetica = SinteticaInscrieri(r);
        if (sintetica.Length > 0)
            rezultat += baa.cal.V() + sintetica;
        string drept = EtichetaCod(DataLoader.Instance.RightName, r.RightType);
        return drept.Length > 0 ? rezultat + baa.cal.gj() + drept : rezultat;
    }

    private static string TipAct(Registration r)
    {
        string rezultat = EtichetaCod(DataLoader.Instance.RegistrationType, r.RegistrationType);
        return rezultat.Length > 0 ? rezultat : baa.cal.gT();
    }

    /// <summary>
    /// Same as TipInscriere but without the sheet reference.
    /// </summary>
    private static string DreptSiTipAct(Registration r)
    {
        string tipAct = TipAct(r);
        string drept = EtichetaCod(DataLoader.Instance.RightName, r.RightType);
        return drept.Length > 0 ? tipAct + baa.cal.gj() + drept : tipAct;
    }

    private static string SinteticaInscrieri(Registration r)
    {
        string numar = r.AppNo?.Trim() ?? baa.cal.v();
        string data = FormatData(r.AppDate);
        // A trailing Trim tidies the result when there is a date but no number.
        string rezultat = numar.Length > 0 ? baa.cal.gt() + numar : baa.cal.v();
        if (data.Length > 0)
            rezultat = (rezultat + baa.cal.gU() + data).Trim();
        return rezultat;
    }

    /// <summary>
    /// Builds a text that does not depend on registration order. Each registration becomes its
    /// types, all 13 normalised field values and its sorted person keys. The lines are then sorted
    /// ordinally and joined, so the same registrations listed in a different order give the same
    /// text.
    /// </summary>
    internal static string SinteticaImobil(CGXmlDoc doc)
        => string.Join(baa.cal.gu(), (doc.registrations ?? [])
            .Where(r => r != null)
            .Select(r => string.Join(baa.cal.gK(),
                Normalizeaza(r.RegistrationType),
                Normalizeaza(r.RightType),
                string.Join(baa.cal.w(), CampuriInscriere(r, doc).Select(c => Normalizeaza(c.Valoare))),
                string.Join(baa.cal.Gu(), (r.Persons ?? [])
                    .Where(p => p != null)
                    .Select(CheiePersoana)
                    .OrderBy(q => q, StringComparer.Ordinal))))
            .OrderBy(s => s, StringComparer.Ordinal));

    /// <summary>
    /// Lists every non-null registration as unchanged, with the same value on both sides. Empty
    /// fields and deed fields are skipped. The title is DreptSiTipAct, so it has no sheet
    /// reference.
    /// </summary>
    internal static List<InscriereComparata> InscrieriFaraModif(CGXmlDoc doc)
    {
        List<InscriereComparata> rezultat = [];
        foreach (Registration r in (doc.registrations ?? []).Where(r => r != null))
        {
            string drept = DreptSiTipAct(r);
            InscriereComparata inscriere = new InscriereComparata(TipSchimbare.Neschimbat, drept,
                DescriereAct(r))
            {
                TipSiDrept = drept
            };
            foreach (Person p in (r.Persons ?? []).Where(c => c != null))
                inscriere.Persoane.Add(new PersoanaComparata(EtichetaPersoana(p), Cnp(p), TipSchimbare.Neschimbat)
                {
                    Decedat = p.Defunct
                });

            foreach ((string eticheta, string val) in CampuriInscriere(r, doc))
                if (val.Length > 0 && !CampuriAct.Contains(eticheta))
                    inscriere.Campuri.Add(new CampComparat(eticheta, val, val));
            rezultat.Add(inscriere);
        }

        return rezultat;
    }

    /// <summary>
    /// Without a deed, the fallback text is returned. Otherwise the text is the type label (or its
    /// fallback), plus the number and the date when present, then the trimmed authority as a second
    /// part.
    /// </summary>
    private static string DescriereAct(Registration r)
    {
        Deed? act = r.deed;
        if (act == null)
            return baa.cal.gV();

        List<string> parti = [];
        string tip = EtichetaCod(DataLoader.Instance.DocType, act.DeedType);
        string numar = act.DeedNumber?.Trim() ?? baa.cal.v();
        string data = FormatData(act.DeedDate);
        string descriere = tip.Length > 0 ? tip : baa.cal.cs();
        if (numar.Length > 0)
            descriere += baa.cal.gv() + numar;
        if (data.Length > 0)
            descriere += baa.cal.gU() + data;
        parti.Add(descriere);
        if (!string.IsNullOrWhiteSpace(act.Authority))
            parti.Add(act.Authority.Trim());
        return string.Join(baa.cal.gj(), parti);
    }

    // ---------------------------------------------------------------------
    // Valorile si persoanele fizice
    // ---------------------------------------------------------------------

    // Cheia unei persoane: CNP-ul, iar in lipsa lui numele normalizat.
    internal static string CheiePersoana(Person p)
    {
        if (!FaraCnp(p.IdCode))
            return baa.cal.gW() + p.IdCode.Trim();
        return baa.cal.gw() + NumeComplet(p);
    }

    /// <summary>
    /// A value counts as having no CNP when it is blank or equal, after trimming, to either of two
    /// fixed values.
    /// </summary>
    private static bool FaraCnp(string? valoare) => string.IsNullOrWhiteSpace(valoare)
                                                   || valoare.Trim() == baa.cal.Ff()
                                                   || valoare.Trim() == baa.cal.FJ();

    /// <summary>
    /// Joins the trimmed last and first names. The fallback label is used when both are missing.
    /// </summary>
    private static string EtichetaPersoana(Person p)
    {
        string rezultat = (p.LastName?.Trim() + baa.cal.V()
                           + p.FirstName?.Trim()).Trim();
        return rezultat.Length > 0 ? rezultat : baa.cal.gX();
    }

    private static string? Cnp(Person p)
        => FaraCnp(p.IdCode) ? null : p.IdCode.Trim();

    /// <summary>
    /// Used for name matching. Both parts go through NormalizeazaNume, so case, diacritics and
    /// spacing are ignored.
    /// </summary>
    private static string NumeComplet(Person p) => NormalizeazaNume(p.LastName)
                                                   + baa.cal.w()
                                                   + NormalizeazaNume(p.FirstName);

    /// <summary>
    /// FormD splits letters from their accents, the non-spacing marks are dropped, and FormC
    /// recomposes the rest. For example, "Ș" becomes "S".
    /// </summary>
    private static string FaraDiacritice(string s)
    {
        StringBuilder fara = new(s.Length);
        string normalizat = s.Normalize(NormalizationForm.FormD);
        for (int i = 0; i < normalizat.Length; i++)
        {
            char c = normalizat[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                fara.Append(c);
        }
        return fara.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Split with a null separator splits on any whitespace and drops empty entries. The words are
    /// joined with one separator and uppercased invariantly, so "  ab   cd " and "AB CD" give the
    /// same key.
    /// </summary>
    private static string Normalizeaza(string? valoare) =>
        string.Join(baa.cal.V(), (valoare ?? baa.cal.v()).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            .ToUpperInvariant();

    internal static string FormatAria(string? valoare)
    {
        if (string.IsNullOrWhiteSpace(valoare))
            return baa.cal.v();
        // A comma is replaced by a dot before parsing, so "1234,5" reads as 1234.5. Text that does
        // not parse, such as "1.234,5", which becomes "1.234.5", is returned trimmed as it was.
        if (!decimal.TryParse(valoare.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal val))
            return valoare.Trim();
        return val.ToString(baa.cal.gx(), CultureInfo.InvariantCulture) + baa.cal.gY();
    }

    /// <summary>
    /// Integer areas are written invariantly with the same suffix but no number format.
    /// </summary>
    internal static string FormatAria(int val) => val.ToString(CultureInfo.InvariantCulture) + baa.cal.gY();

    private static string FormatDaNu(bool val) => val ? baa.cal.fR() : baa.cal.fq();

    // Eticheta din nomenclator, cu revenire pe cod.
    private static string EtichetaCod(IReadOnlyDictionary<string, string> d, string? cod)
    {
        // A blank code gives the fallback value. A code with no entry, or with a blank label, is
        // returned trimmed.
        if (string.IsNullOrWhiteSpace(cod)) return baa.cal.v();
        return d.TryGetValue(cod.Trim(), out string? eticheta) && !string.IsNullOrWhiteSpace(eticheta)
            ? eticheta.Trim() : cod.Trim();
    }

    private static DateTime? CitesteData(string? brut)
    {
        if (string.IsNullOrWhiteSpace(brut)) return null;
        string text = brut.Trim();

        // The fixed display format is tried first, so a day-first date is not read month-first,
        // then general parsing. Only the date part is kept, so the time and the offset are dropped.
        if (DateTime.TryParseExact(text, baa.cal.FQ(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime local))
            return local.Date;

        // Falls back to general invariant parsing. Date is the calendar date in the parsed offset.
        if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset oferta))
            return oferta.Date;
        return null;
    }

    /// <summary>
    /// A parseable date is rewritten in the display format. Anything else is returned trimmed.
    /// </summary>
    private static string FormatData(string? brut) => CitesteData(brut)?.ToString(baa.cal.FQ(), CultureInfo.InvariantCulture) ?? brut?.Trim() ?? baa.cal.v();
    /// <summary>
    /// Dates that do not parse still give a key through Normalizeaza, so the same raw text on both
    /// sides still matches.
    /// </summary>
    private static string CheieData(string? brut) => CitesteData(brut)?.ToString(baa.cal.gy(), CultureInfo.InvariantCulture) ?? Normalizeaza(brut);

    /// <summary>
    /// Trimmed only from the ends of a name. A comma inside the name stays, while inner whitespace
    /// is collapsed by the split.
    /// </summary>
    private static readonly char[] CapeteNume = [',', ' ', '\t', '\r', '\n', '\u00A0'];

    /// <summary>
    /// Trims the end characters, removes diacritics, uppercases, and collapses whitespace to one
    /// separator.
    /// </summary>
    internal static string NormalizeazaNume(string? s) => string.Join(baa.cal.V(),
        FaraDiacritice((s ?? baa.cal.v()).Trim(CapeteNume)).ToUpperInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
}
