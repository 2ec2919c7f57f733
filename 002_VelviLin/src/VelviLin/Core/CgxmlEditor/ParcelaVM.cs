/*
 * Turns a Parcel model into fields for the cadastral number, use category, intravilan flag, area,
 * land plot and parcel numbers, title number, notes and older reference numbers. The constructor
 * reads each field from the model, and Asociaza writes back only the fields that were modified.
 * ActualizeazaInstantaneuNomenclatoare replaces the use-category list when the snapshot changes.
 * No field change here affects another field.
 */
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

public sealed class ParcelaVM:EntitateVM
{
    public ParcelaVM(Parcel parcela,Nomenclatoare.InstantaneuNomenclatoare n)
    {
        Original=parcela;
        Numar=Camp(new CampText(Loc.Litere.Get("NrCadParcela"),Loc.Litere.Get("NrCadParcelaNecesar"),parcela.number){Format=FormatText.Intreg,Ajutor=Loc.Litere.Get("AjutorNrCadParcela")});
        Folosinta=Camp(new CampLista(Loc.Litere.Get("FolosintaParcela"),Loc.Litere.Get("FolosintaParcelaNecesar"),n.Lista(Nomenclatoare.Grupuri.Folosinte),parcela.useCat));
        Intravilan=Camp(new CampBifa(Loc.Litere.Get("Intravilan"),Loc.Litere.Get("Intravilan"),parcela.intravilan));
        // The area is formatted with the invariant culture, so the text does not depend on the
        // user's locale. It is read-only and checked as an integer.
        Suprafata=Camp(new CampText(Loc.Litere.Get("Area"),Loc.Litere.Get("AreaParcelaNecesara"),parcela.Area.ToString(System.Globalization.CultureInfo.InvariantCulture)){DoarCitire=true,Ajutor=Loc.Litere.Get("AjutorAreaParcela"),Format=FormatText.Intreg});
        Tarla=Camp(new CampText(Loc.Litere.Get("LandPlotNo"),Loc.Litere.Get("LandPlotNoNecesar"),parcela.landPlotNo));
        NrParcela=Camp(new CampText(Loc.Litere.Get("ParcelNo"),Loc.Litere.Get("ParcelNoNecesar"),parcela.parcelNo));
        NrTitlu=Camp(new CampText(Loc.Litere.Get("TitleNo"),Loc.Litere.Get("TitleNoNecesar"),parcela.titleNo));
        Observatii=Camp(new CampText(Loc.Litere.Get("Observatii"),Loc.Litere.Get("ObservatiiNecesar"),parcela.notes){Multilinie=true});
        NrCadastralVechi=Camp(new CampText(Loc.Litere.Get("NrCadVechi"),Loc.Litere.Get("NrCadVechiNecesar"),parcela.paperCadNo));
        NrCfVechi=Camp(new CampText(Loc.Litere.Get("NrCfVechi"),Loc.Litere.Get("NrCfVechiNecesar"),parcela.paperLbNo));
        NrTopo=Camp(new CampText(Loc.Litere.Get("NrTopo"),Loc.Litere.Get("NrTopoNecesar"),parcela.TopoNo));
        // The identifier is read-only, and Asociaza never writes it back.
        Ie=Camp(new CampText(Loc.Litere.Get("Ie"),Loc.Litere.Get("IeParcelaNecesar"),parcela.e2Identifier){DoarCitire=true,Ajutor=Loc.Litere.Get("AjutorIeParcela")});
    }

    public Parcel Original { get; }

    public CampText Numar { get; }

    public CampLista Folosinta { get; }

    public CampBifa Intravilan { get; }

    public CampText Suprafata { get; }

    public CampText Tarla { get; }

    public CampText NrParcela { get; }

    public CampText NrTitlu { get; }

    public CampText Observatii { get; }

    public CampText NrCadastralVechi { get; }

    public CampText NrCfVechi { get; }

    public CampText NrTopo { get; }

    public CampText Ie { get; }

    public override TipEntitate Tip=>TipEntitate.Parcela;
    public override string Pictograma=>Loc.Pictograme.Get("Parcel");
    /// <summary>
    /// When the number is empty, the title uses the parcel's 1-based position in its parent group;
    /// the third parcel, for example, shows 3 between the label and the closing text. With no such
    /// parent, or if the parcel is not found in the group, it shows 0.
    /// </summary>
    public override string Titlu=>Numar.EsteGol ? Loc.Litere.Get("ParcelaNrGol")+((Parinte as GrupVM<ParcelaVM>)?.Elemente.IndexOf(this)+1 ?? 0)+Loc.Litere.Get("ParcelaNrGolClose"): Loc.Litere.Get("ParcelaNrGol")+Numar.Valoare;

    public override string Rezumat
    {
        // Shows the use category or an unknown label, the list separator, the area with the
        // square-metre unit, then the intravilan or extravilan text.
        get =>$"{Folosinta.Ales?.Denumire ?? Loc.Litere.Get("FolosintaNecunoscuta")}{Loc.Separatori.Get("List")}{Suprafata.Valoare}{Loc.Litere.Get("UmMp")}{(Intravilan.Valoare ? Loc.Litere.Get("Intravilan"): Loc.Litere.Get("Extravilan"))}";
    }

    internal void Asociaza(Parcel parcela)
    {
        if(Numar.EsteModificat) parcela.number=Numar.ValoareModel;
        // The area is written only when it was modified and parses as an integer. Otherwise the
        // model keeps its previous value.
        if(Suprafata.EsteModificat && Suprafata.Intreg is{} supr) parcela.Area=supr;
        if(Folosinta.EsteModificat) parcela.useCat=Folosinta.Cod;
        if(Intravilan.EsteModificat) parcela.intravilan=Intravilan.Valoare;
        if(Tarla.EsteModificat) parcela.landPlotNo=Tarla.ValoareModel;
        if(NrParcela.EsteModificat) parcela.parcelNo=NrParcela.ValoareModel;
        if(NrTitlu.EsteModificat) parcela.titleNo=NrTitlu.ValoareModel;
        if(Observatii.EsteModificat) parcela.notes=Observatii.ValoareModel;
        if(NrCadastralVechi.EsteModificat) parcela.paperCadNo=NrCadastralVechi.ValoareModel;
        if(NrCfVechi.EsteModificat) parcela.paperLbNo=NrCfVechi.ValoareModel;
        if(NrTopo.EsteModificat) parcela.TopoNo=NrTopo.ValoareModel;
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n)
    {
        Folosinta.Lista=n.Lista(Nomenclatoare.Grupuri.Folosinte);
    }
}
