using System.Collections.Generic;

namespace DxfClasses
{
    /// <summary>Un imobil: terenul, parcelele, clădirile și înscrierile lui.</summary>
    public class Document
    {
        public Land land = new();
        public List<Parcel> parcels = new();
        public List<Building> buildings = new();
        public List<Registration> registrations = new();

        /// <summary>IE-ul imobilului (E2IDENTIFIER al terenului).</summary>
        public string electronicID { get; set; }
        public bool ActiveIeID { get; set; }

        /// <summary>IE-ul după care se lucrează.</summary>
        public virtual string IeEfectiv => electronicID;

        /// <summary>Aria țintă din IE (text, ca în IE).</summary>
        public string IEArea { get; set; }
        public bool IeLipsaInCache { get; set; }
    }
}
