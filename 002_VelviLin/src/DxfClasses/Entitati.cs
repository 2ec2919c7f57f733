/*
 * Holds the CGXML entity model as public fields. FormatCgxml maps each public string, int or bool
 * field, plus the inherited Area property, to its own element, except NotesDinIE. Vertices,
 * addresses, deeds, persons and links are written as separate elements joined by generated ids.
 * Every copy constructor goes through Copiere.Campuri, which copies each field by reference. A
 * copy therefore shares nested objects and lists unless its constructor replaces them, as
 * Registration does.
 */
using System.Collections.Generic;
using System.Reflection;

namespace DxfClasses
{
    /// <summary>
    /// Entitățile unui document CGXML. Câmpurile publice poartă numele pe care le citesc regulile
    /// (prin reflecție) și, cu litere mari, numele elementelor din fișierul CGXML.
    /// </summary>
    internal static class Copiere
    {
        // Copie superficială a tuturor câmpurilor, ca MemberwiseClone pe un obiect deja creat.
        public static void Campuri(object sursa, object tinta)
        {
            // A null source leaves the target with the values its field initializers already set.
            if (sursa == null) return;
            // Walks from the source's runtime type up to, but not including, object. DeclaredOnly
            // stops each level from listing inherited fields again. NonPublic also picks up
            // compiler-generated backing fields, so auto-property values are copied too.
            for (var t = sursa.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(tinta, f.GetValue(sursa));
        }
    }

    /// <summary>
    /// Vertices and Area come from Polyline. FormatCgxml writes Area as MEASUREDAREA, the vertices
    /// as Points elements that carry LANDID but no BUILDINGID, and address as an ADDRESSID link.
    /// </summary>
    public class Land : Polyline
    {
        public int landId;
        public Address address;
        public string sectorId;
        public string legalArea;
        public bool enclosed;
        public bool coarea;
        public string notes;
        public string paperCadNo;
        public string paperLbNo;
        public string TopoNo;
    }

    /// <summary>
    /// buildingId links a building to its Points. When writing, an id of 0, or one already used by
    /// an earlier building, is replaced in the file, but this field keeps its value.
    /// </summary>
    public class Building : Polyline
    {
        public int buildingId;
        public int buildNo;
        public string buildingDestination;
        public bool isLegal;
        public string legalArea;
        public int levelsNo;
        public string notes;
        public string paperCadNo;
        public string paperLbNo;
        public string TopoNo;
        public string e2Identifier;
        public string cadGenNo;
    }

    /// <summary>
    /// Area here is a plain field, not computed from vertices. It is written as MEASUREDAREA and
    /// useCat as USECATEGORY; every other field uses its upper-cased name.
    /// </summary>
    public class Parcel
    {
        public int Area;
        public string number;
        public string useCat;
        public bool intravilan;
        public string landPlotNo;
        public string parcelNo;
        public string titleNo;
        public string notes;
        public string paperCadNo;
        public string paperLbNo;
        public string TopoNo;
        public string e2Identifier;

        public Parcel() { }

        public Parcel(Parcel copie) => Copiere.Campuri(copie, this);

        public Parcel(int area, string useCat, bool intravilan, string number)
        {
            Area = area;
            this.useCat = useCat;
            this.intravilan = intravilan;
            this.number = number;
        }
    }

    public class Registration
    {
        public Deed deed;
        public List<RegistrationXEntity> registrationXEntities = new();
        public List<Person> Persons = new();
        public string RegistrationType;
        public string RightType;
        public string RightComment;
        public string Notes;
        // Notele din IE; nu sunt câmp CGXML.
        public string NotesDinIE;
        public string Title;
        public string QuotaType;
        public string ActualQuota;
        public string InitialQuota;
        public string LBPartNo;
        public string Position;
        public string AppNo;
        public string AppDate;
        public string ValueAmount;
        public string ValueCurrency;
        public string Comments;

        public Registration() { }

        /// <summary>
        /// Campuri first copies both list references. Replacing them gives the copy its own lists,
        /// so adding to the copy leaves the source unchanged, though the items stay shared. A null
        /// link list becomes empty, while a null Persons stays null.
        /// </summary>
        public Registration(Registration copie)
        {
            Copiere.Campuri(copie, this);
            registrationXEntities = new List<RegistrationXEntity>(copie.registrationXEntities ?? new());
            Persons = copie.Persons == null ? null : new List<Person>(copie.Persons);
        }
    }

    /// <summary>Legătura unei înscrieri cu o entitate: tipul ei și id-ul ei.</summary>
    public class RegistrationXEntity
    {
        /// <summary>
        /// Written as an element named from the upper-cased type plus ID: type "Parcel" with
        /// reffrId 3 becomes PARCELID 3. Reading strips the suffix, so the type comes back as
        /// "PARCEL".
        /// </summary>
        public string type;
        public int reffrId;

        public RegistrationXEntity(string type, int reffrId)
        {
            this.type = type;
            this.reffrId = reffrId;
        }
    }

    public class Person
    {
        public Address Address;
        public string FirstName;
        public string LastName;
        public string IdCode;
        public string IdCardType;
        public string IdCardSerialNo;
        public string IdCardNumber;
        public string CitizenshipCountry;
        public bool Defunct;
        public bool Identified;
        public bool IsPhysical;

        public Person() { }

        public Person(Person copie) => Copiere.Campuri(copie, this);
    }

    public class Deed
    {
        public string DeedNumber;
        public string DeedDate;
        public string DeedType;
        public string Authority;
        public string Notes;

        public Deed() { }

        public Deed(Deed copie) => Copiere.Campuri(copie, this);
    }

    /// <summary>
    /// When a document is written, addresses are numbered by reference. One Address object shared
    /// by the land and a person gets a single ADDRESSID, while two equal but separate objects get
    /// two.
    /// </summary>
    public class Address
    {
        public string Sirsup;
        public string Siruta;
        public bool Intravilan;
        public string DistrictType;
        public string DistrictName;
        public string StreetType;
        public string StreetName;
        public string PostalNumber;
        public string Block;
        public string Entry;
        public string Floor;
        public string ApNo;
        public string Zipcode;
        public string Description;

        public Address() { }

        public Address(Address copie) => Copiere.Campuri(copie, this);

        /// <summary>Numele membrilor adresei, așa cum apar în schimbările simulate de reguli.</summary>
        public static class Grupuri
        {
            /// <summary>
            /// nameof keeps these constants equal to the field names, "Sirsup", "Siruta" and
            /// "Zipcode", even if a field is renamed.
            /// </summary>
            public const string LocalitateSirsupActiv = nameof(Sirsup);
            public const string LocalitateSirutaActiv = nameof(Siruta);
            public const string ValCodPostal = nameof(Zipcode);
            // Valoarea booleană falsă, așa cum o scrie simularea regulilor.
            public const string ValFalse = "Nu";
        }
    }
}
