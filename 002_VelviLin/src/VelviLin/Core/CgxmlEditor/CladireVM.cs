/*
 * Wraps one Building as an editor node tied to a land ID, which is used only in the title. The
 * constructor turns numeric model values into text fields and builds a ConturVM over the vertices.
 * Measured area and the IE number are read-only and are never written back. Change tracking, save
 * marking and ScrieIn cover the contour as well as the fields, so an edit to either makes the
 * building count as modified.
 */
using System.Globalization;
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>O clădire a imobilului, cu conturul ei.</summary>
public sealed class CladireVM : EntitateVM
{
    private readonly int _idTeren;

    public CladireVM(Building cladire, int idTeren, Nomenclatoare.InstantaneuNomenclatoare n)
    {
        Original = cladire;
        _idTeren = idTeren;
        Numar = Camp(new CampText(Loc.Litere.Get("BuildNo"), Loc.Litere.Get("BuildNoNecesar"), cladire.buildNo.ToString(CultureInfo.InvariantCulture)) { Format = FormatText.Intreg, Minim = 1, Obligatoriu = true });
        Destinatie = Camp(new CampLista(Loc.Litere.Get("BuildingDestination"), Loc.Litere.Get("BuildingDestinationNecesar"), n.Lista(Nomenclatoare.Liste.DestinatieConstructie), cladire.buildingDestination) { Obligatoriu = true });
        // Area is formatted with InvariantCulture, so a fractional value keeps a dot as its
        // decimal separator whatever the UI culture is.
        Suprafata = Camp(new CampText(Loc.Litere.Get("Area"), Loc.Litere.Get("AreaNecesara"), cladire.Area.ToString(CultureInfo.InvariantCulture)) { DoarCitire = true, Format = FormatText.Intreg });
        SuprafataActe = Camp(new CampText(Loc.Litere.Get("LegalArea"), Loc.Litere.Get("LegalAreaNecesar"), cladire.legalArea) { Format = FormatText.Zecimal });
        Niveluri = Camp(new CampText(Loc.Litere.Get("LevelsNo"), Loc.Litere.Get("LevelsNoNecesar"), cladire.levelsNo.ToString(CultureInfo.InvariantCulture)) { Format = FormatText.Intreg, Minim = 1 });
        Legala = Camp(new CampBifa(Loc.Litere.Get("IsLegal"), Loc.Litere.Get("IsLegalNecesar"), cladire.isLegal));
        Observatii = Camp(new CampText(Loc.Litere.Get("Observatii"), Loc.Litere.Get("ObservatiiNecesar"), cladire.notes) { Multilinie = true });
        NrCadastralVechi = Camp(new CampText(Loc.Litere.Get("NrCadVechi"), Loc.Litere.Get("NrCadVechiNecesar"), cladire.paperCadNo));
        NrCfVechi = Camp(new CampText(Loc.Litere.Get("NrCfVechi"), Loc.Litere.Get("NrCfVechiNecesar"), cladire.paperLbNo));
        NrTopo = Camp(new CampText(Loc.Litere.Get("NrTopo"), Loc.Litere.Get("NrTopoNecesar"), cladire.TopoNo));
        Ie = Camp(new CampText(Loc.Litere.Get("Ie"), Loc.Litere.Get("IeNecesar"), cladire.e2Identifier) { DoarCitire = true });
        Contur = new ConturVM(this, cladire.Vertices);
    }

    public Building Original { get; }
    public CampText Numar { get; }
    public CampLista Destinatie { get; }
    public CampText Suprafata { get; }
    public CampText SuprafataActe { get; }
    public CampText Niveluri { get; }
    public CampBifa Legala { get; }
    public CampText Observatii { get; }
    public CampText NrCadastralVechi { get; }
    public CampText NrCfVechi { get; }
    public CampText NrTopo { get; }
    public CampText Ie { get; }
    public ConturVM Contur { get; }

    public override TipEntitate Tip => TipEntitate.Cladire;
    /// <summary>
    /// Land ID 105 and building number "3" give "105-C3". The title follows the field as edited,
    /// not the model value.
    /// </summary>
    public override string Titlu => $"{_idTeren}-C{Numar.Valoare}";
    public override string Pictograma => Loc.Pictograme.Get("Building");
    /// <summary>
    /// A missing destination choice interpolates as nothing, so an area of 120 gives ", 120 mp".
    /// </summary>
    public override string Rezumat => $"{Destinatie.Ales?.Denumire}{Loc.Separatori.Get("List")}{Suprafata.Valoare}{Loc.Litere.Get("UmMp")}";
    public override bool EsteModificat => base.EsteModificat || Contur.EsteModificat;

    /// <summary>
    /// The contour is reset too because EsteModificat ORs it in. Resetting only the fields would
    /// leave the building counted as modified after a save.
    /// </summary>
    internal override void MarcheazaSalvat()
    {
        Contur.MarcheazaSalvat();
        base.MarcheazaSalvat();
    }

    /// <summary>Scrie în clădire doar câmpurile modificate și conturul, dacă s-a mutat.</summary>
    internal void ScrieIn(Building cladire)
    {
        // Integer fields are written only when their text yields a value. A modified but
        // unparsable number leaves the model's buildNo or levelsNo unchanged.
        if (Numar.EsteModificat && Numar.Intreg is { } nr) cladire.buildNo = nr;
        if (Destinatie.EsteModificat) cladire.buildingDestination = Destinatie.Cod;
        if (SuprafataActe.EsteModificat) cladire.legalArea = SuprafataActe.ValoareModel;
        if (Niveluri.EsteModificat && Niveluri.Intreg is { } niv) cladire.levelsNo = niv;
        if (Legala.EsteModificat) cladire.isLegal = Legala.Valoare;
        if (Observatii.EsteModificat) cladire.notes = Observatii.ValoareModel;
        if (NrCadastralVechi.EsteModificat) cladire.paperCadNo = NrCadastralVechi.ValoareModel;
        if (NrCfVechi.EsteModificat) cladire.paperLbNo = NrCfVechi.ValoareModel;
        if (NrTopo.EsteModificat) cladire.TopoNo = NrTopo.ValoareModel;
        // The contour gets its own ScrieIn call on every save, with no check here, so any decision
        // about writing vertices is made inside ConturVM.
        Contur.ScrieIn(cladire);
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n) => Destinatie.Lista = n.Lista(Nomenclatoare.Liste.DestinatieConstructie);
}
