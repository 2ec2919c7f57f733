/*
 * Builds an in-memory list of Registration objects from an XML preset whose root holds
 * Registration and Deed elements. The constructor keeps the root and parses immediately, so the
 * public registrations list is already filled when construction returns. Each Registration's
 * DEEDID is matched against the Deed elements, joining the two element kinds into one object
 * graph.
 */
using DxfClasses;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VelviLin.Core.Managers.PresetManager
{
    class Preset
    {
        XElement Root;
        XDocument XDocument;
        public List<Registration> registrations = new List<Registration>();
        /// <summary>
        /// Root must be non-null, because all parsing happens here. A missing or non-integer DEEDID
        /// or REGISTRATIONID makes the constructor throw.
        /// </summary>
        public Preset(XDocument XDocument)
        {
            this.XDocument = XDocument;
            this.Root = XDocument.Root;
            LoadRegistrations();

        }

        private Deed LoadDeed(int deedId)
        {
            // The first Deed with a matching DEEDID wins. If none matches, deedElements is null
            // and the reads below throw. A Deed element lacking DEEDID throws during the search
            // itself.
            XElement deedElements = Root.Elements("Deed").FirstOrDefault(d => (int)d.Element("DEEDID") == deedId);

            Deed deed = new Deed()
            {
                DeedNumber = (string)deedElements.Element("DEEDNUMBER"),
                DeedDate = (string)deedElements.Element("DEEDDATE"),
                DeedType = (string)deedElements.Element("DEEDTYPE"),
                Authority = (string)deedElements.Element("AUTHORITY"),
                Notes = (string)deedElements.Element("NOTES")
            };

            return deed;
        }
        private void LoadRegistrations()
        {
            List<XElement> allRegistration = Root.Elements("Registration").ToList();

            foreach (XElement item in allRegistration)
            {
                int regId = (int)item.Element("REGISTRATIONID");

                // Missing text elements become null through the string cast instead of throwing.
                // Each registration builds its own Deed instance, even when several registrations
                // share a DEEDID.
                Registration registration = new Registration()
                {
                    RegistrationType = (string)item.Element("REGISTRATIONTYPE"),
                    RightType = (string)item.Element("RIGHTTYPE"),
                    Notes = (string)item.Element("NOTES"),
                    RightComment = (string)item.Element("RIGHTCOMMENT"),
                    Title = (string)item.Element("TITLE"),
                    QuotaType = (string)item.Element("QUOTATYPE"),
                    ActualQuota = (string)item.Element("ACTUALQUOTA"),
                    LBPartNo = (string)item.Element("LBPARTNO"),
                    Position = (string)item.Element("POSITION"),
                    AppDate = (string)item.Element("APPDATE"),
                    InitialQuota = (string)item.Element("INITIALQUOTA"),
                    ValueCurrency = (string)item.Element("VALUECURRENCY"),
                    ValueAmount = (string)item.Element("VALUEAMOUNT"),
                    Comments = (string)item.Element("COMMENTS"),
                    deed = LoadDeed((int)item.Element("DEEDID"))
                };

                registrations.Add(registration);
            }
        }
    }
}
