/*
 * Reads registration elements from a document root into Registration objects, each linked to a
 * Deed looked up by id among the deed elements under the same root. The constructor does all the
 * parsing at once, filling the public registrations list before the reader is returned.
 */
using System.Xml.Linq;
using DxfClasses;

namespace VelviLin.SavingLibraries.XmlFormat
{
    internal class VelviLinReader
    {
        private XElement Root;
        private XDocument XDocument;

        public List<Registration> registrations = new List<Registration>();

        public VelviLinReader(XDocument document)
        {
            this.XDocument = document;
            this.Root = document.Root;

            CitesteInscrieri();
        }

        private Deed CitesteAct(int deedId)
        {
            // The explicit int conversion needs every scanned deed element to have an id child
            // that holds an integer, or the conversion throws.
            XElement Acte = Root.Elements(baa.cal.aDy()).FirstOrDefault(element => (int)element.Element(baa.cal.adh()) == deedId);

            // Casting XElement to string gives null for a missing child, so absent fields become
            // null instead of raising errors.
            Deed Acte1 = new Deed
            {
                DeedNumber = (string)Acte.Element(baa.cal.aDZ()),
                DeedDate = (string)Acte.Element(baa.cal.aDz()),
                DeedType = (string)Acte.Element(baa.cal.adA()),
                Authority = (string)Acte.Element(baa.cal.ada()),
                Notes = (string)Acte.Element(baa.cal.Ie())
            };

            return Acte1;
        }

        private void CitesteInscrieri()
        {
            // ToList takes a snapshot of the matching elements before the loop starts.
            foreach (XElement Item in Root.Elements(baa.cal.acB()).ToList())
            {
                int Id = (int)Item.Element(baa.cal.adB());
                Registration Inscriere = new Registration
                {
                    RegistrationType = (string)Item.Element(baa.cal.eu()),
                    RightType = (string)Item.Element(baa.cal.adb()),
                    Notes = (string)Item.Element(baa.cal.Ie()),
                    RightComment = (string)Item.Element(baa.cal.adC()),
                    Title = (string)Item.Element(baa.cal.adc()),
                    QuotaType = (string)Item.Element(baa.cal.adD()),
                    ActualQuota = (string)Item.Element(baa.cal.add()),
                    LBPartNo = (string)Item.Element(baa.cal.adE()),
                    Position = (string)Item.Element(baa.cal.ade()),
                    AppDate = (string)Item.Element(baa.cal.adF()),
                    InitialQuota = (string)Item.Element(baa.cal.adf()),
                    ValueCurrency = (string)Item.Element(baa.cal.adG()),
                    ValueAmount = (string)Item.Element(baa.cal.adg()),
                    Comments = (string)Item.Element(baa.cal.adH()),
                    deed = CitesteAct((int)Item.Element(baa.cal.adh()))
                };

                registrations.Add(Inscriere);
            }
        }
    }
}
