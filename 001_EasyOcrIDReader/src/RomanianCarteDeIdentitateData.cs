/*
 * Holds the fields read from a Romanian identity document as independent settable properties with
 * no logic of its own, so every field stays null until a caller assigns it.
 */
namespace EasyOcr_IDReader
{
    /// <summary>
    /// Represents the structured data extracted from a Romanian identity document.
    /// </summary>
    public class RomanianCarteDeIdentitateData
    {
        public string? Cnp { get; set; }

        public string? Nume { get; set; }

        public string? Prenume { get; set; }

        public string? FirstName { get; set; }

        public string? MiddleName { get; set; }

        public string? Nationalitate { get; set; }

        public string? LocNastere { get; set; }

        /// <summary>
        /// Domiciliu and DomiciliuFull are separate properties, and setting one never changes the
        /// other.
        /// </summary>
        public string? Domiciliu { get; set; }

        public string? Emisa { get; set; }

        public string? Serie { get; set; }

        public string? Numar { get; set; }

        public string? Sex { get; set; }

        public string? TipDocument { get; set; }

        public string? DomiciliuFull { get; set; }

        /// <summary>
        /// Each street and locality value below has a second property ending in Abbr; nothing links
        /// the pair, so a caller setting one must set its partner.
        /// </summary>
        public string? StreetType { get; set; }
        public string? StreetTypeAbbr { get; set; }
        public string? StreetName { get; set; }

        public string? Number { get; set; }

        public string? Bloc { get; set; }

        public string? Scara { get; set; }

        public string? Etaj { get; set; }

        public string? Apartment { get; set; }

        /// <summary>
        /// The main and secondary groups each keep a type, its Abbr form and a name, for two levels
        /// of place.
        /// </summary>
        public string? TypeOfCityMain { get; set; }
        public string? TypeOfCityMainAbbr { get; set; }
        public string? ComunaName { get; set; }

        public string? TypeOfCitySecondary { get; set; }
        public string? TypeOfCitySecondaryAbbr { get; set; }
        public string? SecondaryName { get; set; }

        public string? LocalityLine { get; set; }
        public string? City { get; set; }
        public string? County { get; set; }
        public string rawAddress { get; set; }
    }
}
