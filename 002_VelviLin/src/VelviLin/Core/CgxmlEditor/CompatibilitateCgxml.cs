/*
 * Compares a CGXML document against tables of the record elements and child fields the editor
 * handles, and returns readable messages about everything else. Analizeaza groups the root's
 * children by local name, ignoring case. A group whose name is missing from Cunoscute is reported
 * once with its count, but only if some member has content. In a known group, each child that
 * carries content but is not allowed is counted across all records, and the message uses the
 * wording from CititeNescrise when that table lists the pair. Two further checks then look at how
 * many elements of one kind appear and at differing values of one child across another kind of
 * record.
 */
namespace VelviLin.Core.CgxmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Verifică structurile CGXML pe care editorul nu le acoperă.
    /// </summary>
    public static class CompatibilitateCgxml
    {
        /// <summary>
        /// The keys are record element names and the values are the child names the editor handles;
        /// Multime makes both sides compare ignoring case.
        /// </summary>
        static readonly Dictionary<string, HashSet<string>> Cunoscute = new(StringComparer.OrdinalIgnoreCase)
        {
            [baa.cal.aLq()] =
                Multime(baa.cal.aLR(), baa.cal.aLr(), baa.cal.aLS(), baa.cal.aLs(), baa.cal.aLT()),
            [baa.cal.aLt()] = Multime(baa.cal.aLU(), baa.cal.aLu(), baa.cal.aLV(), baa.cal.aLv(), baa.cal.wl(), baa.cal.wM()),
            [baa.cal.aLO()] = Multime(baa.cal.aLW(), baa.cal.aLw(), baa.cal.hz(), baa.cal.aLX(), baa.cal.aLx(), baa.cal.aLY(), baa.cal.aLy(), baa.cal.Ie(), baa.cal.aLZ(), baa.cal.aLz(), baa.cal.alA(), baa.cal.ala(), baa.cal.alB(), baa.cal.alb(), baa.cal.alC()),
            [baa.cal.DP()] = Multime(baa.cal.hz(), baa.cal.Ij(), baa.cal.IK(), baa.cal.Ik(), baa.cal.IL(), baa.cal.Il(), baa.cal.eV(), baa.cal.IM(), baa.cal.Im(), baa.cal.IN(), baa.cal.IO(), baa.cal.Io(), baa.cal.IP(), baa.cal.Ip(), baa.cal.Ir()),
            [baa.cal.alc()] = Multime(baa.cal.alD(), baa.cal.aLW(), baa.cal.ald(), baa.cal.aLX(), baa.cal.alE(), baa.cal.Ik(), baa.cal.ale(), baa.cal.alF(), baa.cal.alf(), baa.cal.Ie(), baa.cal.ala(), baa.cal.alB(), baa.cal.alb(), baa.cal.alC()),
            [baa.cal.aLp()] = Multime(baa.cal.aLV(), baa.cal.aLW(), baa.cal.hz(), baa.cal.alG(), baa.cal.aLX(), baa.cal.alg(), baa.cal.alH(), baa.cal.alh(), baa.cal.Ie(), baa.cal.alI(), baa.cal.ali(), baa.cal.alA(), baa.cal.ala(), baa.cal.alB(), baa.cal.alb(), baa.cal.alC()),
            [baa.cal.acB()] = Multime(baa.cal.adB(), baa.cal.eu(), baa.cal.adb(), baa.cal.adC(), baa.cal.Ie(), baa.cal.adh(), baa.cal.adc(), baa.cal.adD(), baa.cal.adf(), baa.cal.@add(), baa.cal.adG(), baa.cal.adg(), baa.cal.adH(), baa.cal.adE(), baa.cal.ade(), baa.cal.alJ(), baa.cal.adF()),
            [baa.cal.IA()] = Multime(baa.cal.IS(), baa.cal.hz(), baa.cal.Ia(), baa.cal.Ig(), baa.cal.IB(), baa.cal.If(), baa.cal.IG(), baa.cal.Ib(), baa.cal.IC(), baa.cal.Ic(), baa.cal.ID(), baa.cal.ev(), baa.cal.Id(), baa.cal.IE(), baa.cal.Ie(), baa.cal.IH(), baa.cal.IF(), baa.cal.aLT(), baa.cal.adB()),
            [baa.cal.aDy()] = Multime(baa.cal.adh(), baa.cal.aDZ(), baa.cal.aDz(), baa.cal.adA(), baa.cal.ada(), baa.cal.Ie(), baa.cal.aLT()),
            [baa.cal.alj()] = Multime(baa.cal.alK(), baa.cal.adB(), baa.cal.aLW(), baa.cal.aLV())
        };

        /// <summary>
        /// This table uses the default case-sensitive comparer. The lookup upper-cases only the
        /// child name, so the container part must match the group key's spelling exactly.
        /// </summary>
        static readonly Dictionary<(string Container, string Camp), string> CititeNescrise = new()
        {
            [(baa.cal.DP(), baa.cal.In())] = baa.cal.alk(),
            [(baa.cal.aLp(), baa.cal.alL())] = baa.cal.all(),
            [(baa.cal.alc(), baa.cal.alA())] = baa.cal.alM(),
            [(baa.cal.aLq(), baa.cal.alm())] = baa.cal.alN(),
            [(baa.cal.aLq(), baa.cal.aln())] = baa.cal.alO()
        };

        /// <summary>
        /// These are the display labels used by EtichetaElement for a few record names.
        /// </summary>
        static readonly Dictionary<string, string> NumeElemente = new(StringComparer.OrdinalIgnoreCase)
        {
            [baa.cal.alo()] = baa.cal.alP(),
            [baa.cal.alp()] = baa.cal.alQ(),
            [baa.cal.aLO()] = baa.cal.alq(),
            [baa.cal.aLp()] = baa.cal.alR()
        };

        /// <summary>
        /// Raportează elementele și câmpurile cu conținut pe care editorul nu le cunoaște.
        /// </summary>
        public static IReadOnlyList<string> Analizeaza(XDocument xml)
        {
            var root = xml.Root;
            // A document without a root yields an empty list.
            if (root == null) return Array.Empty<string>();
            var probleme = new List<string>();
            // Grouping ignores case, and grup.Key keeps the spelling of the first element in the
            // group.
            foreach (var grup in root.Elements().GroupBy(
                         a => a.Name.LocalName, StringComparer.OrdinalIgnoreCase))
            {
                if (!Cunoscute.TryGetValue(grup.Key, out var permise))
                {
                    // A group made only of empty elements is skipped without a message.
                    if (grup.Any(HasContent))
                    {
                        probleme.Add($"{NumarInvariant(grup.Count())}{baa.cal.aLM()}{grup.Key}{baa.cal.dd()}{EtichetaElement(grup.Key)}{baa.cal.aLm()}");
                    }
                    continue;
                }
                // The sorted dictionary lists each group's unknown fields in name order, ignoring
                // case. Counts are occurrences, so one record holding the same child twice adds 2.
                var extra = new SortedDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var record in grup)
                    foreach (var copil in record.Elements().Where(HasContent))
                    {
                        var nume = copil.Name.LocalName;
                        // For example, if only A is allowed and child B has content in three
                        // records, extra holds B = 3.
                        if (!permise.Contains(nume))
                            extra[nume] = extra.TryGetValue(nume, out var numar) ? numar + 1 : 1;
                    }
                foreach (var (nume, numar) in extra)
                {
                    probleme.Add(CititeNescrise.TryGetValue((grup.Key, nume.ToUpperInvariant()), out var camp)
                        ? $"{CuMajuscula(camp)}{baa.cal.dS()}{grup.Key}{baa.cal.GV()}{nume}{baa.cal.aQ()}{NumarInvariant(numar)}{baa.cal.aLn()}"
                        : $"{grup.Key}{baa.cal.GV()}{nume}{baa.cal.df()}{NumarInvariant(numar)}{baa.cal.aLN()}");
                }
            }
            // Elements(string) matches the exact name without a namespace, unlike the
            // case-insensitive grouping above; more than one match is reported.
            int sigiliiMulte = root.Elements(baa.cal.aLO()).Count();
            if (sigiliiMulte > 1)
                probleme.Add($"{baa.cal.aLo()}{sigiliiMulte}{baa.cal.aLP()}");
            // This is the value of the named child of the first matching element; it is null if
            // either element is absent.
            var adresaTeren = (string)root.Element(baa.cal.aLO())?.Element(baa.cal.hz());
            // Values that are blank or equal to adresaTeren are dropped, and duplicates count
            // once: with values X, X, Y and adresaTeren X, the result is 1.
            int judeteAlte = root.Elements(baa.cal.aLp()).Select(a => (string)a.Element(baa.cal.hz())).Where(j => !string.IsNullOrWhiteSpace(j) && j != adresaTeren).Distinct().Count();
            if (judeteAlte > 0)
                probleme.Add(NumarInvariant(judeteAlte) + baa.cal.aLQ());
            return probleme;
        }

        /// <summary>
        /// The check is recursive: an element with children has content only if some descendant
        /// leaf has non-whitespace text. Attributes are not considered.
        /// </summary>
        static bool HasContent(XElement a) =>
            a.HasElements ? a.Elements().Any(HasContent) : !string.IsNullOrWhiteSpace(a.Value);
        /// <summary>
        /// Numele cunoscute ale elementelor sunt redate aici; celelalte primesc textul implicit.
        /// </summary>
        static string EtichetaElement(string nume) =>
            NumeElemente.TryGetValue(nume, out var eticheta)
                ? (baa.cal.dS() + eticheta + baa.cal.aq())
                : baa.cal.v();

        /// <summary>Număr în formă invariantă.</summary>
        static string NumarInvariant(int numar) =>
            numar.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Textul cu prima literă majusculă.
        /// </summary>
        static string CuMajuscula(string nume) =>
            nume.Length == 0
                ? nume
                : char.ToUpperInvariant(nume[0]) + nume[1..];

        /// <summary>
        /// All sets built here compare names ignoring case.
        /// </summary>
        static HashSet<string> Multime(params string[] nume) =>
            new(nume, StringComparer.OrdinalIgnoreCase);
    }
}
