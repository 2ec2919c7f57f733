namespace EasyOcr_IDReader
{
    /// <summary>
    /// Represents the fields extracted from a Romanian ID image after OCR processing.
    /// Includes parsed CNP data (TipDocument, SERIA/NUMAR) and address fields from EasyOcrSharp.
    /// </summary>
    public class IdFieldResult
    {
        /// <summary>Document type</summary>
        public string? TipDocument { get; set; }

        /// <summary>Romanian Personal Numeric Code (CNP)</summary>
        public string? CNP { get; set; }

        /// <summary>Document series (SERIA, e.g., "RN", "TM")</summary>
        public string? SERIA { get; set; }

        /// <summary>Document number (NUMAR)</summary>
        public string? NUMAR { get; set; }

        /// <summary>Cardholder's last name</summary>
        public string? NUME { get; set; }

        /// <summary>Cardholder's first name</summary>
        public string? PRENUME { get; set; }

        /// <summary>Gender: M or F</summary>
        public string? SEX { get; set; }

        /// <summary>Romanian county (Județ)</summary>
        public string? Judet { get; set; }

        /// <summary>Admin unit name (UAT/Municipality)</summary>
        public string? UAT { get; set; }

        /// <summary>Locality/City name</summary>
        public string? Localitate { get; set; }

        /// <summary>Street type (Str., B-dul, Bdul, Sos., Calea)</summary>
        public string? StreetType { get; set; }

        /// <summary>Street name</summary>
        public string? StreetName { get; set; }

        /// <summary>Building number</summary>
        public string? Number { get; set; }

        /// <summary>Block number (BL.)</summary>
        public string? Bloc { get; set; }

        /// <summary>Staircase (SC.)</summary>
        public string? Scara { get; set; }

        /// <summary>Floor (ET.)</summary>
        public string? Etaj { get; set; }

        /// <summary>Apartment number (AP.)</summary>
        public string? Apartment { get; set; }

        /// <summary>Raw OCR text containing all recognized content (for debugging)</summary>
        public string? Raw { get; set; }

        /// <summary>
        /// Each field prints on its own indented line, with "N/A" shown for null. Raw is left out
        /// of the output.
        /// </summary>
        public override string ToString()
        {
            var result = new System.Text.StringBuilder();
            // The two "Număr" labels are different fields: the first is the document number
            // (NUMAR) and the second is the building number.
            result.AppendLine($"  Tip Document: {TipDocument ?? "N/A"}");
            result.AppendLine($"  CNP: {CNP ?? "N/A"}");
            result.AppendLine($"  Seria: {SERIA ?? "N/A"}");
            result.AppendLine($"  Număr: {NUMAR ?? "N/A"}");
            result.AppendLine($"  Nume: {NUME ?? "N/A"}");
            result.AppendLine($"  Prenume: {PRENUME ?? "N/A"}");
            result.AppendLine($"  Sex: {SEX ?? "N/A"}");
            result.AppendLine($"  Județ: {Judet ?? "N/A"}");
            result.AppendLine($"  UAT: {UAT ?? "N/A"}");
            result.AppendLine($"  Localitate: {Localitate ?? "N/A"}");
            result.AppendLine($"  Tip Stradă: {StreetType ?? "N/A"}");
            result.AppendLine($"  Nume Stradă: {StreetName ?? "N/A"}");
            result.AppendLine($"  Număr: {Number ?? "N/A"}");
            result.AppendLine($"  Bloc: {Bloc ?? "N/A"}");
            result.AppendLine($"  Scara: {Scara ?? "N/A"}");
            result.AppendLine($"  Etaj: {Etaj ?? "N/A"}");
            result.AppendLine($"  Apartament: {Apartment ?? "N/A"}");
            return result.ToString();
        }
    }
}
