/*
 * Finds the target area of the IE file named by each eligible document and stores it on the
 * document. Recalculeaza loads each distinct IE name once, in parallel, and keeps results in a
 * case-insensitive dictionary. Unreadable or missing files are stored as null, and that null flags
 * the document as missing from the cache. RecalculeazaSector reads the folder and the
 * measured-area option from config and reports the missing names.
 */
namespace PresetManager
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using DxfClasses;

    public static class AriaTintaIe
    {
        public static string Calculeaza(IEPreset ie, bool folosesteAriaMasurataDinIe)
        {
            Land teren = ie.land;
            string arieLegala = ArieLegala(teren.legalArea);
            // The non-short-circuit & still needs both operands: the measured area is used only
            // when the land has vertices and the option is on, otherwise the legal area is used.
            string arie = teren.Vertices.Count() != 0 & folosesteAriaMasurataDinIe ? teren.Area.ToString() : arieLegala;

            // If the area is empty or equals baa.cal.Gy(), the sum of the parcel areas is used
            // instead.
            if (string.IsNullOrEmpty(arie) || arie == baa.cal.Gy())
            {
                arie = ie.parcels.Sum((p) => p.Area).ToString();
            }

            return arie;
        }

        /// <summary>
        /// Accepts a comma as decimal separator and truncates: "123,7" becomes 123.7 and then
        /// "123". Text that is not a number makes decimal.Parse throw, which Recalculeaza catches.
        /// </summary>
        public static string ArieLegala(string valoare) => string.IsNullOrWhiteSpace(valoare) ? null : ((int)decimal.Parse(valoare.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture)).ToString();

        public static bool AreIe(Document doc) => doc.ActiveIeID && !string.IsNullOrWhiteSpace(doc.IeEfectiv);

        /// <summary>
        /// Builds the same path form that Recalculeaza uses for each name.
        /// </summary>
        public static string CaleIe(string folderIe, Document doc) => Path.Combine(folderIe, doc.IeEfectiv.Trim() + baa.cal.GZ());

        public static List<string> Recalculeaza(IEnumerable<Document> documente, string folderIe, bool folosesteAriaMasurataDinIe)
        {
            // The list is materialized because it is enumerated both for loading and for writing
            // back.
            var eligibile = documente.Where(AreIe).ToList();
            var arii = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Names are deduplicated ignoring case, so each file is loaded once; the dictionary
            // uses the same comparer, so any casing in a document finds its entry.
            Parallel.ForEach(eligibile.Select((d) => d.IeEfectiv.Trim()).Distinct(StringComparer.OrdinalIgnoreCase), (denumire) =>
            {
                string cale = Path.Combine(folderIe, denumire + baa.cal.GZ());
                string arie = null;
                if (File.Exists(cale))
                {
                    try
                    {
                        var ie = new IEPreset { ShowMessages = false };
                        ie.Load(cale);
                        arie = Calculeaza(ie, folosesteAriaMasurataDinIe);
                    }
                    catch
                    {
                        arie = null;
                    }
                }

                // Null results are stored too, so the lookup for every eligible document below
                // always finds a key.
                arii[denumire] = arie;
            });

            foreach (Document doc in eligibile)
            {
                string arie = arii[doc.IeEfectiv.Trim()];
                doc.IEArea = arie;
                doc.IeLipsaInCache = arie == null;
            }

            // The names with no area are returned in sorted order.
            return arii.Where((p) => p.Value == null).Select((p) => p.Key).OrderBy((d) => d).ToList();
        }

        /// <summary>
        /// Recalculează aria tintă a fiecărui IE însemnat în documente și avertizează dacă unele lipsesc din cache.
        /// </summary>
        public static void RecalculeazaSector(IEnumerable<Document> documente)
        {
            string folderIe = Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values[baa.cal.Gz()]);
            // A missing or unparsable option leaves the flag false.
            _ = bool.TryParse(ConfigLoader.Config.values.GetValueOrDefault(baa.cal.gA()), out bool folosesteAriaMasurataDinIe);
            List<string> lipsa = Recalculeaza(documente, folderIe, folosesteAriaMasurataDinIe);
            if (lipsa.Count > 0)
            {
                // At most 20 names are listed; a suffix from baa.cal.gb() is added when there are
                // more.
                VelviLin.Helpers.MessageManager.SendMessage(lipsa.Count + baa.cal.ga() + ConfigLoader.Config.values[baa.cal.Gz()] + baa.cal.gB() + string.Join(baa.cal.aQ(), lipsa.Take(20)) + (lipsa.Count > 20 ? baa.cal.gb() : baa.cal.v()), System.Windows.Media.Brushes.Orange);
            }
        }
    }
}
