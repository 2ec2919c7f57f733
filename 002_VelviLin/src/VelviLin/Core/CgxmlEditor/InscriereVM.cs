/*
 * Builds an editable registration from a Registration and a nomenclature snapshot: one field per
 * value, the deed, the persons, and checkable links to the land and to each building. The children
 * list holds the deed followed by the persons and is rebuilt whenever the person list changes. A
 * change to the registration type, the CF part or the right type runs ActualizeazaVizibilitatea.
 * That method refilters right types, clears or prefills dependent fields, and sets locks,
 * visibility and required flags. A guard flag stops the fields it changes from triggering it
 * again. Actualizeaza writes only modified fields back to the Registration, and
 * ActualizeazaInstantaneuNomenclatoare swaps in a new snapshot and re-evaluates.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ConfigLoader;
using DxfClasses;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;
using static VelviLin.Constante.ConstFiser;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Model editabil al unei înscrieri: campurile ei, actul, persoanele si legaturile cu terenul si cladirile. La schimbarea
/// tipului inscrierii, a partii CF sau a tipului de drept se reevalueaza campurile dependente.
/// </summary>
public sealed class InscriereVM : EntitateVM
{
    /// <summary>
    /// Rebuilt by Resincronizeaza: the deed first, then the persons in list order.
    /// </summary>
    private readonly ObservableCollection<EntitateVM> _copii = [];
    /// <summary>
    /// Replaced by ActualizeazaInstantaneuNomenclatoare; the right-type filter reads this field
    /// each time it runs, so it uses the latest snapshot.
    /// </summary>
    private Nomenclatoare.InstantaneuNomenclatoare _n;
    /// <summary>
    /// Set while ActualizeazaVizibilitatea runs, so the field changes it makes do not start another
    /// re-evaluation.
    /// </summary>
    private bool _seActualizeaza;

    public InscriereVM(DxfClasses.Registration inscriere, DxfClasses.Document document, Nomenclatoare.InstantaneuNomenclatoare n)
    {
        Original = inscriere;
        _n = n;
        TipInscriere = Camp(new CampLista(cE, ce, n.Lista(Liste.TipInscriere), inscriere.RegistrationType) { Obligatoriu = true });
        ParteaCf = Camp(new CampOptiuni(cO, Bjq,
            [new(Nz, BjR), new(aca, Bjr)], inscriere.LBPartNo) { Obligatoriu = true, Ajutor = BjS });
        Pozitie = Camp(new CampText(cP, cp, inscriere.Position) { Format = FormatText.Intreg, Obligatoriu = true });
        TipDrept = Camp(new CampLista(cF, cf, n.Lista(Liste.TipDrept), inscriere.RightType));
        DetaliiDrept = Camp(new CampText(cG, cg, inscriere.RightComment) { Ajutor = Bjs });
        TextNotare = Camp(new CampText(cR, gN, inscriere.Notes) { Multilinie = true, Ajutor = BjT });
        ModDobandire = Camp(new CampLista(cH, ch, n.Lista(Liste.ModDobandire), inscriere.Title));
        // Only quota types whose code equals Fs, ignoring case, pass the filter.
        TipCota = Camp(new CampLista(cI, ci, n.Lista(Liste.TipCota), inscriere.QuotaType)
        { FiltruDependent = e => string.Equals(e.Cod, Fs, StringComparison.OrdinalIgnoreCase), Ajutor = Bjt });
        Cota = Camp(new CampText(cK, ck, inscriere.ActualQuota) { Ajutor = BjU });
        CotaInitiala = Camp(new CampText(cJ, cj, inscriere.InitialQuota));
        Valoare = Camp(new CampText(cM, cm, inscriere.ValueAmount) { Format = FormatText.Zecimal });
        Moneda = Camp(new CampLista(cL, cl, n.Lista(Liste.Moneda), inscriere.ValueCurrency));
        DataCererii = Camp(new CampData(cQ, cq, inscriere.AppDate));
        Comentarii = Camp(new CampText(cN, cn, inscriere.Comments) { Multilinie = true });
        // A missing deed is replaced with a new empty Deed, so Act is never null.
        Act = new ActVM(inscriere.deed ?? new DxfClasses.Deed(), n, this);

        // Legaturile cu terenul si cu fiecare cladire; sunt bifate cele deja existente in inscriere.
        List<RegistrationXEntity> existente = inscriere.registrationXEntities ?? [];
        // The land link is checked when any existing link has its type; building links must also
        // match the building id.
        Legaturi.Add(CuBifa(new LegaturaVM(bL, document.land.landId, Bju,
            existente.Any(e => e.type == bL))));
        foreach (Building cladire in document.buildings)
            Legaturi.Add(CuBifa(new LegaturaVM(Fj, cladire.buildingId, $"{BjV}{cladire.buildNo}",
                existente.Any(e => e.type == Fj && e.reffrId == cladire.buildingId))));

        // The handler is attached before the initial persons are added, so each one gets this
        // registration as parent.
        Persoane.CollectionChanged += LaSchimbareaListeiPersoane;
        foreach (Person persoana in inscriere.Persons ?? [])
            Persoane.Add(new PersoanaVM(persoana, n));
        // Called explicitly so the deed is in the children list even when there are no persons.
        Resincronizeaza();
        // The null argument gives a general evaluation: filter, locks, visibility and required
        // flags, with no clearing or prefilling.
        ActualizeazaVizibilitatea(null);
    }

    public ObservableCollection<PersoanaVM> Persoane { get; } = [];
    public List<LegaturaVM> Legaturi { get; } = [];

    private LegaturaVM CuBifa(LegaturaVM legatura)
    {
        Camp(legatura.Bifa);
        return legatura;
    }

    internal bool AreStergeri { get; set; }
    public DxfClasses.Registration Original { get; }
    public CampLista TipInscriere { get; }
    public CampOptiuni ParteaCf { get; }
    public CampText Pozitie { get; }
    public CampLista TipDrept { get; }
    public CampText DetaliiDrept { get; }
    public CampText TextNotare { get; }
    public CampLista ModDobandire { get; }
    public CampLista TipCota { get; }
    public CampText Cota { get; }
    public CampText CotaInitiala { get; }
    public CampText Valoare { get; }
    public CampLista Moneda { get; }
    public CampData DataCererii { get; }
    public CampText Comentarii { get; }
    public ActVM Act { get; }

    public bool EsteNotare => string.Equals(TipInscriere.Cod, Fe, StringComparison.OrdinalIgnoreCase);
    public bool EstePosesie => string.Equals(TipInscriere.Cod, Fr, StringComparison.OrdinalIgnoreCase);

    public override TipEntitate Tip => TipEntitate.Inscriere;
    public override string Pictograma => BhA;

    /// <summary>
    /// The title uses the 1-based position in the parent group; outside a group the number is 0.
    /// </summary>
    public override string Titlu => $"{fO}{(Parinte is GrupVM<InscriereVM> grup ? grup.Elemente.IndexOf(this) + 1 : 0)}";

    public override string Rezumat
    {
        get
        {
            // The summary holds the type name or a fallback, the right type unless this is a
            // notation, the deed number and the quota, joined by a separator.
            List<string> bucati = [TipInscriere.Ales?.Denumire ?? Bjv];
            if (!EsteNotare && TipDrept.Ales is { } tip) bucati.Add(tip.Denumire);
            if (!Act.Numar.EsteGol) bucati.Add(BjW + Act.Numar.Valoare);
            if (!Cota.EsteGol) bucati.Add(Cota.Valoare);
            return string.Join(gj, bucati);
        }
    }

    /// <summary>
    /// Also counts as modified when deletions are pending, or when the deed or any person has
    /// changed.
    /// </summary>
    public override bool EsteModificat => base.EsteModificat || AreStergeri || Act.EsteModificat || Persoane.Any(p => p.EsteModificat);

    public override IEnumerable<EntitateVM> Copii => _copii;
    /// <summary>
    /// Only the name cS (case-insensitive) resolves, and it gives the deed.
    /// </summary>
    public override EntitateVM? Subentitate(string nume) => string.Equals(nume, cS, StringComparison.OrdinalIgnoreCase) ? Act : null;

    private void Resincronizeaza()
    {
        _copii.Clear();
        _copii.Add(Act);
        foreach (PersoanaVM persoana in Persoane) _copii.Add(persoana);
    }

    protected override void LaSchimbareCamp(Camp camp)
    {
        // Schimbarea tipului inscrierii, a tipului dreptului sau a partii CF reevalueaza campurile dependente,
        // cu exceptia schimbarilor facute chiar de reevaluare sau de o restaurare.
        if (!_seActualizeaza && !SeRestaureaza
            && (ReferenceEquals(camp, TipInscriere) || ReferenceEquals(camp, TipDrept) || ReferenceEquals(camp, ParteaCf)))
            ActualizeazaVizibilitatea(camp);
        // The base handler runs for every field, including the skipped cases.
        base.LaSchimbareCamp(camp);
    }

    internal override void Reimprospateaza() => ActualizeazaVizibilitatea(null);

    /// <summary>
    /// Reevalueaza campurile care depind de tipul inscrierii, partea CF si tipul dreptului: filtrul tipurilor de drept,
    /// golirile si precompletarile la schimbarea tipului inscrierii, blocarile, vizibilitatea si obligativitatea.
    /// <paramref name="camp"/> este campul care s-a schimbat, sau null la o reevaluare generala.
    /// </summary>
    private void ActualizeazaVizibilitatea(Camp? camp)
    {
        _seActualizeaza = true;
        try
        {
            bool esteNotare = EsteNotare;
            bool esteDePosesie = EstePosesie;
            string parte = ParteaCf.Cod;
            // Right types are filtered only when the nomenclature has right-type info and the part
            // is one of the two known codes; codes without info always pass.
            if (_n.AreTipuriDrept && (parte == Nz || parte == aca))
            {
                // The part code is captured now, so the filter keeps using it until the next
                // re-evaluation sets a new one.
                TipDrept.FiltruDependent = d => _n.TipDrept(d.Cod) is { } info ? (parte == Nz ? info.Partea2 : info.Partea3) : true;
                // The right type is cleared only when the CF part itself changed and the chosen
                // type is no longer allowed.
                if (ReferenceEquals(camp, ParteaCf) && !TipDrept.EstePermis)
                    TipDrept.GolesteDinCauza(Bjw + (parte == Nz ? Bjx : BjX) + az);
            }
            else
                TipDrept.FiltruDependent = null;
            if (ReferenceEquals(camp, TipInscriere))
            {
                // Schimbarea tipului inscrierii goleste campurile al caror sens depinde de el; la posesie se
                // precompleteaza tipul dreptului si modul dobandirii.
                TipDrept.GolesteDinCauza(BjY); ModDobandire.GolesteDinCauza(BjY); TipCota.GolesteDinCauza(BjY); Moneda.GolesteDinCauza(BjY);
                // Only non-empty text fields are cleared, so empty ones are not overwritten.
                foreach (CampText campText in new[] { DetaliiDrept, Cota, Valoare })
                    if (!campText.EsteGol) campText.SeteazaAutomat(null, BjY);
                // The notation text is cleared when the new type is not a notation.
                if (!esteNotare && !TextNotare.EsteGol) TextNotare.SeteazaAutomat(null, Bjy);
                if (esteDePosesie)
                {
                    // Possession prefills the code of the FK list entry, or FK itself when the
                    // list lacks it.
                    TipDrept.SeteazaAutomat(TipDrept.Lista.Gaseste(FK)?.Cod ?? FK, BjZ);
                    ElementLista? modCanonic = CoduriCgxml.Constituire(ModDobandire.Lista);
                    if (modCanonic is not null) ModDobandire.SeteazaAutomat(modCanonic.Cod, Bjz);
                }
            }

            // Notation takes precedence over possession in every lock chain; null removes the
            // lock.
            TipDrept.Blocheaza(esteNotare ? BKa : esteDePosesie ? BKA : null);
            ModDobandire.Blocheaza(esteNotare ? BKa : esteDePosesie ? BKB : null);
            TipCota.Blocheaza(esteNotare ? BKa : null);
            Cota.Blocheaza(esteNotare ? BKa : null);
            CotaInitiala.Blocheaza(esteNotare ? BKa : null);
            DetaliiDrept.Blocheaza(esteNotare ? BKa : null);
            string? motiv = esteNotare ? BKa : esteDePosesie ? BKb : null;
            Moneda.Blocheaza(motiv); Valoare.Blocheaza(motiv);
            TextNotare.Blocheaza(esteNotare ? null : BKC);
            // A field hidden by type stays visible while it still has content, so existing data is
            // not hidden.
            TextNotare.Vizibil = esteNotare || !TextNotare.EsteGol;
            DetaliiDrept.Vizibil = !esteNotare || !DetaliiDrept.EsteGol;
            // Obligativitatile urmeaza nomenclatorul tipurilor de drept.
            TextNotare.Obligatoriu = esteNotare;
            TipDrept.Obligatoriu = !esteNotare;
            // For a notation there is no right-type info, so the three requirements below all
            // become false.
            DataLoader.InfoTipDrept? notare = esteNotare ? null : _n.TipDrept(TipDrept.Cod);
            ModDobandire.Obligatoriu = notare?.CereTitlu ?? false;
            Cota.Obligatoriu = TipCota.Obligatoriu = notare?.CereCota ?? false;
            Valoare.Obligatoriu = Moneda.Obligatoriu = notare?.CereValoare ?? false;
        }
        finally
        {
            // Resetting in finally keeps later field changes from being ignored if the evaluation
            // throws.
            _seActualizeaza = false;
        }

        // The notifications are raised only after the flag is cleared.
        Anunta(BKc);
        Anunta(BKD);
    }

    internal void Actualizeaza(DxfClasses.Registration inscriere, DxfClasses.Document document)
    {
        // Only modified fields are written, so untouched values in the Registration keep their
        // original content.
        if (TipInscriere.EsteModificat) inscriere.RegistrationType = TipInscriere.Cod;
        if (ParteaCf.EsteModificat) inscriere.LBPartNo = ParteaCf.Cod;
        if (Pozitie.EsteModificat) inscriere.Position = Pozitie.ValoareModel;
        if (TipDrept.EsteModificat) inscriere.RightType = TipDrept.Cod;
        if (DetaliiDrept.EsteModificat) inscriere.RightComment = DetaliiDrept.ValoareModel;
        if (TextNotare.EsteModificat) inscriere.Notes = TextNotare.ValoareModel;
        if (ModDobandire.EsteModificat) inscriere.Title = ModDobandire.Cod;
        if (TipCota.EsteModificat) inscriere.QuotaType = TipCota.Cod;
        if (Cota.EsteModificat) inscriere.ActualQuota = Cota.ValoareModel;
        if (CotaInitiala.EsteModificat) inscriere.InitialQuota = CotaInitiala.ValoareModel;
        if (Valoare.EsteModificat) inscriere.ValueAmount = Valoare.ValoareModel;
        if (Moneda.EsteModificat) inscriere.ValueCurrency = Moneda.Cod;
        if (DataCererii.EsteModificat) inscriere.AppDate = DataCererii.Iso;
        if (Comentarii.EsteModificat) inscriere.Comments = Comentarii.ValoareModel;
        // Links are rewritten as a whole for a new entity or when any checkbox changed; the land
        // link always takes the document's current land id.
        if (EsteNou || Legaturi.Any(legatura => legatura.Bifa.EsteModificat))
        {
            inscriere.registrationXEntities = [.. Legaturi.Where(legatura => legatura.Bifa.Valoare)
                .Select(legatura => new RegistrationXEntity(legatura.TipTinta,
                    legatura.TipTinta == bL ? document.land.landId : legatura.IdTinta))];
        }
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n)
    {
        _n = n;
        // Lists are swapped first so that the final re-evaluation checks against the new snapshot.
        TipInscriere.Lista = n.Lista(Liste.TipInscriere);
        TipDrept.Lista = n.Lista(Liste.TipDrept);
        ModDobandire.Lista = n.Lista(Liste.ModDobandire);
        TipCota.Lista = n.Lista(Liste.TipCota);
        Moneda.Lista = n.Lista(Liste.Moneda);
        Act.ActualizeazaInstantaneuNomenclatoare(n);
        foreach (PersoanaVM persoana in Persoane) persoana.ActualizeazaInstantaneuNomenclatoare(n);
        ActualizeazaVizibilitatea(null);
        Anunta(BbM);
    }

    /// <summary>Pe langa marcarea de baza, sterge indicatorul stergerilor in asteptare.</summary>
    internal override void MarcheazaSalvat()
    {
        // Cleared before the base call, so pending deletions no longer count as a modification
        // once the save is marked.
        AreStergeri = false;
        base.MarcheazaSalvat();
    }

    private void LaSchimbareaListeiPersoane(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only added persons get a parent; removed persons are not changed, and the children list
        // is then rebuilt from the current persons.
        if (e.NewItems is not null) foreach (object? persoana in e.NewItems) ((PersoanaVM)persoana!).Parinte = this;
        Resincronizeaza();
        Anunta(BBg);
    }
}
