/*
 * Holds the outcome of comparing an import against a preset document: compared sections, compared
 * registrations and message lists, with every counter recomputed from those collections on each
 * read. Stare starts as no changes. SeteazaProblema records a state and a reason. Once a reason
 * exists, StabilesteStare leaves Stare alone; otherwise it picks changes or no changes from
 * AreSchimbari, so it belongs after the collections are filled.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

namespace PresetManager;

public sealed class ComparatieImportIE
{
    public StareComparatieIE Stare { get; private set; } = StareComparatieIE.FaraModificari;
    public DocumentManager.CGXmlDoc Doc { get; }

    public ComparatieImportIE(DocumentManager.CGXmlDoc doc)
    {
        Doc = doc;
    }

    /// <summary>
    /// Throws instead of returning null when the document has no effective IE value.
    /// </summary>
    public string Ie => Doc.IeEfectiv ?? throw new InvalidOperationException(
      "Nu sunt date inițiale în preset.");
    public string? Problema { get; private set; }
    public SectiuneComparata? Teren { get; internal set; }
    public SectiuneComparata? Parcele { get; internal set; }
    public List<SectiuneComparata> Cladiri { get; } = [];
    public List<string> NoteCladiri { get; } = [];
    public List<InscriereComparata> Inscrieri { get; } = [];
    public List<string> Avertismente { get; } = [];
    public List<string> Informatii { get; } = [];
    public List<int> PartiImpreuna { get; } = [];

    /// <summary>Se poate importa — atenție: avertismentul "fără modificări" nu face asta fals.</summary>
    public bool PoateFiImportat => Stare is StareComparatieIE.FaraModificari
        or StareComparatieIE.Modificari;

    /// <summary>
    /// Registrations flagged as added at save are left out here and in InscrieriModificate, and are
    /// counted only by InscrieriAdaugateLaSalvare.
    /// </summary>
    public int InscrieriAdaugate => Inscrieri.Count(d => d is
    {
        Tip: TipSchimbare.Adaugat,
        AdaugataLaSalvare: false
    });
    /// <summary>
    /// Unlike the added and modified counts, removed entries are counted whether or not they were
    /// flagged at save.
    /// </summary>
    public int InscrieriEliminate => Inscrieri.Count(d => d.Tip is
    TipSchimbare.Eliminat);
    public int InscrieriModificate => Inscrieri.Count(d => d is
    {
        Tip: TipSchimbare.Modificat,
        AdaugataLaSalvare: false
    });
    public int InscrieriIgnorate => Inscrieri.Count(d => d is
    {
        Tip: TipSchimbare.Ignorat
    });
    public int InscrieriAdaugateLaSalvare => Inscrieri.Count(d => d is
    {
        AdaugataLaSalvare: true
    });
    public int CampuriTerenModificate => Teren?.Schimbari ?? 0;
    public int CladiriModificate => Cladiri.Count(d => d.Schimbari > 0);
    public int ParceleModificate => Parcele?.Schimbari ?? 0;

    /// <summary>Greșeli de IE din câmpurile secțiunilor și din înscrieri.</summary>
    public int GreseliIeNenumarate =>
        (Teren?.Campuri.Count(d => d.GresealaIe is not null) ?? 0) +
        Cladiri.Sum(c => c.Campuri.Count(d => d.GresealaIe is not null)) +
         (Parcele?.Campuri.Count(d => d.GresealaIe is not null) ?? 0) +
         Inscrieri.Sum(d => d.GreseliIe);

    /// <summary>
    /// Ignored registrations never count, but an added entry flagged at save still does even though
    /// InscrieriAdaugate excludes it; for example, two ignored registrations and no changed section
    /// fields give false.
    /// </summary>
    public bool AreSchimbari =>
        Inscrieri.Any(d => d.Tip is TipSchimbare.Adaugat or TipSchimbare.Eliminat or TipSchimbare.Modificat) ||
        CampuriTerenModificate > 0 || CladiriModificate > 0 || ParceleModificate > 0;

    /// <summary>Stabilește stare invalidantă.</summary>
    internal void SeteazaProblema(StareComparatieIE stare, string motiv)
    {
        Stare = stare;
        Problema = motiv;
    }

    /// <summary>Stabilește starea după schimbări, doar dacă nu e deja stare invalidantă.</summary>
    internal void StabilesteStare()
    {
        // A problem set earlier keeps its state and is not overwritten by the change check.
        if (Problema is not null)
            return;
        Stare = AreSchimbari ? StareComparatieIE.Modificari : StareComparatieIE.FaraModificari;
    }
}
