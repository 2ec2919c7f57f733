/*
 * Wraps one Deed from the model as an editor node. The constructor copies its number, date, type,
 * authority and notes into field objects, and ScrieIn later writes back only the fields marked
 * modified. ActualizeazaInstantaneuNomenclatoare swaps in a fresh deed-type list when the
 * reference lists change. Original keeps the Deed the fields were read from.
 */
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>Actul unei înscrieri.</summary>
public sealed class ActVM : EntitateVM
{
    public ActVM(Deed act, Nomenclatoare.InstantaneuNomenclatoare n, EntitateVM parinte)
    {
        Original = act;
        Parinte = parinte;
        // Keys such as "DeedNumber" have no entry in Loc.Litere, so Get returns the key itself as
        // the label.
        Numar = Camp(new CampText(Loc.Litere.Get("DeedNumber"), Loc.Litere.Get("DeedNumberNecesar"), act.DeedNumber));
        Data = Camp(new CampData(Loc.Litere.Get("DeedDate"), Loc.Litere.Get("DeedDateNecesar"), act.DeedDate));
        TipAct = Camp(new CampLista(Loc.Litere.Get("DeedType"), Loc.Litere.Get("DeedTypeNecesar"), n.Lista(Nomenclatoare.Liste.TipAct), act.DeedType));
        Emitent = Camp(new CampText(Loc.Litere.Get("Authority"), Loc.Litere.Get("AuthorityNecesar"), act.Authority));
        Observatii = Camp(new CampText(Loc.Litere.Get("Observatii"), Loc.Litere.Get("ObservatiiNecesar"), act.Notes) { Multilinie = true });
    }

    public Deed Original { get; }
    public CampText Numar { get; }
    public CampData Data { get; }
    public CampLista TipAct { get; }
    public CampText Emitent { get; }
    public CampText Observatii { get; }

    public override TipEntitate Tip => TipEntitate.Act;
    public override string Titlu => Loc.Litere.Get("Act");
    public override string Pictograma => Loc.Pictograme.Get("Deed");
    /// <summary>
    /// Empty parts are dropped before joining. With no type chosen, number "12" and empty date
    /// text, the summary is just "nr. 12", with no leading or trailing separator.
    /// </summary>
    public override string Rezumat => string.Join(Loc.Separatori.Get("List"),
        new[] { TipAct.Ales?.Denumire, Numar.EsteGol ? null : Loc.Separatori.Get("NrSymbol") + Numar.Valoare, Data.Text }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>Scrie în act doar câmpurile modificate.</summary>
    internal void ScrieIn(Deed act)
    {
        if (Numar.EsteModificat) act.DeedNumber = Numar.ValoareModel;
        if (Data.EsteModificat) act.DeedDate = Data.Iso;
        if (TipAct.EsteModificat) act.DeedType = TipAct.Cod;
        if (Emitent.EsteModificat) act.Authority = Emitent.ValoareModel;
        if (Observatii.EsteModificat) act.Notes = Observatii.ValoareModel;
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n) => TipAct.Lista = n.Lista(Nomenclatoare.Liste.TipAct);
}
