using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace VelviLin.Core.Verificare;

/// <summary>Alege esantionul si ia sursa partii a III-a. Fara WPF, ca si restul nucleului.</summary>
public static class VerificareSector
{
    public const double ProcentImplicit = 20;

    /// <summary>Potriveste PDF-urile cu imobilele dupa Id.</summary>
    public static PotrivirePdf PotrivestePdf(
        IEnumerable<string> fisiere, IReadOnlyCollection<int> iduri)
    {
        var rezultat = new PotrivirePdf();
        // A HashSet passed in is used as is; any other collection is copied once so each Contains
        // stays a hash lookup.
        IReadOnlySet<int> permise = iduri as IReadOnlySet<int> ?? iduri.ToHashSet();

        // X si x sunt aceeasi extensie. Fara OrdinalIgnoreCase, pe acelasi disc
        // X.pdf si x.pdf ajung amandoua in Duble.
        foreach (string fisier in fisiere.Where(a => !string.IsNullOrWhiteSpace(a))
                                         .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // A null id and an id outside the set both send the file to Necorelate.
            int? id = global::A.d.a(fisier);
            if (id is not { } codul || !permise.Contains(codul))
            {
                // Fisierul ramane in folder, nefolosit de nimeni.
                rezultat.Necorelate.Add(Path.GetFileName(fisier));
                continue;
            }

            // Doua PDF-uri pentru acelasi Id: se pastreaza primul si se anunta.
            if (!rezultat.PeId.TryAdd(codul, fisier))
            {
                rezultat.Duble.Add(Path.GetFileName(fisier));
            }
        }
        return rezultat;
    }

    /// <summary>Cati documente intra in esantion; nimic mai mult de 100% din populatie.</summary>
    public static int MarimeEsantion(int populatie, ModEsantion mod, double valoare)
    {
        // NaN, zero or a negative value give an empty sample rather than the clamp's minimum of
        // one.
        if (populatie <= 0 || double.IsNaN(valoare) || valoare <= 0)
        {
            return 0;
        }

        // Rounding to six decimals first stops float noise from pushing Ceiling up one: 20% of 15
        // is 3, not 4. Any positive request yields at least one and at most the population.
        return (int)Math.Clamp(
            mod == ModEsantion.Procent
                ? Math.Ceiling(Math.Round(populatie * valoare / 100, 6))
                : Math.Floor(valoare),
            1, populatie);
    }

    /// <summary>Fisher-Yates. Candidatii sunt sortati inainte de amestec, ca esantionul
    /// sa depinda doar de generator.</summary>
    public static List<int> TrageEsantion(
        IEnumerable<int> candidati, int marime, Random aleator)
    {
        // Distinct and sorted, so the same seed gives the same sample whatever the input order.
        var lista = candidati.Distinct().OrderBy(a => a).ToList();
        int luate = Math.Clamp(marime, 0, lista.Count);

        // Partial Fisher-Yates: only the first luate slots are shuffled, each drawn from the
        // not-yet-taken tail.
        for (int i = 0; i < luate; i++)
        {
            int j = aleator.Next(i, lista.Count);
            (lista[i], lista[j]) = (lista[j], lista[i]);
        }
        // The result is sorted again so the output order does not reveal the draw order.
        return lista.Take(luate).OrderBy(a => a).ToList();
    }

    public static PlanVerificare Planifica(
        PotrivirePdf pdf,
        IReadOnlyDictionary<int, SursaParteaIII> parteaIII,
        ModEsantion mod, double valoare, Random aleator,
        IReadOnlySet<int>? faraDosarIe = null)
    {
        IReadOnlySet<int> dosare = faraDosarIe ?? new HashSet<int>();

        // Imobilele fara dosar IE nu intra in populatie; ajung oricum in plan.
        var candidati = pdf.PeId.Keys.Where(a => !dosare.Contains(a)).ToList();

        int populatie = candidati.Count;
        int marime = MarimeEsantion(populatie, mod, valoare);

        // Esantionul se ia doar dintre cele fara parte a III-a; cele care o au
        // intra oricum in plan.
        var esantion = TrageEsantion(
            candidati.Where(a => !parteaIII.ContainsKey(a)), marime, aleator).ToHashSet();

        // An id can be in several sets; Distinct makes one element carrying all its reasons as
        // flags.
        var elemente = esantion.Concat(parteaIII.Keys).Concat(dosare)
            .Distinct()
            .OrderBy(a => a)
            .Select(id =>
            {
                MotivVerificare motiv = MotivVerificare.Niciunul;
                if (esantion.Contains(id))
                {
                    motiv |= MotivVerificare.Esantion;
                }
                if (dosare.Contains(id))
                {
                    motiv |= MotivVerificare.FaraDosarIe;
                }
                // For ids absent from the dictionary, sursa stays default, which counts as no part
                // III.
                parteaIII.TryGetValue(id, out SursaParteaIII sursa);
                if (sursa != default)
                {
                    motiv |= MotivVerificare.ParteaIII;
                }
                // Ids in the plan without a matched PDF get a null path.
                return new ElementVerificare(id, motiv, sursa, pdf.PeId.GetValueOrDefault(id));
            })
            .ToList();

        return new PlanVerificare(populatie, marime, elemente);
    }

    /// <summary>Inscrierile pot veni si null.</summary>
    public static bool AreParteaIII(IEnumerable<DxfClasses.Registration?>? inscrieri)
    {
        if (inscrieri is null)
        {
            return false;
        }
        return inscrieri.Any(i => i is not null && EsteTextParteaIII(i.LBPartNo));
    }

    private static bool EsteTextParteaIII(string? d)
    {
        // Whitespace around the part number is ignored; null never matches.
        return d?.Trim() == baa.cal.aca();
    }

    /// <summary>Cauta partea a III-a in fisierul IE.</summary>
    public static bool IeAreParteaIII(string caleIe)
    {
        // DTDs are ignored and no external resolver is used, so the file cannot pull other
        // resources.
        var setari = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using var cititor = XmlReader.Create(caleIe, setari);
        XElement? radacina = XDocument.Load(cititor).Root;
        return radacina is not null && radacina.Elements(baa.cal.acB()).Any(
            a => EsteTextParteaIII((string?)a.Element(baa.cal.adE())));
    }

    /// <summary>Sursa partii a III-a pentru fiecare document: din CGXML si/sau din
    /// fisierul IE. Fiecare fisier IE se citeste o singura data.</summary>
    public static Dictionary<int, SursaParteaIII> CuParteaIII(
        IEnumerable<DocumentManager.CGXmlDoc> documente, string folderIe,
        CancellationToken anulare = default)
    {
        var lista = documente.Where(a => a is not null).ToList();
        var rezultat = new Dictionary<int, SursaParteaIII>();

        // Cgxml is set first so the Ie flag below can be OR-ed onto it.
        foreach (var doc in lista.Where(a => AreParteaIII(a.registrations)))
        {
            rezultat[doc.ID] = SursaParteaIII.Cgxml;
        }

        // Documents sharing an IE name, case and surrounding spaces aside, share one read of that
        // file.
        var grupuri = lista.Where(a => !string.IsNullOrWhiteSpace(a.IeEfectiv))
                           .GroupBy(a => a.IeEfectiv!.Trim(), StringComparer.OrdinalIgnoreCase)
                           .ToList();

        var ieCuParteaIII = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        // The dictionary is written from several threads, hence the concurrent type; only true
        // results are stored.
        Parallel.ForEach(
            grupuri.Select(a => a.Key),
            new ParallelOptions { CancellationToken = anulare },
            calea =>
            {
                string caleIe = Path.Combine(folderIe, calea + ".xml");
                try
                {
                    if (File.Exists(caleIe) && IeAreParteaIII(caleIe))
                    {
                        ieCuParteaIII[calea] = true;
                    }
                }
                catch (Exception)
                {
                    // IE corupt sau ilizibil: se trateaza ca fara parte a III-a.
                }
            });

        // Merging happens after the parallel step, on one thread, since rezultat is a plain
        // Dictionary.
        foreach (var grup in grupuri.Where(a => ieCuParteaIII.ContainsKey(a.Key)))
        {
            foreach (var doc in grup)
            {
                rezultat[doc.ID] = rezultat.GetValueOrDefault(doc.ID) | SursaParteaIII.Ie;
            }
        }
        return rezultat;
    }

    public static string Descriere(SursaParteaIII sursa) => sursa switch
    {
        SursaParteaIII.Cgxml | SursaParteaIII.Ie => baa.cal.acb(),
        SursaParteaIII.Cgxml => baa.cal.acC(),
        SursaParteaIII.Ie => baa.cal.acc(),
        _ => baa.cal.v(),
    };
}
