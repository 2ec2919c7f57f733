/*
 * Two save targets implement IDestinatieDocument, and each returns a message string for the user.
 * DestinatieFisier writes to a fully resolved file path, and SalveazaCa repoints both the document
 * and the destination after a successful write. DestinatieSector validates the document through
 * the CGDocManager singleton, stores it in the database and then runs an optional callback. Its
 * save-as always throws. Both Exporta methods write a file with appDate without changing the
 * destination.
 */
namespace VelviLin.Core.CgxmlEditor
{
    using System;
    using System.IO;

    /// <summary>
    /// Destinație pentru un document CGXML salvat într-un fișier.
    /// </summary>
    public sealed class DestinatieFisier : IDestinatieDocument
    {
        public DestinatieFisier(string cale)
        {
            // The path is resolved once against the current directory, so a relative path stays
            // fixed even if the current directory changes later.
            Cale = Path.GetFullPath(cale);
        }

        public string Cale { get; private set; }
        public bool DinSector => false;
        public bool PoateSalvaCa => true;

        public string Salveaza(DocumentManager.CGXmlDoc document)
        {
            // A normal save passes null for appDate; only Exporta supplies one.
            document.SaveTo(Cale, null);
            return baa.cal.BBH() + Path.GetFileName(Cale) + baa.cal.az();
        }

        /// <summary>Schimbă calea destinației.</summary>
        public void Muta(string caleNoua) => Cale = Path.GetFullPath(caleNoua);

        public string SalveazaCa(
            DocumentManager.CGXmlDoc document, string caleNoua)
        {
            // CGXmlPath and Cale are assigned only after SaveTo returns, so a failed write leaves
            // both unchanged.
            string cale = Path.GetFullPath(caleNoua);
            document.SaveTo(cale, null);
            document.CGXmlPath = cale;
            Cale = cale;
            return baa.cal.BBh() + Path.GetFileName(cale) + baa.cal.az();
        }

        public string Exporta(
            DocumentManager.CGXmlDoc document, string cale, string appDate)
        {
            // Exporting leaves Cale and the document's CGXmlPath as they were.
            string full = Path.GetFullPath(cale);
            document.SaveTo(full, appDate);
            return baa.cal.BBI() + full + baa.cal.az();
        }
    }

    /// <summary>
    /// Destinație pentru un document salvat în baza de date; acțiunea opțională
    /// rulează după salvare.
    /// </summary>
    public sealed class DestinatieSector : IDestinatieDocument
    {
        readonly Action _dupaSalvare;
        public DestinatieSector(Action dupaSalvare = null)
        {
            _dupaSalvare = dupaSalvare;
        }

        public string Cale => null;
        public bool DinSector => true;
        public bool PoateSalvaCa => false;

        public string Salveaza(DocumentManager.CGXmlDoc document)
        {
            // The callback runs only after validation and the database save both return, so an
            // exception from either one skips it.
            DocumentManager.CGDocManager.Instance.ValidateCGXmlDoc(document);
            DocumentManager.CGDocManager.Instance.SaveDocumentToDatabase(
                document);
            _dupaSalvare?.Invoke();
            return $"{baa.cal.Je()}{document.ID}{baa.cal.BBi()}";
        }

        /// <summary>
        /// PoateSalvaCa is false for this destination, so callers are expected to check it before
        /// calling this method.
        /// </summary>
        public string SalveazaCa(
            DocumentManager.CGXmlDoc document, string caleNoua) =>
            throw new InvalidOperationException(
                baa.cal.BBJ());

        public string Exporta(
            DocumentManager.CGXmlDoc document, string cale, string appDate)
        {
            // The path is resolved before validation, so an invalid path throws before the
            // document is checked.
            string full = Path.GetFullPath(cale);
            DocumentManager.CGDocManager.Instance.ValidateCGXmlDoc(document);
            document.SaveTo(full, appDate);
            return $"{baa.cal.Je()}{document.ID}{baa.cal.BBj()}{full}{baa.cal.az()}";
        }
    }
}
