/*
 * Holds the fixed strings of the rule catalogue: path prefixes and separators, fragments of
 * messages shown to the user, and, group by group, model member names paired with Romanian display
 * labels. Within a group, a Camp constant and the Eticheta constant with the same group and number
 * belong together, so CampParcela3 "useCat" goes with EtichetaParcela3 "Categoria de folosință".
 * The label side has gaps (no EtichetaImobil3, EtichetaAdresa4, EtichetaParcela7,
 * EtichetaPersoana16, EtichetaDosar1, 5 or 7), so anything pairing them by number must allow a
 * field without a label.
 */
namespace RuleEngine;

/// <summary>
/// Numele campurilor din model pe care le cunoaste catalogul regulilor (exact ca in cod), etichetele lor
/// pentru om si bucatile de text din care catalogul isi compune mesajele.
/// </summary>
internal static class ConstanteCatalog
{
    // ----- Caile -----
    public const string PrefixElement = "$";
    /// <summary>
    /// A word form next to the symbol "$" above; the two differ in length (1 and 7 characters), so
    /// cutting a path after its prefix must use the length of whichever one matched.
    /// </summary>
    public const string PrefixElementAlt = "element";
    public const string PrefixDocument = "document";
    /// <summary>
    /// Equals PrefixElement followed by SeparatorCale, so a plain starts-with test for "$" also
    /// matches "$."; the longer prefix has to be tested first when the two must be told apart.
    /// </summary>
    public const string PrefixColectieElement = "$.";
    public const string SeparatorCale = ".";
    /// <summary>
    /// PropCal is paired with its label Cal, "Numărul", which is also the first word of
    /// EtichetaNumarElemente.
    /// </summary>
    public const string PropCal = "Count";
    public const string Cal = "Numărul";
    /// <summary>
    /// Equals SeparatorCale + PropCal, so "parcels.Count" ends with it, and removing its 6
    /// characters leaves "parcels", which is CampDocument3.
    /// </summary>
    public const string SufixNumarElemente = ".Count";
    public const string TextImplicit = "";
    public const string Spatiu = " ";

    // ----- Etichete si mesaje -----
    public const string EtichetaRadacina = "Documentul";
    /// <summary>
    /// Differs from EtichetaRadacina only by the Romanian definite article; SufixSursaElement
    /// begins with a space so it can follow a word directly, giving for example "Parcele (elementul
    /// curent)".
    /// </summary>
    public const string SursaDocument = "Document";
    public const string SufixSursaElement = " (elementul curent)";
    /// <summary>
    /// Has a space on each side, so joining labels reads "Imobilul › Adresa › Strada".
    /// </summary>
    public const string SeparatorEtichete = " › ";
    /// <summary>
    /// The Romanian low opening and high closing quotes; SfarsitMesaj is the closing quote plus a
    /// period, for a sentence that ends on a quoted name.
    /// </summary>
    public const string InceputEticheta = "„";
    public const string SfarsitEticheta = "”";
    public const string SfarsitMesaj = "”.";
    /// <summary>
    /// EtichetaNumarElemente ends with a space, while DescriereNumarElemente and
    /// ColectieNecunoscuta end with an opening quote, so each expects a name right after it, and
    /// the latter two need SfarsitEticheta or SfarsitMesaj after that name.
    /// </summary>
    public const string EtichetaNumarElemente = "Numărul de ";
    public const string DescriereNumarElemente = "Câte elemente are „";
    public const string ColectieNecunoscuta = "colecția necunoscută „";
    public const string PrefixDescriereColectie = "fiecare ";
    /// <summary>
    /// Feminine and masculine forms of the Romanian possessive article.
    /// </summary>
    public const string LegaturaFeminin = "a";
    public const string LegaturaMasculin = "al";
    public const string FaraDescriere = "Fără descriere.";
    /// <summary>
    /// PrefixParametru has no separator, while PrefixEtichetaParametru ends with a space, so
    /// appending 1 gives "p1" and "argumentul 1".
    /// </summary>
    public const string PrefixParametru = "p";
    public const string PrefixEtichetaParametru = "argumentul ";
    /// <summary>
    /// These three path errors are complete sentences with their own final period; MesajSegmentGol
    /// names both cases it covers, two dots in a row and a dot at the end.
    /// </summary>
    public const string MesajCaleGoala = "Calea este goală.";
    public const string MesajCaleFaraCamp = "Calea nu ajunge la un câmp care să primească valoarea.";
    public const string MesajSegmentGol = "Calea are un segment gol (două puncte la rând sau un punct la capăt).";
    /// <summary>
    /// MesajFaraCamp starts with a space and ends with an opening quote, while the next two start
    /// with the closing quote; "Adresa" + MesajFaraCamp + "Etaj" + SfarsitMesaj reads "Adresa nu
    /// are câmpul „Etaj”.".
    /// </summary>
    public const string MesajFaraCamp = " nu are câmpul „";
    public const string MesajNemodificabil = "” nu se poate modifica.";
    public const string MesajNuEsteValoare = "” nu este o valoare simplă.";
    /// <summary>
    /// Same text as EtichetaCerere15.
    /// </summary>
    public const string EtichetaComuna = "Observații";

    // ----- Documentul CGXML -----
    public const string CampRegula1 = "dosarPieceNR";
    /// <summary>
    /// Five field names here but six EtichetaRegula labels; EtichetaRegula6 has no field constant
    /// with its number.
    /// </summary>
    public const string CampRegula2 = "ID";
    public const string CampRegula3 = "CGDxfPath";
    public const string CampRegula4 = "NrDosar";
    public const string CampRegula5 = "CGXmlPath";
    public const string EtichetaRegula1 = "Piesa din dosar";
    public const string EtichetaRegula2 = "Id";
    public const string EtichetaRegula3 = "Fișierul DXF";
    public const string EtichetaRegula4 = "Numărul dosarului";
    public const string EtichetaRegula5 = "Fișierul CGXML";
    public const string EtichetaRegula6 = "Dosarul";

    /// <summary>
    /// The names mix lowercase, PascalCase and Romanian spellings and are kept exactly as written,
    /// since the class summary requires them to match the model letter for letter.
    /// </summary>
    public const string CampDocument1 = "land";
    /// <summary>
    /// On an IEPreset, Load sets ActiveIeID to whether electronicID (CampDocument12) holds
    /// non-blank text after the CGXML is read.
    /// </summary>
    public const string CampDocument2 = "ActiveIeID";
    public const string CampDocument3 = "parcels";
    public const string CampDocument4 = "IeLipsaInCache";
    public const string CampDocument5 = "buildings";
    public const string CampDocument6 = "registrations";
    public const string CampDocument7 = "IeEfectiv";
    public const string CampDocument8 = "IEArea";
    public const string CampDocument9 = "ieDesen";
    public const string CampDocument10 = "IEPieceNr";
    public const string CampDocument11 = "ArieIntravilanParcele";
    public const string CampDocument12 = "electronicID";
    /// <summary>
    /// "Parcele" and CampDocument3 "parcels" are separate names with different labels; "Parcele"
    /// and its label recur as CampDosar2 and EtichetaDosar2.
    /// </summary>
    public const string CampDocument13 = "Parcele";
    public const string EtichetaDocument1 = "Imobilul";
    public const string EtichetaDocument2 = "IE activ";
    public const string EtichetaDocument3 = "Parcele";
    public const string EtichetaDocument4 = "IE lipsă din cache";
    public const string EtichetaDocument5 = "Clădiri";
    public const string EtichetaDocument6 = "Înscrieri";
    public const string EtichetaDocument7 = "IE efectiv";
    public const string EtichetaDocument8 = "Suprafața din IE";
    public const string EtichetaDocument9 = "IE din desen";
    public const string EtichetaDocument10 = "Piesa IE";
    public const string EtichetaDocument11 = "Suprafața intravilană a parcelelor";
    public const string EtichetaDocument12 = "IE";
    public const string EtichetaDocument13 = "Parcelele din dosar";

    // ----- Polilinia -----
    public const string CampPolilinie1 = "Vertices";
    /// <summary>
    /// "Area" is also CampParcela4, labelled differently ("Suprafața măsurată" here, "Suprafața"
    /// there), so the name alone does not pick the label without its group.
    /// </summary>
    public const string CampPolilinie2 = "Area";
    public const string CampPolilinie3 = "X";
    public const string CampPolilinie4 = "Y";
    /// <summary>
    /// Lowercase, unlike the rest of this group.
    /// </summary>
    public const string CampPolilinie5 = "no";
    public const string CampPolilinie6 = "Perimeter";
    public const string CampPolilinie7 = "Closed";
    public const string EtichetaPolilinie1 = "Vârfuri";
    public const string EtichetaPolilinie2 = "Suprafața măsurată";
    public const string EtichetaPolilinie3 = "X";
    public const string EtichetaPolilinie4 = "Y";
    public const string EtichetaPolilinie5 = "Numărul punctului";
    public const string EtichetaPolilinie6 = "Perimetrul";
    public const string EtichetaPolilinie7 = "Închisă";

    // ----- Imobilul -----
    public const string CampImobil1 = "landId";
    /// <summary>
    /// "notes" has no label in this group; CampCerere15 "Notes" differs from it only in case.
    /// </summary>
    public const string CampImobil2 = "sectorId";
    public const string CampImobil3 = "notes";
    public const string CampImobil4 = "enclosed";
    public const string CampImobil5 = "coarea";
    public const string CampImobil6 = "legalArea";
    public const string CampImobil7 = "address";
    public const string EtichetaImobil1 = "Numărul cadastral";
    public const string EtichetaImobil2 = "Sectorul cadastral";
    public const string EtichetaImobil4 = "Împrejmuit";
    public const string EtichetaImobil5 = "Coproprietate";
    public const string EtichetaImobil6 = "Suprafața din acte";
    public const string EtichetaImobil7 = "Adresa";

    // ----- Adresa -----
    public const string CampAdresa1 = "Sirsup";
    /// <summary>
    /// Intravilan (CampAdresa4) has no label; CampParcela7 "intravilan" differs only in case and is
    /// also unlabelled.
    /// </summary>
    public const string CampAdresa2 = "Siruta";
    public const string CampAdresa3 = "DistrictType";
    public const string CampAdresa4 = "Intravilan";
    public const string CampAdresa5 = "DistrictName";
    public const string CampAdresa6 = "StreetType";
    public const string CampAdresa7 = "StreetName";
    public const string CampAdresa8 = "PostalNumber";
    public const string CampAdresa9 = "Block";
    public const string CampAdresa10 = "Entry";
    public const string CampAdresa11 = "Floor";
    public const string CampAdresa12 = "ApNo";
    public const string CampAdresa13 = "Zipcode";
    public const string CampAdresa14 = "Description";
    public const string CampAdresa15 = "Country";
    public const string EtichetaAdresa1 = "Codul SIRSUP";
    public const string EtichetaAdresa2 = "Localitatea (SIRUTA)";
    public const string EtichetaAdresa3 = "Tipul diviziunii";
    public const string EtichetaAdresa5 = "Diviziunea";
    public const string EtichetaAdresa6 = "Tipul străzii";
    public const string EtichetaAdresa7 = "Strada";
    public const string EtichetaAdresa8 = "Numărul";
    public const string EtichetaAdresa9 = "Blocul";
    public const string EtichetaAdresa10 = "Scara";
    public const string EtichetaAdresa11 = "Etajul";
    public const string EtichetaAdresa12 = "Apartamentul";
    public const string EtichetaAdresa13 = "Codul poștal";
    public const string EtichetaAdresa14 = "Descrierea";
    public const string EtichetaAdresa15 = "Țara";

    // ----- Parcela -----
    public const string CampParcela1 = "e2Identifier";
    /// <summary>
    /// "Area" here repeats CampPolilinie2.
    /// </summary>
    public const string CampParcela2 = "number";
    public const string CampParcela3 = "useCat";
    public const string CampParcela4 = "Area";
    public const string CampParcela5 = "titleNo";
    public const string CampParcela6 = "landPlotNo";
    public const string CampParcela7 = "intravilan";
    public const string EtichetaParcela1 = "Identificatorul E2";
    public const string EtichetaParcela2 = "Numărul parcelei";
    public const string EtichetaParcela3 = "Categoria de folosință";
    public const string EtichetaParcela4 = "Suprafața";
    public const string EtichetaParcela5 = "Numărul titlului";
    public const string EtichetaParcela6 = "Tarlaua";

    // ----- Cladirea -----
    public const string CampCladire1 = "buildNo";
    /// <summary>
    /// All seven building fields have labels.
    /// </summary>
    public const string CampCladire2 = "buildingDestination";
    public const string CampCladire3 = "isLegal";
    public const string CampCladire4 = "levelsNo";
    public const string CampCladire5 = "buildingId";
    public const string CampCladire6 = "cadGenNo";
    public const string CampCladire7 = "paperCadNo";
    public const string EtichetaCladire1 = "Numărul clădirii";
    public const string EtichetaCladire2 = "Destinația";
    public const string EtichetaCladire3 = "Cu acte";
    public const string EtichetaCladire4 = "Numărul de niveluri";
    public const string EtichetaCladire5 = "Id-ul clădirii";
    public const string EtichetaCladire6 = "Numărul cadastral general";
    public const string EtichetaCladire7 = "Numărul cadastral vechi";

    // ----- Inscrierea -----
    public const string CampCerere1 = "RegistrationType";
    /// <summary>
    /// All eighteen fields here are labelled; "deed", "Persons" and "registrationXEntities" carry
    /// the labels "Actul", "Persoane" and "Referințe", matching the Actul, Persoana and Referinta
    /// groups below.
    /// </summary>
    public const string CampCerere2 = "RightType";
    public const string CampCerere3 = "RightComment";
    public const string CampCerere4 = "Title";
    public const string CampCerere5 = "QuotaType";
    public const string CampCerere6 = "ActualQuota";
    public const string CampCerere7 = "InitialQuota";
    public const string CampCerere8 = "LBPartNo";
    public const string CampCerere9 = "AppNo";
    public const string CampCerere10 = "AppDate";
    public const string CampCerere11 = "Position";
    public const string CampCerere12 = "ValueAmount";
    public const string CampCerere13 = "ValueCurrency";
    public const string CampCerere14 = "Comments";
    public const string CampCerere15 = "Notes";
    public const string CampCerere16 = "deed";
    public const string CampCerere17 = "Persons";
    public const string CampCerere18 = "registrationXEntities";
    public const string EtichetaCerere1 = "Tipul înscrierii";
    public const string EtichetaCerere2 = "Tipul dreptului";
    public const string EtichetaCerere3 = "Detaliile dreptului";
    public const string EtichetaCerere4 = "Modul de dobândire";
    public const string EtichetaCerere5 = "Tipul cotei";
    public const string EtichetaCerere6 = "Cota actuală";
    public const string EtichetaCerere7 = "Cota inițială";
    public const string EtichetaCerere8 = "Partea din carte";
    public const string EtichetaCerere9 = "Numărul cererii";
    public const string EtichetaCerere10 = "Data cererii";
    public const string EtichetaCerere11 = "Poziția";
    public const string EtichetaCerere12 = "Valoarea";
    public const string EtichetaCerere13 = "Moneda";
    public const string EtichetaCerere14 = "Comentarii";
    public const string EtichetaCerere15 = "Observații";
    public const string EtichetaCerere16 = "Actul";
    public const string EtichetaCerere17 = "Persoane";
    public const string EtichetaCerere18 = "Referințe";

    // ----- Actul -----
    public const string CampAct1 = "DeedNumber";
    /// <summary>
    /// All five fields are labelled.
    /// </summary>
    public const string CampAct2 = "DeedDate";
    public const string CampAct3 = "DeedType";
    public const string CampAct4 = "Authority";
    public const string CampAct5 = "DeedId";
    public const string EtichetaAct1 = "Numărul actului";
    public const string EtichetaAct2 = "Data actului";
    public const string EtichetaAct3 = "Tipul actului";
    public const string EtichetaAct4 = "Emitentul";
    public const string EtichetaAct5 = "Id-ul actului";

    // ----- Persoana -----
    public const string CampPersoana1 = "IdCode";
    /// <summary>
    /// CampPersoana16 "Address" has no label; CampImobil7 "address" differs only in case and is
    /// labelled "Adresa".
    /// </summary>
    public const string CampPersoana2 = "LastName";
    public const string CampPersoana3 = "FirstName";
    public const string CampPersoana4 = "IdCardType";
    public const string CampPersoana5 = "IdCardSerialNo";
    public const string CampPersoana6 = "IdCardNumber";
    public const string CampPersoana7 = "CitizenshipCountry";
    public const string CampPersoana8 = "Defunct";
    public const string CampPersoana9 = "Identified";
    public const string CampPersoana10 = "IsPhysical";
    public const string CampPersoana11 = "FatherInitial";
    public const string CampPersoana12 = "MotherInitial";
    public const string CampPersoana13 = "BirthDate";
    public const string CampPersoana14 = "Gender";
    public const string CampPersoana15 = "PersonId";
    public const string CampPersoana16 = "Address";
    /// <summary>
    /// One label covers both the personal code and the company code.
    /// </summary>
    public const string EtichetaPersoana1 = "CNP / CUI";
    public const string EtichetaPersoana2 = "Numele";
    public const string EtichetaPersoana3 = "Prenumele";
    public const string EtichetaPersoana4 = "Tipul actului de identitate";
    public const string EtichetaPersoana5 = "Seria actului de identitate";
    public const string EtichetaPersoana6 = "Numărul actului de identitate";
    public const string EtichetaPersoana7 = "Cetățenia";
    public const string EtichetaPersoana8 = "Decedată";
    public const string EtichetaPersoana9 = "Identificată";
    public const string EtichetaPersoana10 = "Persoană fizică";
    public const string EtichetaPersoana11 = "Inițiala tatălui";
    public const string EtichetaPersoana12 = "Inițiala mamei";
    public const string EtichetaPersoana13 = "Data nașterii";
    public const string EtichetaPersoana14 = "Sexul";
    public const string EtichetaPersoana15 = "Id-ul persoanei";

    // ----- Referinta -----
    public const string CampReferinta1 = "reffrId";
    /// <summary>
    /// "reffrId" is spelled as it stands; each of the three fields has a label.
    /// </summary>
    public const string CampReferinta2 = "type";
    public const string CampReferinta3 = "entityId";
    public const string EtichetaReferinta1 = "Id-ul entității";
    public const string EtichetaReferinta2 = "Tipul entității";
    public const string EtichetaReferinta3 = "Entitatea";

    // ----- Dosarul -----
    public const string CampDosar1 = "Acte";
    /// <summary>
    /// CampDosar7 "IEArea" repeats CampDocument8, and EtichetaDosar3 has the same text as
    /// EtichetaImobil6; only fields 2, 3, 4 and 6 have labels.
    /// </summary>
    public const string CampDosar2 = "Parcele";
    public const string CampDosar3 = "ArieLegala";
    public const string CampDosar4 = "AriePosesie";
    public const string CampDosar5 = "Observatii";
    public const string CampDosar6 = "AdresaSpecifica";
    public const string CampDosar7 = "IEArea";
    public const string EtichetaDosar2 = "Parcelele din dosar";
    public const string EtichetaDosar3 = "Suprafața din acte";
    public const string EtichetaDosar4 = "Suprafața în posesie";
    public const string EtichetaDosar6 = "Adresa din dosar";
}
