/*
 * Maps lookup keys to display strings for the CGXML editor through five fixed tables: labels,
 * reason messages, icon glyphs, separators and folder names. Each table wraps a dictionary behind
 * a single Get call that falls back to the key itself, so callers can pass keys with no entry and
 * still get a raw but usable string. The tables are built once when the class is first used and
 * are only read afterwards.
 */
namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Textele editorului CGXML, după cheie. O cheie fără text (cheile câmpurilor) se întoarce ca atare.
/// </summary>
internal static class Loc
{
    internal sealed class Tabel(Dictionary<string, string> texte)
    {
        /// <summary>
        /// The dictionaries are created without a comparer, so lookup is ordinal and
        /// case-sensitive. Get("UmMp") returns " mp", while Get("umMp") misses and returns "umMp".
        /// A null key makes TryGetValue throw.
        /// </summary>
        public string Get(string cheie) => texte.TryGetValue(cheie, out var text) ? text : cheie;
    }

    /// <summary>
    /// Several values start with a space, such as " mp" or " (intravilan)", because callers append
    /// them directly. For example, CladireVM turns "120" followed by " mp" into "120 mp".
    /// </summary>
    public static readonly Tabel Litere = new(new()
    {
        ["None"] = "",
        ["UmMp"] = " mp",
        ["Teren"] = "Teren",
        ["Intravilan"] = " (intravilan)",
        ["Extravilan"] = " (extravilan)",
        ["Imprejmuit"] = "Împrejmuit",
        ["ImprejmuitReason"] = "Neîmprejmuit",
        ["PartOfCoop"] = "Cooperativizat",
        ["PartOfCoopReason"] = "Necooperativizat",
        ["FolosintaNecunoscuta"] = "Folosință necunoscută",
        ["ParcelaNrGol"] = "Parcela ",
        ["ParcelaNrGolClose"] = " (fără număr)",
        ["AdresaStrainatate"] = "Adresă în străinătate",
        ["ParcelIdNecesar"] = "ID imobil",
        ["AreaNecesara"] = "Suprafață măsurată",
        ["AreaParcelaNecesara"] = "Suprafață parcelă",
        ["LegalAreaNecesar"] = "Suprafață din acte",
        ["IeNecesar"] = "Număr IE",
        ["IeParcelaNecesar"] = "Număr IE parcelă",
        ["NrCadParcelaNecesar"] = "Număr cadastral parcelă",
        ["NrCadVechiNecesar"] = "Număr cadastral vechi",
        ["NrCfVechiNecesar"] = "Număr CF vechi",
        ["NrTopoNecesar"] = "Număr topografic",
        ["TitleNoNecesar"] = "Număr titlu",
        ["LandPlotNoNecesar"] = "Număr tarla",
        ["ParcelNoNecesar"] = "Număr parcelă",
        ["SectorNecesar"] = "Sector cadastral",
        ["ObservatiiNecesar"] = "Observații",
        ["FolosintaParcelaNecesar"] = "Categorie de folosință",
        ["CountyAdrNecesar"] = "Județ",
        ["AdmUnitAdrNecesar"] = "UAT",
        ["LocalityAdrNecesar"] = "Localitate",
        ["StreetTypeAdrNecesar"] = "Tip arteră",
        ["StreetNameAdrNecesar"] = "Denumire arteră",
        ["BuildingNumberAdrNecesar"] = "Număr poștal",
        ["BlockAdrNecesar"] = "Bloc",
        ["EntranceAdrNecesar"] = "Scară",
        ["FloorAdrNecesar"] = "Etaj",
        ["ApartmentAdrNecesar"] = "Apartament",
        ["ZipCodeAdrNecesar"] = "Cod poștal",
        ["AreaTypeAdrNecesar"] = "Tip zonă",
        ["AreaNameAdrNecesar"] = "Denumire zonă",
        ["AdrDescriereAdrNecesar"] = "Descriere adresă",
        ["AjutorParcelId"] = "Identificatorul imobilului în fișierul CGXML.",
        ["AjutorArea"] = "Suprafața măsurată, calculată din geometrie.",
        ["AjutorAreaParcela"] = "Suprafața parcelei, calculată din geometrie.",
        ["AjutorIeParcela"] = "Numărul IE al parcelei.",
        ["AjutorNrCadParcela"] = "Numărul cadastral al parcelei (număr întreg).",
        ["AjutorSector"] = "Sectorul cadastral din care face parte imobilul.",
        ["AjutorCounty"] = "Județul, din nomenclator.",
        ["AjutorAdmUnit"] = "Unitatea administrativ-teritorială, din nomenclator.",
        ["AjutorLocality"] = "Localitatea din UAT-ul ales.",
        ["AjutorEntrance"] = "Scara blocului.",
        ["AjutorAdrDescriere"] = "Descrierea liberă a adresei.",
        ["AjutorForeignAddress"] = "Bifat când adresa este în afara țării.",
    });

    /// <summary>
    /// These texts say why an address field was filled, cleared or blocked. A key missing here
    /// reaches the user as the key string itself.
    /// </summary>
    public static readonly Tabel Motive = new(new()
    {
        ["TerenSector"] = "Imobilul face parte din sector.",
        ["ForeignAddress"] = "Adresa este în străinătate.",
        ["ForeignAddressValue"] = "Cod poștal pentru adresă din străinătate.",
        ["LocalityNotSet"] = "Localitatea nu este aleasă.",
        ["CountyUATMismatch"] = "UAT-ul nu aparține județului ales.",
        ["CountyFromUAT"] = "Județul rezultă din UAT.",
        ["LocalityChanged"] = "Localitatea s-a schimbat.",
        ["UatExtravilan"] = "UAT-ul ales nu are intravilan.",
        ["UatExtravilan2"] = "Adresa este în extravilan.",
        ["ClearedByStreetType"] = "Golit: tipul arterei a fost șters.",
        ["ClearedByAreaType"] = "Golit: tipul zonei a fost șters.",
        ["UatZeroLocality"] = "UAT-ul ales nu are localități în nomenclator.",
        ["TipArteraLiber"] = "Alegeți întâi tipul arterei.",
        ["TipZonaLiber"] = "Alegeți întâi tipul zonei.",
        ["TerrainType"] = "Nu se completează pentru o adresă de teren.",
    });

    /// <summary>
    /// Only three icon keys exist here. Any other key, such as "Deed" or "Building", comes back
    /// unchanged as its own name.
    /// </summary>
    public static readonly Tabel Pictograme = new(new()
    {
        ["Land"] = "\uE80F",
        ["Address"] = "\uE707",
        ["Parcel"] = "\uE8A9",
    });

    /// <summary>
    /// These go between parts of node summaries. "List" separates items, so a type, "nr. " plus a
    /// number, and a date read as three comma-separated parts.
    /// </summary>
    public static readonly Tabel Separatori = new(new()
    {
        ["List"] = ", ",
        ["Space"] = " ",
        ["LabelValue"] = ": ",
        ["NrSymbol"] = "nr. ",
        ["Ie"] = ", IE ",
    });

    /// <summary>
    /// PersoanaVM compares subentity names against the "Adresa" entry here, ignoring case.
    /// </summary>
    public static readonly Tabel Foldere = new(new()
    {
        ["Adresa"] = "Adresa",
    });
}
