using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using DocumentManager;

namespace RuleEngine;

/// <summary>
/// Rularea regulilor unui sector peste un document: seturile active, in ordinea planului
/// (<see cref="SeturiReguli.Plan"/>). Fisierele de reguli citite se pastreaza pana se schimba pe disc.
/// </summary>
public static class RuleEngineRunner
{
    private static readonly object _blocare = new();

    /// <summary>Fisierele deja citite: cale -> (data scrierii, continut).</summary>
    private static readonly Dictionary<string, (DateTime Marcaj, XDocument Continut)> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Citeste un fisier de reguli; il ia din cache daca nu s-a schimbat de la ultima citire.</summary>
    public static XDocument IncarcaDocument(string cale)
    {
        string plina = Path.GetFullPath(cale);
        DateTime marcaj = File.GetLastWriteTimeUtc(plina);
        lock (_blocare)
        {
            if (_cache.TryGetValue(plina, out var deja) && deja.Marcaj == marcaj)
                return deja.Continut;
        }
        XDocument continut = XDocument.Load(plina);
        lock (_blocare)
            _cache[plina] = (marcaj, continut);
        return continut;
    }

    /// <summary>Uita fisierele citite, dupa ce setul de fisiere al sectorului s-a schimbat.</summary>
    public static void ClearCache()
    {
        lock (_blocare)
            _cache.Clear();
    }

    /// <summary>
    /// Executa pe document seturile active ale sectorului: cele de la server, fiecare urmat de
    /// copiile lui, apoi restul seturilor sectorului.
    /// </summary>
    public static void ExecutaReguliSector(CGXmlDoc doc, string districtPath)
    {
        foreach (SetReguli set in SeturiReguli.Plan(SeturiReguli.Listeaza(districtPath, RuleDocsStore.Instance.ruleDocs, detalii: false)))
            new RuleEngineCompiled(doc).ExecuteRulesFromXDocument(set.Continut);
    }
}
