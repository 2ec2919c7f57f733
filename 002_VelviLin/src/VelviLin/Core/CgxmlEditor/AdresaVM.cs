/*
 * Turns an Address model into fields for county, administrative unit, locality, street parts,
 * postal code and description, and keeps those fields consistent with each other and with the
 * current nomenclature snapshot. The constructor fills each field from the model. Every later
 * field change passes through LaSchimbareCamp into Actualizeaza, which re-filters lists, clears
 * dependent fields and fills automatic values, then recomputes locks, visibility and required
 * flags. The _seActualizeaza flag stops the changes Actualizeaza makes from re-entering it.
 * Asociaza writes only the modified fields back to an Address, and
 * ActualizeazaInstantaneuNomenclatoare swaps in a new snapshot and reloads the lists.
 */
using DxfClasses;

namespace VelviLin.Core.CgxmlEditor;

public sealed class AdresaVM:EntitateVM
{
    /// <summary>
    /// Postal code written when the address is marked as foreign. Unticking that box clears the
    /// postal code only if it still equals this value.
    /// </summary>
    private const string CodPostalStrainatate="0";

    private readonly string _titlu;
    /// <summary>
    /// Snapshot used for every lookup and list filter. ActualizeazaInstantaneuNomenclatoare
    /// replaces it.
    /// </summary>
    private Nomenclatoare.InstantaneuNomenclatoare _n;
    /// <summary>
    /// Set while Actualizeaza runs, so the field changes it makes itself are not handled a second
    /// time by LaSchimbareCamp.
    /// </summary>
    private bool _seActualizeaza;

    public AdresaVM(Address adresa,string titlu,Nomenclatoare.InstantaneuNomenclatoare n,EntitateVM parinte,TipAdresa tip)
    {
        Original=adresa;
        _titlu=titlu;
        _n=n;
        Parinte=parinte;
        TipAdresa=tip;
        FiltruNomenclatoare filtru=FiltruNomenclatoare.Din(n);
        // The county is not stored on the address. It is derived from the administrative unit in
        // Sirsup and is null when the snapshot does not know that code.
        string judetId=n.Uat(adresa.Sirsup)?.JudetId;
        // The foreign box starts ticked only for a person's address that has a description but no
        // administrative unit. The next line hides the box for other address types.
        InAfaraTarii=Camp(new CampBifa(Loc.Litere.Get("ForeignAddress"),Loc.Litere.Get("ForeignAddress"),tip==TipAdresa.Persoana && string.IsNullOrWhiteSpace(adresa.Sirsup) && !string.IsNullOrWhiteSpace(adresa.Description)){Ajutor=Loc.Litere.Get("AjutorForeignAddress")});
        InAfaraTarii.Vizibil=tip==TipAdresa.Persoana;
        Judet=Camp(new CampLista(Loc.Litere.Get("County"),Loc.Litere.Get("CountyAdrNecesar"),filtru.Judete,judetId){Ajutor=Loc.Litere.Get("AjutorCounty")});
        // Dependent lists are filtered by their parent's code: administrative units by county,
        // localities by administrative unit.
        Uat=Camp(new CampLista(Loc.Litere.Get("AdmUnit"),Loc.Litere.Get("AdmUnitAdrNecesar"),filtru.UatDinJudet(judetId),adresa.Sirsup){Ajutor=Loc.Litere.Get("AjutorAdmUnit")});
        Intravilan=Camp(new CampBifa(Loc.Litere.Get("Intravilan"),Loc.Litere.Get("Intravilan"),adresa.Intravilan));
        Localitate=Camp(new CampLista(Loc.Litere.Get("Locality"),Loc.Litere.Get("LocalityAdrNecesar"),filtru.LocalitatiDinUat(adresa.Sirsup),adresa.Siruta){Ajutor=Loc.Litere.Get("AjutorLocality")});
        Nomenclatoare.LocalitateN lSel=n.Localitate(adresa.Siruta);
        // If the snapshot resolves the stored Siruta to a locality whose Id differs, ignoring
        // case, the field is initialised to that Id so the list selection matches.
        if(lSel!=null && !string.Equals(lSel.Id,adresa.Siruta,StringComparison.OrdinalIgnoreCase)) Localitate.Initializeaza(lSel.Id);
        TipZona=Camp(new CampLista(Loc.Litere.Get("AreaType"),Loc.Litere.Get("AreaTypeAdrNecesar"),n.Lista(Nomenclatoare.Grupuri.TipuriZona),adresa.DistrictType));
        DenumireZona=Camp(new CampText(Loc.Litere.Get("AreaName"),Loc.Litere.Get("AreaNameAdrNecesar"),adresa.DistrictName));
        TipArtera=Camp(new CampLista(Loc.Litere.Get("StreetType"),Loc.Litere.Get("StreetTypeAdrNecesar"),n.Lista(Nomenclatoare.Grupuri.TipuriCaiAcces),adresa.StreetType));
        Strada=Camp(new CampText(Loc.Litere.Get("StreetName"),Loc.Litere.Get("StreetNameAdrNecesar"),adresa.StreetName));
        NrPostal=Camp(new CampText(Loc.Litere.Get("BuildingNumber"),Loc.Litere.Get("BuildingNumberAdrNecesar"),adresa.PostalNumber));
        Bloc=Camp(new CampText(Loc.Litere.Get("Block"),Loc.Litere.Get("BlockAdrNecesar"),adresa.Block));
        Scara=Camp(new CampText(Loc.Litere.Get("Entrance"),Loc.Litere.Get("EntranceAdrNecesar"),adresa.Entry){DoarCitire=true,Ajutor=Loc.Litere.Get("AjutorEntrance")});
        Etaj=Camp(new CampText(Loc.Litere.Get("Floor"),Loc.Litere.Get("FloorAdrNecesar"),adresa.Floor));
        Apartament=Camp(new CampText(Loc.Litere.Get("Apartment"),Loc.Litere.Get("ApartmentAdrNecesar"),adresa.ApNo));
        // This required flag is only the starting value. ActualizeazaBlocari resets it from the
        // foreign box.
        CodPostal=Camp(new CampText(Loc.Litere.Get("ZipCode"),Loc.Litere.Get("ZipCodeAdrNecesar"),adresa.Zipcode){Obligatoriu=true});
        Descriere=Camp(new CampText(Loc.Litere.Get("AdrDescriere"),Loc.Litere.Get("AdrDescriereAdrNecesar"),adresa.Description){Multilinie=true,Ajutor=Loc.Litere.Get("AjutorAdrDescriere")});
        // Called with no triggering field, so none of the per-field branches in Actualizeaza
        // match. Only locks, visibility and required flags are computed from the loaded values.
        Actualizeaza(null);
    }

    public Address Original { get; }

    public TipAdresa TipAdresa { get; }

    public CampBifa InAfaraTarii { get; }

    public CampLista Judet { get; }

    public CampLista Uat { get; }

    public CampBifa Intravilan { get; }

    public CampLista Localitate { get; }

    public CampLista TipZona { get; }

    public CampText DenumireZona { get; }

    public CampLista TipArtera { get; }

    public CampText Strada { get; }

    public CampText NrPostal { get; }

    public CampText Bloc { get; }

    public CampText Scara { get; }

    public CampText Etaj { get; }

    public CampText Apartament { get; }

    public CampText CodPostal { get; }

    public CampText Descriere { get; }

    public override TipEntitate Tip=>TipEntitate.Adresa;

    public override string Titlu=>_titlu;

    public override string Pictograma=>Loc.Pictograme.Get("Address");

    /// <summary>
    /// A foreign address gives its label followed by the description, or the None text. Any other
    /// address lists, in order: the locality when intravilan (otherwise the administrative unit),
    /// the street type and name, the building number after the number symbol, the description only
    /// when nothing else was added, and finally Intravilan or Extravilan. For example, an
    /// intravilan locality with a street but no number gives three parts.
    /// </summary>
    public override string Rezumat
    {
        get
        {
            if(InAfaraTarii.Valoare) return Loc.Litere.Get("AdresaStrainatate")+(Descriere.EsteGol?Loc.Litere.Get("None"):Loc.Separatori.Get("LabelValue")+Descriere.Valoare);

            List<string> parti=new List<string>();
            Nomenclatoare.ElementLista localitate=Localitate.Ales;
            if(localitate!=null && Intravilan.Valoare) parti.Add(localitate.Denumire);
            else
            {
                Nomenclatoare.ElementLista uat=Uat.Ales;
                if(uat!=null) parti.Add(uat.Denumire);
            }
            // Trim removes the leading space when no street type is chosen, because a null
            // Denumire concatenates as empty.
            if(!Strada.EsteGol) parti.Add((TipArtera.Ales?.Denumire+Loc.Separatori.Get("Space")+Strada.Valoare).Trim());
            if(!NrPostal.EsteGol) parti.Add(Loc.Separatori.Get("NrSymbol")+NrPostal.Valoare);
            if(parti.Count==0 && !Descriere.EsteGol) parti.Add(Descriere.Valoare);
            parti.Add(Intravilan.Valoare?Loc.Litere.Get("Intravilan"):Loc.Litere.Get("Extravilan"));
            return string.Join(Loc.Separatori.Get("List"),parti);
        }
    }

    protected override void LaSchimbareCamp(Camp camp)
    {
        // The cascade is skipped while Actualizeaza is itself changing fields or while
        // SeRestaureaza is set. The base handler is always called.
        if(!_seActualizeaza && !SeRestaureaza) Actualizeaza(camp);
        base.LaSchimbareCamp(camp);
    }

    /// <summary>
    /// Re-filters the unit and locality lists from the current county and unit, then recomputes
    /// states with no triggering field.
    /// </summary>
    internal override void Reimprospateaza()
    {
        FiltruNomenclatoare filtru=FiltruNomenclatoare.Din(_n);
        Uat.Lista=filtru.UatDinJudet(Judet.Cod);
        Localitate.Lista=filtru.LocalitatiDinUat(Uat.Cod);
        Actualizeaza(null);
    }

    /// <summary>
    /// Applies the rules that follow from a change to camp in a fixed order: foreign box, county,
    /// county or unit, unit, locality, intravilan, then street and area type, then
    /// ActualizeazaBlocari. Later steps read values that earlier steps may have just changed.
    /// </summary>
    private void Actualizeaza(Camp camp)
    {
        _seActualizeaza=true;
        // The flag is reset in finally, so an exception inside the cascade does not leave later
        // user edits ignored.
        try
        {
            FiltruNomenclatoare filtru=FiltruNomenclatoare.Din(_n);
            if(ReferenceEquals(camp,InAfaraTarii) && InAfaraTarii.Valoare)
            {
                // Ticking foreign clears all location fields and secondary street parts, turns
                // intravilan off, and sets the automatic foreign postal code.
                Judet.GolesteDinCauza(Loc.Motive.Get("ForeignAddress"));
                Uat.GolesteDinCauza(Loc.Motive.Get("ForeignAddress"));
                Localitate.GolesteDinCauza(Loc.Motive.Get("ForeignAddress"));
                if(Intravilan.Valoare) Intravilan.Valoare=false;
                GolesteElementeSecundare(Loc.Motive.Get("ForeignAddress"));
                CodPostal.SeteazaAutomat(CodPostalStrainatate,Loc.Motive.Get("ForeignAddressValue"));
            }
            else if(ReferenceEquals(camp,InAfaraTarii))
            {
                // Unticking foreign clears the postal code only while it still holds the automatic
                // foreign value, so a code the user typed is kept.
                if(CodPostal.Valoare?.Trim()==CodPostalStrainatate) CodPostal.SeteazaAutomat(null,Loc.Motive.Get("LocalityNotSet"));
            }
            if(ReferenceEquals(camp,Judet))
            {
                // After a county change the unit list is re-filtered, and a selected unit that
                // belongs to a different county is cleared.
                Uat.Lista=filtru.UatDinJudet(Judet.Cod);
                Nomenclatoare.UatN uatSel=_n.Uat(Uat.Cod);
                if(uatSel!=null && !string.Equals(uatSel.JudetId,Judet.Cod,StringComparison.OrdinalIgnoreCase)) Uat.GolesteDinCauza(Loc.Motive.Get("CountyUATMismatch"));
            }
            if(ReferenceEquals(camp,Judet) || ReferenceEquals(camp,Uat))
            {
                // Uat.Cod is read after the county step, so a unit that was just cleared leaves
                // the locality list filtered by null.
                Localitate.Lista=filtru.LocalitatiDinUat(Uat.Cod);
                Nomenclatoare.LocalitateN locSel=_n.Localitate(Localitate.Cod);
                if(locSel!=null && !string.Equals(locSel.Sirsup,Uat.Cod,StringComparison.OrdinalIgnoreCase)) Localitate.GolesteDinCauza(Loc.Motive.Get("CountyUATMismatch"));
            }
            if(ReferenceEquals(camp,Uat))
            {
                Nomenclatoare.UatN uat=_n.Uat(Uat.Cod);
                // Picking a unit fills in its county when the two differ. The locality list was
                // already re-filtered by the new unit in the step above.
                if(uat!=null && Judet.Cod!=uat.JudetId) Judet.SeteazaAutomat(uat.JudetId,Loc.Motive.Get("CountyFromUAT"));
            }
            if(ReferenceEquals(camp,Uat) || ReferenceEquals(camp,Judet))
            {
                // Without an administrative unit the address cannot stay intravilan.
                if(Uat.Cod==null && Intravilan.Valoare) Intravilan.Valoare=false;
            }
            if(ReferenceEquals(camp,Localitate) && Localitate.Cod!=null)
            {
                Nomenclatoare.LocalitateN locSel=_n.Localitate(Localitate.Cod);
                // The postal code is looked up by the locality's Siruta first, then by its Id.
                // Nothing changes when neither is found or the code is already set.
                string codPostal=_n.CodPostal(locSel?.Siruta) ?? _n.CodPostal(locSel?.Id);
                if(codPostal!=null && codPostal!=CodPostal.Valoare) CodPostal.SeteazaAutomat(codPostal,Loc.Motive.Get("LocalityChanged"));
            }
            if(ReferenceEquals(camp,Intravilan) && !Intravilan.Valoare)
            {
                // Turning intravilan off clears the locality and every secondary street field.
                Localitate.GolesteDinCauza(Loc.Motive.Get("UatExtravilan"));
                GolesteElementeSecundare(Loc.Motive.Get("UatExtravilan"));
            }
            // Emptying the street type clears a non-empty street name. The next line does the same
            // for the area type and area name.
            if(ReferenceEquals(camp,TipArtera) && TipArtera.Cod==null && !Strada.EsteGol) Strada.SeteazaAutomat(null,Loc.Motive.Get("ClearedByStreetType"));
            if(ReferenceEquals(camp,TipZona) && TipZona.Cod==null && !DenumireZona.EsteGol) DenumireZona.SeteazaAutomat(null,Loc.Motive.Get("ClearedByAreaType"));
            ActualizeazaBlocari();
        }
        finally
        {
            _seActualizeaza=false;
        }
        // Runs after the try block, once _seActualizeaza has been reset, on every call including
        // the null-trigger ones.
        Anunta(Loc.Motive.Get("UatZeroLocality"));
    }

    /// <summary>
    /// Empties the street and area types and sets each non-empty text part to null with the given
    /// reason. Scara, CodPostal and Descriere are left as they are.
    /// </summary>
    private void GolesteElementeSecundare(string motiv)
    {
        TipArtera.GolesteDinCauza(motiv);
        TipZona.GolesteDinCauza(motiv);
        foreach(CampText camp in new[] {Strada,DenumireZona,NrPostal,Bloc,Etaj,Apartament}) if(!camp.EsteGol) camp.SeteazaAutomat(null,motiv);
    }

    /// <summary>
    /// Works only from current values, so it can run after any change. Lock reasons rank foreign
    /// address first, then extravilan, then per-field rules; null is passed where no reason
    /// applies.
    /// </summary>
    private void ActualizeazaBlocari()
    {
        bool strainatate=InAfaraTarii.Valoare;
        bool intravilan=Intravilan.Valoare;
        Judet.Blocheaza(strainatate?Loc.Motive.Get("ForeignAddress"):null);
        Uat.Blocheaza(strainatate?Loc.Motive.Get("ForeignAddress"):null);
        // Intravilan is locked when the address is foreign, or when there is no unit and the box
        // is already off. When it is on without a unit, it stays unlocked so it can be turned off.
        Intravilan.Blocheaza(strainatate?Loc.Motive.Get("ForeignAddress"):Uat.Cod==null && !intravilan?Loc.Motive.Get("UatExtravilan2"):null);
        string motivElementeSecundare=strainatate?Loc.Motive.Get("ForeignAddress"):!intravilan?Loc.Motive.Get("UatExtravilan2"):null;
        Localitate.Blocheaza(motivElementeSecundare);
        TipArtera.Blocheaza(motivElementeSecundare);
        TipZona.Blocheaza(motivElementeSecundare);
        NrPostal.Blocheaza(motivElementeSecundare);
        // The street name is locked while the street type is empty, unless a higher-ranked reason
        // already applies. The area name follows the same rule with the area type.
        Strada.Blocheaza(motivElementeSecundare ?? (TipArtera.Cod==null ? Loc.Motive.Get("TipArteraLiber") : null));
        DenumireZona.Blocheaza(motivElementeSecundare ?? (TipZona.Cod==null ? Loc.Motive.Get("TipZonaLiber") : null));
        // Land addresses lock block, floor and apartment with the terrain reason, and that reason
        // takes precedence over the others.
        string motivBlocuri=TipAdresa==TipAdresa.Teren ? Loc.Motive.Get("TerrainType") : null;
        Bloc.Blocheaza(motivBlocuri ?? motivElementeSecundare);
        Etaj.Blocheaza(motivBlocuri ?? motivElementeSecundare);
        Apartament.Blocheaza(motivBlocuri ?? motivElementeSecundare);
        CodPostal.Blocheaza(strainatate?Loc.Motive.Get("ForeignAddress"):null);
        Localitate.Vizibil=!strainatate;
        // Block, entrance, floor and apartment are shown for person addresses, or whenever one of
        // them already holds a value, so stored data never disappears from view.
        Apartament.Vizibil=Scara.Vizibil=Etaj.Vizibil=Bloc.Vizibil=TipAdresa==TipAdresa.Persoana || !Bloc.EsteGol || !Etaj.EsteGol || !Apartament.EsteGol || !Scara.EsteGol;
        Uat.Obligatoriu=!strainatate;
        // The locality is required only for intravilan addresses inside the country. When the
        // address is foreign, the description becomes required instead.
        Localitate.Obligatoriu=intravilan && !strainatate;
        CodPostal.Obligatoriu=!strainatate;
        Descriere.Obligatoriu=strainatate;
        Strada.Obligatoriu=TipArtera.Cod!=null;
        DenumireZona.Obligatoriu=TipZona.Cod!=null;
    }

    internal void Asociaza(Address adresa)
    {
        // Siruta is recomputed when any location field changed: null for a foreign address, the
        // locality code when intravilan, otherwise the unit's Siruta, falling back to the current
        // Siruta if the unit is unknown. Sirsup and Intravilan are written first because that
        // computation reads their new values.
        bool locatieModificata=Uat.EsteModificat || Localitate.EsteModificat || Intravilan.EsteModificat || InAfaraTarii.EsteModificat;
        if(Uat.EsteModificat) adresa.Sirsup=Uat.Cod;
        if(Intravilan.EsteModificat) adresa.Intravilan=Intravilan.Valoare;
        if(locatieModificata) adresa.Siruta=InAfaraTarii.Valoare ? null : adresa.Intravilan ? Localitate.Cod : _n.Uat(adresa.Sirsup)?.Siruta ?? adresa.Siruta;
        // Untouched fields are never written, so their model values stay exactly as loaded.
        if(TipZona.EsteModificat) adresa.DistrictType=TipZona.Cod;
        if(DenumireZona.EsteModificat) adresa.DistrictName=DenumireZona.ValoareModel;
        if(TipArtera.EsteModificat) adresa.StreetType=TipArtera.Cod;
        if(Strada.EsteModificat) adresa.StreetName=Strada.ValoareModel;
        if(NrPostal.EsteModificat) adresa.PostalNumber=NrPostal.ValoareModel;
        if(Bloc.EsteModificat) adresa.Block=Bloc.ValoareModel;
        if(Etaj.EsteModificat) adresa.Floor=Etaj.ValoareModel;
        if(Apartament.EsteModificat) adresa.ApNo=Apartament.ValoareModel;
        if(CodPostal.EsteModificat) adresa.Zipcode=CodPostal.ValoareModel;
        if(Descriere.EsteModificat) adresa.Description=Descriere.ValoareModel;
    }

    internal void ActualizeazaInstantaneuNomenclatoare(Nomenclatoare.InstantaneuNomenclatoare n)
    {
        // Replaces the snapshot and reloads every list. An empty county is first inferred from the
        // selected unit, because the unit list is filtered by county.
        _n=n;
        FiltruNomenclatoare filtru=FiltruNomenclatoare.Din(n);
        if(Judet.Cod==null)
        {
            Nomenclatoare.UatN uatOriginal=n.Uat(Uat.Cod);
            if(uatOriginal!=null) Judet.Initializeaza(uatOriginal.JudetId);
        }
        Judet.Lista=filtru.Judete;
        Uat.Lista=filtru.UatDinJudet(Judet.Cod);
        Localitate.Lista=filtru.LocalitatiDinUat(Uat.Cod);
        // The locality is re-resolved to its snapshot Id only when the user has not changed it.
        if(!Localitate.EsteModificat)
        {
            Nomenclatoare.LocalitateN locOriginal=n.Localitate(Localitate.Cod);
            if(locOriginal!=null && locOriginal.Id!=Localitate.Cod) Localitate.Initializeaza(locOriginal.Id);
        }
        TipZona.Lista=n.Lista(Nomenclatoare.Grupuri.TipuriZona);
        TipArtera.Lista=n.Lista(Nomenclatoare.Grupuri.TipuriCaiAcces);
        Actualizeaza(null);
    }
}
