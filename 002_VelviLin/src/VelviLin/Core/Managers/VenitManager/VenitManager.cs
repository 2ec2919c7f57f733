/*
 * Sorts a batch of XML files into three categories and turns the category counts into a fee total.
 * Analizeaza loads each path into a CGXmlDoc and passes it to Clasifica. The result is stored as
 * an ImobilClasificat, or as a FisierNeprocesat if anything throws, so one bad file does not stop
 * the batch. Clasifica checks three rules in a fixed order and returns the first that matches.
 * RezultatVenit holds both lists and derives the counts used by CalculeazaVenit.
 */
using DxfClasses;
using static VelviLin.Core.FunctionLibrary.StringHelpers;
using DocumentManager;

namespace VelviLin.Core.Managers.VenitManager
{
    public sealed class ImobilClasificat
    {
        public string FileName => Path.GetFileName(FilePath);
        public string FilePath { get; init; } = string.Empty;
        public int ID { get; init; }
        public string? ElectronicID { get; init; }
        public CategorieImobil Categorie { get; init; }
        /// <summary>
        /// Derived on every read from Categorie, so the text always follows the stored category.
        /// </summary>
        public string CategorieText => VenitCalculator.NumeCategorie(Categorie);
        public string Motiv { get; init; } = string.Empty;
    }

    public sealed class FisierNeprocesat
    {
        public string FileName => Path.GetFileName(FilePath);
        public string FilePath { get; init; } = string.Empty;
        public string Eroare { get; init; } = string.Empty;
    }

    public sealed class RezultatVenit
    {
        public List<ImobilClasificat> Imobile { get; } = new();
        public List<FisierNeprocesat> Erori { get; } = new();
        /// <summary>
        /// These counts scan Imobile on each access rather than being cached; files in Erori are
        /// never counted.
        /// </summary>
        public int NrIdentificate => Imobile.Count(d => d.Categorie == CategorieImobil.Identificat);
        public int NrNeidentificate => Imobile.Count(d => d.Categorie == CategorieImobil.Neidentificat);
        public int NrCuIE => Imobile.Count(d => d.Categorie == CategorieImobil.CuIE);
        public int NrTotal => Imobile.Count;

        public decimal CalculeazaVenit(decimal plataPerImobil, decimal multiplicatorNeidentificat, decimal multiplicatorIE)
        {
            // Example: plataPerImobil 10, multiplicatorNeidentificat 0.5, multiplicatorIE 2, with
            // 4 identified, 2 unidentified and 1 with IE gives 10 * (4 + 0.5*2 + 2*1) = 10 * 7 =
            // 70.
            return plataPerImobil * (NrIdentificate + multiplicatorNeidentificat * NrNeidentificate + multiplicatorIE * NrCuIE);
        }
    }

    public static class VenitCalculator
    {
        private const string CnpNeidentificat = "0000000000000";
        private const string TipIntabulare = "INTAB";
        private const string TipNotare = "NOTATION";
        private static readonly string[] TexteNotarePosesie = { baa.cal.aDY() };

        public static string NumeCategorie(CategorieImobil categorie) => categorie switch
        {
            CategorieImobil.Identificat => baa.cal.Dd(), CategorieImobil.CuIE => baa.cal.aDv(), _ => baa.cal.Uw()
        };

        /// <summary>
        /// A person needs a non-null object, Identified set, and a trimmed IdCode that is not
        /// ordinal-equal to one fixed comparison string; trimming means surrounding spaces do not
        /// affect the match.
        /// </summary>
        public static bool EstePersoanaIdentificata(Person? person)
        {
            if (person == null || !person.Identified) return false;
            return !string.Equals(person.IdCode?.Trim(), baa.cal.FJ(), StringComparison.Ordinal);
        }

        /// <summary>
        /// A null Persons collection yields false instead of throwing.
        /// </summary>
        private static bool AreProprietariIdentificati(Registration registration)
            => registration.Persons?.Any(EstePersoanaIdentificata) ?? false;

        /// <summary>
        /// The type comparison ignores case.
        /// </summary>
        private static bool EsteInscriere(Registration reg, string tip) =>
            string.Equals(reg.RegistrationType, tip, StringComparison.OrdinalIgnoreCase);

        private static bool ExistaIntabulareIdentificata(IEnumerable<Registration>? registrations)
        {
            if (registrations is null) return false;
            // Null entries are skipped; a single registration of the matching type with at least
            // one identified person is enough.
            return registrations.Any(d => d is not null && EsteInscriere(d, baa.cal.FR()) && AreProprietariIdentificati(d));
        }

        private static bool ExistaNotarePosesieIdentificata(IEnumerable<Registration>? registrations)
        {
            if (registrations is null) return false;
            // Type match, similar note text and an identified person must all hold on the same
            // registration, not spread across several.
            return registrations.Any(d => d is not null && EsteInscriere(d, baa.cal.Fe()) && ContainsSimilar(d.Notes, TexteNotarePosesie) && AreProprietariIdentificati(d));
        }

        /// <summary>
        /// The checks run in priority order, so an electronic ID outranks any registration data;
        /// every return path assigns motiv.
        /// </summary>
        public static CategorieImobil Clasifica(CGXmlDoc doc, out string motiv)
        {
            if (!string.IsNullOrWhiteSpace(doc.electronicID))
            {
                motiv = baa.cal.aDW() + doc.electronicID.Trim() + baa.cal.aq();
                return CategorieImobil.CuIE;
            }
            if (ExistaIntabulareIdentificata(doc.registrations))
            {
                motiv = baa.cal.aDw();
                return CategorieImobil.Identificat;
            }
            // With land null the lifted comparison is false, so this branch only runs when coarea
            // is explicitly false.
            if (doc.land?.coarea == false && ExistaNotarePosesieIdentificata(doc.registrations))
            {
                motiv = baa.cal.aDX();
                return CategorieImobil.Identificat;
            }
            motiv = baa.cal.aDx();
            return CategorieImobil.Neidentificat;
        }

        /// <summary>
        /// Each path gets its own try block, so a failure is recorded and the loop moves on to the
        /// next file.
        /// </summary>
        public static RezultatVenit Analizeaza(IEnumerable<string> cale)
        {
            var rezultat = new RezultatVenit();
            foreach (string caleFisier in cale)
            {
                try
                {
                    var doc = new CGXmlDoc();
                    doc.LoadFromFile(caleFisier);

                    CategorieImobil categorie = Clasifica(doc, out string motiv);

                    rezultat.Imobile.Add(new ImobilClasificat
                    {
                        FilePath = caleFisier,
                        ID = doc.ID,
                        ElectronicID = doc.electronicID,
                        Categorie = categorie,
                        Motiv = motiv
                    });
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept; the file adds no entry to Imobile.
                    rezultat.Erori.Add(new FisierNeprocesat { FilePath = caleFisier, Eroare = ex.Message });
                }
            }
            return rezultat;
        }
    }
}
