/*
 * Builds and maintains an editable tree of view-models over a CGXmlDoc. The constructor wraps the
 * land, parcels, buildings and non-null registrations into child nodes, then builds a plan whose
 * contours report back here, and switches history on only at its very end. Add, duplicate and
 * delete methods change the view-model lists, record an entry in Istoric and end in Schimba, which
 * raises Modificat. The model itself changes only in AplicaInModel, which writes values back,
 * replaces changed lists and marks everything saved; ConstruiesteCopie writes into shallow clones
 * instead, so the live model stays as it is.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using DocumentManager;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Rădăcina arborelui de editare. Deține documentul, istoricul, terenul, planul și
/// grupurile de entități.
/// </summary>
public sealed class DocumentCgxmlVM : EntitateVM
{
    /// <summary>
    /// Snapshot passed to every child node created here; AplicaNomenclatoare replaces it, so nodes
    /// added after that call receive the new one.
    /// </summary>
    private InstantaneuNomenclatoare _n;

    public DocumentCgxmlVM(DocumentManager.CGXmlDoc model, InstantaneuNomenclatoare n, bool dinSector,
        IReadOnlyList<string>? datePierdute = null)
    {
        Model = model;
        _n = n;

        // History is built first because the constructor needs it, but Activ is set to true only
        // as the last step, after every child node exists.
        Istoric = new IstoricCgxml(this);
        DinSector = dinSector;
        DatePierduteLaSalvare = datePierdute ?? Array.Empty<string>();

        Teren = new TerenVM(model, n, this);

        Parcele = new GrupVM<ParcelaVM>(TipEntitate.GrupParcele, metode.metoda.F.cm(),
            metode.metoda.F.cp(), this);
        foreach (DxfClasses.Parcel p in model.parcels)
        {
            Parcele.Elemente.Add(new ParcelaVM(p, n));
        }

        Cladiri = new GrupVM<CladireVM>(TipEntitate.GrupCladiri, metode.metoda.F.cr(),
            metode.metoda.F.cs(), this);
        foreach (DxfClasses.Building c in model.buildings)
        {
            // Each building receives the land id the model holds at load time.
            Cladiri.Elemente.Add(new CladireVM(c, model.land.landId, n));
        }

        Inscrieri = new GrupVM<InscriereVM>(TipEntitate.GrupInscrieri, metode.metoda.F.ck(),
            metode.metoda.F.DG(), this);
        // Null registrations are skipped, so this list can be shorter than model.registrations;
        // AplicaInModel then sees different sequences and replaces the model list with one that
        // has no nulls.
        foreach (DxfClasses.Registration r in model.registrations.Where(r => r != null))
        {
            Inscrieri.Elemente.Add(new InscriereVM(r, model, n));
        }

        Plan = new PlanVM(this);
        // Every contour the plan exposes reports its changes to Contur_Schimbat.
        foreach (ConturVM c in Plan.Contururi)
        {
            c.Schimbat += Contur_Schimbat;
        }

        Expandat = true;
        Teren.Expandat = true;
        Istoric.Activ = true;
    }

    public DocumentManager.CGXmlDoc Model { get; }
    public IstoricCgxml Istoric { get; }
    public bool DinSector { get; }

    /// <summary>Nomenclatoarele sub care sunt afișate valorile documentului.</summary>
    public InstantaneuNomenclatoare Nomenclatoare => _n;

    public IReadOnlyList<string> DatePierduteLaSalvare { get; }

    public TerenVM Teren { get; }
    public GrupVM<ParcelaVM> Parcele { get; }
    public GrupVM<CladireVM> Cladiri { get; }
    public GrupVM<InscriereVM> Inscrieri { get; }
    public PlanVM Plan { get; }

    public override TipEntitate Tip { get; } = TipEntitate.Document;
    public override string Pictograma => metode.metoda.F.cl();

    /// <summary>
    /// A document opened from a file and not from a sector shows its file name; otherwise the title
    /// is a fixed prefix followed by the document ID.
    /// </summary>
    public override string Titlu => !DinSector && !string.IsNullOrEmpty(Model.CGXmlPath)
        ? Path.GetFileName(Model.CGXmlPath)
        : $"{metode.metoda.F.cI()}{Model.ID}";

    public override string Rezumat
    {
        get
        {
            // The ID part is always present; the file number and the Ie value are added only when
            // non-empty, and all parts are joined with one separator.
            var rand = new List<string> { $"{metode.metoda.F.hC()}{Model.ID}" };
            if (!string.IsNullOrWhiteSpace(Model.NrDosar))
            {
                rand.Add(metode.metoda.F.ce() + Model.NrDosar);
            }

            if (!Teren.Ie.EsteGol)
            {
                rand.Add(metode.metoda.F.ez() + Teren.Ie.Valoare);
            }

            return string.Join(metode.metoda.F.bz(), rand);
        }
    }

    /// <summary>
    /// A new array on each read, in fixed order; EsteModificat and descendant walks go through
    /// exactly these five nodes.
    /// </summary>
    public override IEnumerable<EntitateVM> Copii => new EntitateVM[] { Teren, Plan, Parcele, Cladiri, Inscrieri };

    /// <summary>Documentul este modificat dacă oricare dintre copii este modificat (vezi <see cref="EntitateVM.Copii"/>).</summary>
    public override bool EsteModificat => Copii.Any(e => e.EsteModificat);

    public event Action<EntitateVM, Camp?>? Modificat;

    /// <summary>
    /// Single notification point: every add, delete and annotate method ends here, so the property
    /// notice and the Modificat event fire once for each operation.
    /// </summary>
    internal void Schimba(EntitateVM e, Camp? camp)
    {
        Anunta(metode.metoda.F.BBg());
        Modificat?.Invoke(e, camp);
    }

    /// <summary>Subnodul cu numele dat.</summary>
    public override EntitateVM? Subentitate(string nume) => nume.ToLowerInvariant() switch
    {
        var s when s == metode.metoda.F.bj() => Teren,
        var s when s == metode.metoda.F.bk() => Parcele,
        var s when s == metode.metoda.F.bd() => Cladiri,
        var s when s == metode.metoda.F.bi() => Inscrieri,
        _ => null
    };

    /// <summary>Câmpul se caută întâi în document, apoi în teren.</summary>
    public override Camp? GasesteCamp(string cale) => base.GasesteCamp(cale) ?? Teren.GasesteCamp(cale);

    /// <summary>
    /// Modificarea unui contur actualizează automat suprafața terenului sau a clădirii;
    /// la un teren cu o singură parcelă de aceeași suprafață, și pe cea a parcelei.
    /// </summary>
    private void Contur_Schimbat(ConturVM contur)
    {
        // While Istoric.SeAplica is true, the area fields are left unchanged; the upward notice,
        // the redraw and Schimba below still run.
        if (!Istoric.SeAplica)
        {
            CampText? camp = contur.Entitate switch
            {
                TerenVM t => t.Suprafata,
                CladireVM c => c.Suprafata,
                _ => null
            };
            // The area is formatted with the invariant culture and compared as text, so 1234.5
            // becomes "1234.5" and a field holding "1234.50" counts as different and is
            // overwritten.
            string valoare = contur.Suprafata.ToString(CultureInfo.InvariantCulture);
            if (camp != null && camp.Valoare != valoare)
            {
                // The previous land area is kept to tell whether the only parcel matched it: land
                // 500 with one parcel of 500 and a contour now at 520 sets both to 520, but a
                // parcel of 480 stays as it is.
                string vechi = camp.Valoare;
                camp.SeteazaAutomat(valoare, metode.metoda.F.cL());

                if (contur.Entitate is TerenVM && Parcele.Elemente.Count == 1
                    && Parcele.Elemente[0].Suprafata.Valoare == vechi)
                {
                    Parcele.Elemente[0].Suprafata.SeteazaAutomat(valoare, metode.metoda.F.cM());
                }
            }
        }

        contur.Entitate.AnuntaModificareInSus();
        Plan.CereRedesenare();
        Schimba(contur.Entitate, null);
    }

    // -------------------------------------------------------------- CRUD ENTITĂŢI

    /// <summary>Numărul liber este cel mai mare al parcelelor existente, plus unu.</summary>
    public ParcelaVM AdaugaParcela()
    {
        // NumberStyles.None rejects signs, spaces and separators, so such numbers and non-numeric
        // ones count as 0. Parcels "1", "3" and "A" give 3 + 1 = 4; an empty group gives 0 + 1 =
        // 1.
        int nr = Parcele.Elemente
            .Select(p => int.TryParse(p.Numar.Valoare, NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0)
            .DefaultIfEmpty(0).Max() + 1;
        var p = new ParcelaVM(new DxfClasses.Parcel
        {
            intravilan = Teren.Adresa.Intravilan.Valoare,
            number = nr.ToString(CultureInfo.InvariantCulture)
        }, _n)
        { EsteNou = true };

        Parcele.Elemente.Add(p);
        // Recorded after the add, so Count - 1 is the new element's index.
        Istoric.Inregistreaza(Parcele.Elemente, p, Parcele.Elemente.Count - 1, true, Parcele, metode.metoda.F.cN());
        Parcele.ReanuntaElemente();
        Schimba(p, null);
        return p;
    }

    /// <summary>Ștergerea unei parcele care nu e nouă marchează grupul ca având ștergeri.</summary>
    public void StergeParcela(ParcelaVM parcela)
    {
        // The index is read before removal so the history can put the element back in the same
        // place; an element not in the list makes Remove fail, and nothing is recorded.
        int poz = Parcele.Elemente.IndexOf(parcela);
        if (!Parcele.Elemente.Remove(parcela))
        {
            return;
        }

        Istoric.Inregistreaza(Parcele.Elemente, parcela, poz, false, Parcele, metode.metoda.F.cO());
        // A deleted element that was added in this session is not a loss from the saved model, so
        // the flag stays unchanged.
        if (!parcela.EsteNou)
        {
            Parcele.AreStergeri = true;
        }

        Parcele.ReanuntaElemente();
        Schimba(Parcele, null);
    }

    /// <summary>Legătura inițială este cu terenul documentului.</summary>
    public InscriereVM AdaugaInscriere()
    {
        // The new registration starts with one link to the land, using the land id the model holds
        // now.
        var i = new InscriereVM(new DxfClasses.Registration
        {
            registrationXEntities =
            {
                new DxfClasses.RegistrationXEntity(metode.metoda.F.bj(), Model.land.landId)
            }
        }, Model, _n)
        { EsteNou = true };

        Inscrieri.Elemente.Add(i);
        Istoric.Inregistreaza(Inscrieri.Elemente, i, Inscrieri.Elemente.Count - 1, true, Inscrieri, metode.metoda.F.cP());
        Inscrieri.ReanuntaElemente();
        Schimba(i, null);
        return i;
    }

    /// <summary>
    /// Copia cuprinde legăturile bifate, actul și persoanele sursei și este pusă
    /// imediat după ea.
    /// </summary>
    public InscriereVM DuplicaInscriere(InscriereVM sursa)
    {
        // The copy starts from a new Registration built from the source's original, then receives
        // the source's edited values, so unsaved edits carry over.
        var original = new DxfClasses.Registration(sursa.Original);

        sursa.Actualizeaza(original, Model);

        // Only checked links are copied, and land links are retargeted to the current land id.
        original.registrationXEntities = sursa.Legaturi.Where(l => l.Bifa.Valoare)
            .Select(CreeazaLegatura)
            .ToList();

        // Deed and persons are new objects built from the source's own, then overwritten with its
        // edited values.
        original.deed = new DxfClasses.Deed(sursa.Act.Original);
        sursa.Act.ScrieIn(original.deed);

        original.Persons = sursa.Persoane
            .Select(p =>
            {
                var op = new DxfClasses.Person(p.Original);
                p.ScrieIn(op);
                return op;
            })
            .ToList();

        var i = new InscriereVM(original, Model, _n) { EsteNou = true };

        // Inserted right after the source; if the source is not in the list, IndexOf gives -1 and
        // the copy goes to position 0.
        int poz = Inscrieri.Elemente.IndexOf(sursa) + 1;
        Inscrieri.Elemente.Insert(poz, i);
        Istoric.Inregistreaza(Inscrieri.Elemente, i, poz, true, Inscrieri, metode.metoda.F.cQ());
        Inscrieri.ReanuntaElemente();
        Schimba(i, null);
        return i;
    }

    /// <summary>Ștergerea unei înscrieri care nu e nouă marchează grupul ca având ștergeri.</summary>
    public void StergeInscriere(InscriereVM inscriere)
    {
        int poz = Inscrieri.Elemente.IndexOf(inscriere);
        if (!Inscrieri.Elemente.Remove(inscriere))
        {
            return;
        }

        Istoric.Inregistreaza(Inscrieri.Elemente, inscriere, poz, false, Inscrieri, metode.metoda.F.cR());
        if (!inscriere.EsteNou)
        {
            Inscrieri.AreStergeri = true;
        }

        Inscrieri.ReanuntaElemente();
        Schimba(Inscrieri, null);
    }

    public PersoanaVM AdaugaPersoana(InscriereVM inscriere)
    {
        var p = new PersoanaVM(new DxfClasses.Person(), _n) { EsteNou = true };
        inscriere.Persoane.Add(p);
        Istoric.Inregistreaza(inscriere.Persoane, p, inscriere.Persoane.Count - 1, true, inscriere, metode.metoda.F.cS());
        Schimba(p, null);
        return p;
    }

    public void StergePersoana(PersoanaVM persoana)
    {
        // A person whose parent is not a registration is ignored.
        if (persoana.Parinte is not InscriereVM inscriere)
        {
            return;
        }

        int poz = inscriere.Persoane.IndexOf(persoana);
        if (!inscriere.Persoane.Remove(persoana))
        {
            return;
        }

        Istoric.Inregistreaza(inscriere.Persoane, persoana, poz, false, inscriere, metode.metoda.F.cT());
        if (!persoana.EsteNou)
        {
            inscriere.AreStergeri = true;
        }

        Schimba(inscriere, null);
    }

    /// <summary>
    /// Recalculează semnul de ștergeri pentru grupul de parcele, grupul de înscrieri
    /// sau înscrierea dată.
    /// </summary>
    internal void Adnoteaza(EntitateVM e)
    {
        // Parcel and registration groups get their flag recomputed and their elements
        // re-announced; a registration recomputes only from its persons. Any other node is only
        // notified.
        switch (e)
        {
            case GrupVM<ParcelaVM> g:
                g.AreStergeri = AreStergeri(g.Elemente, Model.parcels, p => p.Original);
                g.ReanuntaElemente();
                break;
            case GrupVM<InscriereVM> g:
                g.AreStergeri = AreStergeri(g.Elemente, Model.registrations, i => i.Original);
                g.ReanuntaElemente();
                break;
            case InscriereVM i:
                i.AreStergeri = AreStergeri(i.Persoane, i.Original.Persons, p => p.Original);
                break;
        }

        Schimba(e, null);
    }

    /// <summary>
    /// Un element este nou dacă nu apare printre cele salvate; există ștergeri dacă
    /// un element salvat nu mai apare în listă.
    /// </summary>
    private static bool AreStergeri<TVm, TModel>(IReadOnlyCollection<TVm> elemente, IEnumerable<TModel>? salvate,
        Func<TVm, TModel?> original)
        where TVm : EntitateVM
        where TModel : class
    {
        // Null entries in the saved list are ignored, and a null list counts as empty, so every
        // element becomes new and the result is false.
        var ramase = (salvate ?? Enumerable.Empty<TModel>()).Where(a => a != null).ToList();
        foreach (var e in elemente)
        {
            // Each element's EsteNou is rewritten here: it is set to false only when its original
            // is, by reference, one of the saved objects.
            e.EsteNou = !ramase.Any(a => ReferenceEquals(a, original(e)));
        }

        // Saved [A, B] against elements with originals [B, C] marks C as new and returns true,
        // because A no longer appears.
        return ramase.Any(a => elemente.All(e => !ReferenceEquals(original(e), a)));
    }

    /// <summary>
    /// Scrie valorile editate în model, înlocuiește listele de parcele, persoane și
    /// înscrieri dacă s-au schimbat și mută documentul pe noul număr, dacă există.
    /// </summary>
    public void AplicaInModel()
    {
        // The land is written first, then parcels, buildings and registrations, and the id move
        // comes only after all lists are in the model.
        Teren.ScrieLaOriginal(Model, Model.land);

        foreach (ParcelaVM p in Parcele.Elemente)
        {
            p.Asociaza(p.Original);
        }

        var parcele = Parcele.Elemente.Select(p => p.Original).ToList();
        // The model list is replaced only when its members or their order differ from the edited
        // list.
        if (!Model.parcels.SequenceEqual(parcele))
        {
            Model.parcels = parcele;
        }

        foreach (CladireVM c in Cladiri.Elemente)
        {
            c.ScrieIn(c.Original);
        }

        foreach (InscriereVM i in Inscrieri.Elemente)
        {
            i.Actualizeaza(i.Original, Model);
            // The deed is reattached from the act node before the values are written into it.
            i.Original.deed = i.Act.Original;
            i.Act.ScrieIn(i.Original.deed);
            foreach (PersoanaVM p in i.Persoane)
            {
                p.ScrieIn(p.Original);
            }

            var persoane = i.Persoane.Select(p => p.Original).ToList();
            // A null person list is always replaced, even with an empty one.
            if (i.Original.Persons == null || !i.Original.Persons.SequenceEqual(persoane))
            {
                i.Original.Persons = persoane;
            }
        }

        var inscrieri = Inscrieri.Elemente.Select(i => i.Original).ToList();
        if (!Model.registrations.SequenceEqual(inscrieri))
        {
            Model.registrations = inscrieri;
        }

        if (Teren.IdNou is { } id)
        {
            Model.MutaPeId(id);
        }

        // Written values become the saved state first; the two notices follow so displays read the
        // saved state.
        Reinnoieste();
        Anunta(metode.metoda.F.BBg());
        Anunta(metode.metoda.F.BbM());
    }

    /// <summary>
    /// Copia modelului cu valorile curente, separată de arbore. Tabelul
    /// <paramref name="harta"/> leagă fiecare obiect copiat de nodul din care provine.
    /// </summary>
    public DocumentManager.CGXmlDoc ConstruiesteCopie(IDictionary<object, EntitateVM> harta)
    {
        // Shallow clones are new objects whose inner references stay shared unless cloned here
        // too. The address, links, deed, persons and their addresses are cloned so writing edited
        // values leaves the model's objects unchanged. harta maps each clone to the node it came
        // from.
        var copie = Clonare.Superficial(Model);

        harta[copie] = this;

        copie.land = Clonare.Superficial(Model.land);
        // A missing address becomes a new empty one so the land values have somewhere to go.
        copie.land.address = Clonare.Superficial(Model.land.address ?? new DxfClasses.Address());
        Teren.ScrieLaOriginal(copie, copie.land);
        harta[copie.land] = Teren;
        harta[copie.land.address] = Teren.Adresa;

        copie.parcels = Parcele.Elemente.Select(e =>
        {
            var p = Clonare.Superficial(e.Original);
            e.Asociaza(p);
            harta[p] = e;
            return p;
        }).ToList();

        copie.buildings = Cladiri.Elemente.Select(e =>
        {
            var c = Clonare.Superficial(e.Original);
            e.ScrieIn(c);
            harta[c] = e;
            return c;
        }).ToList();

        copie.registrations = Inscrieri.Elemente.Select(e =>
        {
            var r = Clonare.Superficial(e.Original);
            e.Actualizeaza(r, copie);
            r.registrationXEntities = (r.registrationXEntities ?? new List<DxfClasses.RegistrationXEntity>())
                .Select(Clonare.Superficial).ToList();
            foreach (DxfClasses.RegistrationXEntity x in r.registrationXEntities)
            {
                // Every link maps to its registration node, not to a link node.
                harta[x] = e;
            }

            r.deed = Clonare.Superficial(e.Act.Original);
            e.Act.ScrieIn(r.deed);
            harta[r.deed] = e.Act;

            r.Persons = e.Persoane.Select(p =>
            {
                var op = Clonare.Superficial(p.Original);
                op.Address = Clonare.Superficial(p.Original.Address ?? new DxfClasses.Address());
                p.ScrieIn(op);
                harta[op] = p;
                harta[op.Address] = p.Adresa;
                return op;
            }).ToList();

            harta[r] = e;
            return r;
        }).ToList();

        // The copy moves to the new id, as AplicaInModel does for the model.
        if (Teren.IdNou is { } id)
        {
            copie.MutaPeId(id);
        }

        return copie;
    }

    /// <summary>Înlocuiește nomenclatoarele documentului și reîmprospătează toate nodurile.</summary>
    public void AplicaNomenclatoare(InstantaneuNomenclatoare n)
    {
        // Stored first so nodes created later receive the new snapshot; the groups are then
        // updated, and every descendant is redisplayed last.
        _n = n;
        Teren.Adresa.ActualizeazaInstantaneuNomenclatoare(n);
        foreach (ParcelaVM p in Parcele.Elemente)
        {
            p.ActualizeazaInstantaneuNomenclatoare(n);
        }

        foreach (CladireVM c in Cladiri.Elemente)
        {
            c.ActualizeazaInstantaneuNomenclatoare(n);
        }

        foreach (InscriereVM i in Inscrieri.Elemente)
        {
            i.ActualizeazaInstantaneuNomenclatoare(n);
        }

        foreach (EntitateVM e in CuDescendentii())
        {
            e.AnuntaReafisare();
        }
    }

    /// <summary>După scrierea în model, valorile scrise devin cele salvate: câmpuri, entități noi, ștergeri, contururi.</summary>
    private void Reinnoieste() => MarcheazaSalvat();

    /// <summary>Calea sau numărul documentului s-au schimbat: titlul și rezumatul se reafișează.</summary>
    internal void Reconstruieste() => AnuntaReafisare();

    /// <summary>Problemele s-au împărțit: se refac nivelurile și insignele pe tot arborele.</summary>
    internal void NotificaProbleme() => RecalculeazaAgregate();

    /// <summary>Legătura de teren primește numărul terenului din document.</summary>
    private DxfClasses.RegistrationXEntity CreeazaLegatura(LegaturaVM e) =>
        new DxfClasses.RegistrationXEntity(e.TipTinta,
            e.TipTinta == metode.metoda.F.bj() ? Model.land.landId : e.IdTinta);
}
