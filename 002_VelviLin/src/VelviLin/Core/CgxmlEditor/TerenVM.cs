/*
 * Turns a document's land record into fields, plus a child address view model and an outline view
 * model. The constructor builds the fields from document.land and the document's electronic ID,
 * creates the address with the land type, and sets the checkbox labels. Change tracking and
 * marking as saved cover both the fields and the outline. ScrieLaOriginal writes fields, outline
 * and address back to the model. The address is reached as the only child, or by folder name
 * through Subentitate.
 */
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

public sealed class TerenVM:EntitateVM
{
    public TerenVM(Document document,Nomenclatoare.InstantaneuNomenclatoare n,EntitateVM parinte)
    {
        Original=document.land;
        DocumentModel=document;
        Parinte=parinte;
        Land teren=document.land;
        // The land ID must be an integer of at least 1 and is required.
        IdTeren=Camp(new CampText(Loc.Litere.Get("ParcelId"),Loc.Litere.Get("ParcelIdNecesar"),teren.landId.ToString(System.Globalization.CultureInfo.InvariantCulture)){Format=FormatText.Intreg,Minim=1,Obligatoriu=true,Ajutor=Loc.Litere.Get("AjutorParcelId")});
        // The ID stays unlocked only when the parent is a DocumentCgxmlVM with DinSector false.
        // Any other parent, or none, locks it.
        if((parinte as DocumentCgxmlVM)?.DinSector ?? true) IdTeren.Blocheaza(Loc.Motive.Get("TerenSector"));
        Sector=Camp(new CampText(Loc.Litere.Get("Sector"),Loc.Litere.Get("SectorNecesar"),teren.sectorId){DoarCitire=true,Ajutor=Loc.Litere.Get("AjutorSector")});
        Suprafata=Camp(new CampText(Loc.Litere.Get("Area"),Loc.Litere.Get("AreaNecesara"),teren.Area.ToString(System.Globalization.CultureInfo.InvariantCulture)){DoarCitire=true,Ajutor=Loc.Litere.Get("AjutorArea")});
        SuprafataActe=Camp(new CampText(Loc.Litere.Get("LegalArea"),Loc.Litere.Get("LegalAreaNecesar"),teren.legalArea){Format=FormatText.Zecimal});
        Imprejmuit=Camp(new CampBifa(Loc.Litere.Get("Fenced"),Loc.Litere.Get("Fenced"),teren.enclosed));
        Cooperativizat=Camp(new CampBifa(Loc.Litere.Get("PartOfCoop"),Loc.Litere.Get("PartOfCoop"),teren.coarea));
        Ie=Camp(new CampText(Loc.Litere.Get("Ie"),Loc.Litere.Get("IeNecesar"),document.electronicID));
        Observatii=Camp(new CampText(Loc.Litere.Get("Observatii"),Loc.Litere.Get("ObservatiiNecesar"),teren.notes){Multilinie=true});
        NrCadastralVechi=Camp(new CampText(Loc.Litere.Get("NrCadVechi"),Loc.Litere.Get("NrCadVechiNecesar"),teren.paperCadNo));
        NrCfVechi=Camp(new CampText(Loc.Litere.Get("NrCfVechi"),Loc.Litere.Get("NrCfVechiNecesar"),teren.paperLbNo));
        NrTopo=Camp(new CampText(Loc.Litere.Get("NrTopo"),Loc.Litere.Get("NrTopoNecesar"),teren.TopoNo));
        // A land with no address gets a new empty Address to edit. ScrieLaOriginal attaches it to
        // the model only if it was edited.
        Adresa=new AdresaVM(teren.address ?? new Address(),Loc.Litere.Get("Address"),n,this,TipAdresa.Teren);
        Contur=new ConturVM(this,teren.Vertices);
        ActualizeazaEticheteBifa();
    }

    protected override void LaSchimbareCamp(Camp camp)
    {
        if(ReferenceEquals(camp,Imprejmuit) || ReferenceEquals(camp,Cooperativizat)) ActualizeazaEticheteBifa();
        base.LaSchimbareCamp(camp);
    }

    /// <summary>
    /// Each checkbox label switches between a ticked text and a reason text. It runs at
    /// construction and after either box changes.
    /// </summary>
    private void ActualizeazaEticheteBifa()
    {
        Imprejmuit.Eticheta=Imprejmuit.Valoare ? Loc.Litere.Get("Imprejmuit") : Loc.Litere.Get("ImprejmuitReason");
        Cooperativizat.Eticheta=Cooperativizat.Valoare ? Loc.Litere.Get("PartOfCoop") : Loc.Litere.Get("PartOfCoopReason");
    }

    public Land Original { get; }

    internal Document DocumentModel { get; }
    /// <summary>
    /// A new ID is offered only when the field was edited, is unlocked, and parses to an integer of
    /// at least 1; otherwise the value is null. For example, an edit to 0 gives null.
    /// </summary>
    internal int? IdNou=>IdTeren.EsteModificat && !IdTeren.EsteBlocat && IdTeren.Intreg is {} id && id>=1 ? id : null;

    public CampText IdTeren { get; }

    public CampText Sector { get; }

    public CampText Suprafata { get; }

    public CampText SuprafataActe { get; }

    public CampBifa Imprejmuit { get; }

    public CampBifa Cooperativizat { get; }

    public CampText Ie { get; }

    public CampText Observatii { get; }

    public CampText NrCadastralVechi { get; }

    public CampText NrCfVechi { get; }

    public CampText NrTopo { get; }

    public AdresaVM Adresa { get; }

    public ConturVM Contur { get; }

    /// <summary>
    /// Edits to the outline count as modifications, as do field edits.
    /// </summary>
    public override bool EsteModificat=>base.EsteModificat || Contur.EsteModificat;

    internal override void MarcheazaSalvat()
    {
        Contur.MarcheazaSalvat();
        // The outline is marked saved before the fields.
        base.MarcheazaSalvat();
    }

    public override TipEntitate Tip=>TipEntitate.Teren;

    public override string Titlu=>Loc.Litere.Get("Teren");

    public override string Pictograma=>Loc.Pictograme.Get("Land");

    public override string Rezumat
    {
        // Shows the area with its unit, then the legal area with its unit if set, then the
        // electronic ID after its separator if set.
        get =>Suprafata.Valoare+Loc.Litere.Get("UmMp")+(SuprafataActe.EsteGol ? Loc.Litere.Get("None"): Loc.Separatori.Get("List")+SuprafataActe.Valoare+Loc.Litere.Get("UmMp"))+(Ie.EsteGol ? Loc.Litere.Get("None"): Loc.Separatori.Get("Ie")+Ie.Valoare);
    }

    public override IEnumerable<EntitateVM> Copii=>new EntitateVM[] {Adresa};

    public override EntitateVM Subentitate(string nume)
    {
        if(!string.Equals(nume,Loc.Foldere.Get("Adresa"),StringComparison.OrdinalIgnoreCase)) return null;
        return Adresa;
    }

    /// <summary>
    /// Writes the modified fields to the given land and document. The land ID, sector and area are
    /// not written here, and the outline's ScrieIn is called every time.
    /// </summary>
    internal void ScrieLaOriginal(Document document,Land teren)
    {
        if(SuprafataActe.EsteModificat) teren.legalArea=SuprafataActe.ValoareModel;
        if(Imprejmuit.EsteModificat) teren.enclosed=Imprejmuit.Valoare;
        if(Cooperativizat.EsteModificat) teren.coarea=Cooperativizat.Valoare;
        if(Ie.EsteModificat) document.electronicID=Ie.ValoareModel;
        if(Observatii.EsteModificat) teren.notes=Observatii.ValoareModel;
        if(NrCadastralVechi.EsteModificat) teren.paperCadNo=NrCadastralVechi.ValoareModel;
        if(NrCfVechi.EsteModificat) teren.paperLbNo=NrCfVechi.ValoareModel;
        if(NrTopo.EsteModificat) teren.TopoNo=NrTopo.ValoareModel;
        Contur.ScrieIn(teren);
        // A land without an address gets one only when the address was edited.
        if(teren.address!=null || Adresa.EsteModificat) Adresa.Asociaza(teren.address ??= new Address());
    }
}
