/*
 * Wraps one Person as an editor node with name, ID code and identity-document fields, three flags,
 * two reference-list fields and a child address node. A person without an address still gets an
 * AdresaVM over a new, detached Address, so the tree always shows one. The model receives that
 * address only when ScrieIn finds something to write. ActualizeazaInstantaneuNomenclatoare
 * refreshes the person's own lists and then the address's lists.
 */
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>O persoană a unei înscrieri, cu adresa ei.</summary>
public sealed class PersoanaVM : EntitateVM
{
    public PersoanaVM(Person persoana, Nomenclatoare.InstantaneuNomenclatoare n)
    {
        Original = persoana;
        Nume = Camp(new CampText(Loc.Litere.Get("LastName"), Loc.Litere.Get("LastNameNecesar"), persoana.LastName) { Obligatoriu = true });
        Prenume = Camp(new CampText(Loc.Litere.Get("FirstName"), Loc.Litere.Get("FirstNameNecesar"), persoana.FirstName));
        Cnp = Camp(new CampText(Loc.Litere.Get("IdCode"), Loc.Litere.Get("IdCodeNecesar"), persoana.IdCode));
        PersoanaFizica = Camp(new CampBifa(Loc.Litere.Get("IsPhysical"), Loc.Litere.Get("IsPhysicalNecesar"), persoana.IsPhysical));
        TipAct = Camp(new CampLista(Loc.Litere.Get("IdCardType"), Loc.Litere.Get("IdCardTypeNecesar"), n.Lista(Nomenclatoare.Liste.TipActIdentitate), persoana.IdCardType));
        Serie = Camp(new CampText(Loc.Litere.Get("IdCardSerialNo"), Loc.Litere.Get("IdCardSerialNoNecesar"), persoana.IdCardSerialNo));
        NumarAct = Camp(new CampText(Loc.Litere.Get("IdCardNumber"), Loc.Litere.Get("IdCardNumberNecesar"), persoana.IdCardNumber));
        Cetatenie = Camp(new CampLista(Loc.Litere.Get("CitizenshipCountry"), Loc.Litere.Get("CitizenshipCountryNecesar"), n.Lista(Nomenclatoare.Liste.Tara), persoana.CitizenshipCountry));
        Identificat = Camp(new CampBifa(Loc.Litere.Get("Identified"), Loc.Litere.Get("IdentifiedNecesar"), persoana.Identified));
        Decedat = Camp(new CampBifa(Loc.Litere.Get("Defunct"), Loc.Litere.Get("DefunctNecesar"), persoana.Defunct));
        // The new Address is not assigned to persoana.Address here, so loading a person never adds
        // an address to the model.
        Adresa = new AdresaVM(persoana.Address ?? new Address(), Loc.Litere.Get("Address"), n, this, TipAdresa.Persoana);
    }

    public Person Original { get; }
    public CampText Nume { get; }
    public CampText Prenume { get; }
    public CampText Cnp { get; }
    public CampBifa PersoanaFizica { get; }
    public CampLista TipAct { get; }
    public CampText Serie { get; }
    public CampText NumarAct { get; }
    public CampLista Cetatenie { get; }
    public CampBifa Identificat { get; }
    public CampBifa Decedat { get; }
    public AdresaVM Adresa { get; }

    public override TipEntitate Tip => TipEntitate.Persoana;
    /// <summary>
    /// Last name "Pop" with an empty first name gives "Pop ", which is trimmed to "Pop". When both
    /// are empty, the fallback key "Persoana" has no Litere entry and is returned as is.
    /// </summary>
    public override string Titlu => $"{Nume.Valoare} {Prenume.Valoare}".Trim() is { Length: > 0 } t ? t : Loc.Litere.Get("Persoana");
    public override string Pictograma => Loc.Pictograme.Get("Person");
    public override string Rezumat => Cnp.Valoare;
    public override IEnumerable<EntitateVM> Copii => new EntitateVM[] { Adresa };

    /// <summary>
    /// Matching ignores case, so "adresa" or "ADRESA" finds the address node; any other name
    /// returns null.
    /// </summary>
    public override EntitateVM Subentitate(string nume) =>
        string.Equals(nume, Loc.Foldere.Get("Adresa"), StringComparison.OrdinalIgnoreCase) ? Adresa : null;

    /// <summary>Scrie în persoană doar câmpurile modificate; adresa i se dă doar dacă are ce primi.</summary>
    internal void ScrieIn(Person persoana)
    {
        if (Nume.EsteModificat) persoana.LastName = Nume.ValoareModel;
        if (Prenume.EsteModificat) persoana.FirstName = Prenume.ValoareModel;
        if (Cnp.EsteModificat) persoana.IdCode = Cnp.ValoareModel;
        if (PersoanaFizica.EsteModificat) persoana.IsPhysical = PersoanaFizica.Valoare;
        if (TipAct.EsteModificat) persoana.IdCardType = TipAct.Cod;
        if (Serie.EsteModificat) persoana.IdCardSerialNo = Serie.ValoareModel;
        if (NumarAct.EsteModificat) persoana.IdCardNumber = NumarAct.ValoareModel;
        if (Cetatenie.EsteModificat) persoana.CitizenshipCountry = Cetatenie.Cod;
        if (Identificat.EsteModificat) persoana.Identified = Identificat.Valoare;
        if (Decedat.EsteModificat) persoana.Defunct = Decedat.Valoare;
        // A person loaded without an address whose address fields were not edited keeps Address
        // null. Once an address field changes, a new Address is attached to the person and passed
        // to Asociaza. An address the person already had is always passed to Asociaza.
        if (persoana.Address != null || Adresa.EsteModificat) Adresa.Asociaza(persoana.Address ??= new Address());
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n)
    {
        TipAct.Lista = n.Lista(Nomenclatoare.Liste.TipActIdentitate);
        Cetatenie.Lista = n.Lista(Nomenclatoare.Liste.Tara);
        Adresa.ActualizeazaInstantaneuNomenclatoare(n);
    }
}
