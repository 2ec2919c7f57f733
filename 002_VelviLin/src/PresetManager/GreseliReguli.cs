using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DocumentManager;
using VelviLin.Core.CgxmlEditor;

namespace PresetManager;

/// <summary>
/// Harta obiect -> mesajele de eroare ale regulilor, pe fiecare camp. Indexata cu <see cref="ReferenceEqualityComparer"/> -
/// potrivesc doar aceleasi instante, nu copii egale ale lor.
/// </summary>
public sealed class GreseliReguli
{
    /// <summary>
    /// Keys match by reference, so a message is found only through the exact instance it was
    /// recorded on.
    /// </summary>
    private readonly Dictionary<object, Dictionary<string, string>> _peObiect = new(ReferenceEqualityComparer.Instance);

    /// <summary>Nu exista nimic pe niciun obiect.</summary>
    public bool EsteGol => _peObiect.Count == 0;

    internal void Adauga(object obiect, string camp, string mesaj)
    {
        // Field names compare case-insensitively, so "Area" and "area" share one slot.
        if (!_peObiect.TryGetValue(obiect, out var peCamp)) _peObiect[obiect] = peCamp = new(StringComparer.OrdinalIgnoreCase);
        // Both field and text are trimmed. A later message on the same field is dropped, which
        // also governs merge order.
        peCamp.TryAdd(camp.Trim(), mesaj.Trim());  // primul mesaj pe un camp ramane
    }

    /// <summary>Fuzionare - pastreaza primul mesaj pe fiecare camp.</summary>
    internal void Fuzioneaza(GreseliReguli alta)
    {
        foreach (var (obiect, peCamp) in alta._peObiect)
        foreach (var (camp, mesaj) in peCamp)
        this.Adauga(obiect, camp, mesaj);
    }

    public static GreseliReguli Niciuna { get; } = new();

    /// <summary>Primul mesaj gasit pe <paramref name="obiect"/> pe campurile date. <c>null</c> = nimic.</summary>
    public string? Mesaj(object? obiect, params string[] campuri)
    {
        // A null object or one with no recorded messages yields null.
        if (obiect is null || !_peObiect.TryGetValue(obiect, out var peCamp)) return null;
        // The order of campuri decides which message is returned when several fields have one.
        foreach (var c in campuri)
        if (peCamp.TryGetValue(c, out var mesaj))
        return mesaj;
        return null;
    }

    /// <summary>Toate mesajele distincte de pe <paramref name="obiect"/>, indiferent de camp.</summary>
    public IEnumerable<string> Mesaje(object? obiect)
    {
        return obiect is not null && _peObiect.TryGetValue(obiect, out var peCamp) ? peCamp.Values.Distinct(StringComparer.Ordinal) : Enumerable.Empty<string>();
    }

    /// <summary>
    /// Adauga in harta erorile din mesajele simularii care au context si camp.
    /// </summary>
    /// <param name="harta">Optional: copie -> original, pentru a asocia mesajele obiectelor originale. Mesajele
    /// pentru obiecte fara corespondent in harta se ignora.</param>
    internal void AdaugaMesaje(IEnumerable<RuleEngine.MesajSimulare> mesaje, IReadOnlyDictionary<object, object>? harta = null)
    {
        // doar erorile intra in harta
        foreach (var mesaj in mesaje)
        if (Problema.DinSeveritate(mesaj.Severitate) is NivelProblema.Eroare && mesaj.Context is not null)
        {
            // The field name comes from the source rule's attribute. Messages whose source lacks
            // it are skipped.
            var camp = (string?)mesaj.Sursa?.Attribute(MesajeReguli.AtrGuid);
            if (!string.IsNullOrWhiteSpace(camp) && !string.IsNullOrWhiteSpace(mesaj.Text))
            {
                // With a map, a context that has no original counterpart maps to null and its
                // message is dropped.
                var obiect = harta is null ? mesaj.Context : harta.GetValueOrDefault(mesaj.Context);
                if (obiect is not null) this.Adauga(obiect, camp, mesaj.Text);
            }
        }
    }

    /// <summary>
    /// Ruleaza seturile de reguli date pe o copie a documentului <paramref name="doc"/> si asociaza erorile
    /// obiectelor din documentul original.
    /// </summary>
    internal static GreseliReguli DinReguli(CGXmlDoc doc, IEnumerable<(string TextSursa, XDocument Doc)> seturi, bool optiune)
    {
        var rezultat = new GreseliReguli();
        // Sets with a null document or root are skipped.
        var valide = seturi.Where(static s => s.Doc?.Root is not null).ToList();
        // With no usable set, no copy is made and the result stays empty.
        if (valide.Count is 0) return rezultat;
        var copie = PresetReader.CloneazaDocument(doc);
        // The map must be built from this exact copy, since the rules report contexts as instances
        // of copie.
        var harta = GreseliReguli.HartaCopieOriginal(copie, doc);
        RuleEngine.RezultatSimulare simulare;
        // The scope stays open only while the rules run on the copy.
        using (RuleEngine.RuleHelpers.A(optiune))
        simulare = RuleEngine.SimulareReguli.Ruleaza(copie, valide, false);
        rezultat.AdaugaMesaje(simulare.Mesaje, harta);
        return rezultat;
    }

    /// <summary>
    /// Copia -> original pe obiectele celor doua documente, element cu element, pe pozitie.
    /// </summary>
    internal static Dictionary<object, object> HartaCopieOriginal(CGXmlDoc copie, CGXmlDoc original)
    {
        var colector = new Colector { harta = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) };
        GreseliReguli.Leaga(copie, original, ref colector);
        GreseliReguli.Leaga(copie.land, original.land, ref colector);
        GreseliReguli.Leaga(copie.land?.address, original.land?.address, ref colector);
        var cladiri = original.buildings ?? [];
        // Elements are paired by index up to the shorter list. Extras on either side stay unmapped
        // and their messages are lost.
        for (int g = 0, i = Math.Min(copie.buildings?.Count ?? 0, cladiri.Count); g < i; g++)
        GreseliReguli.Leaga(copie.buildings![g], cladiri[g], ref colector);
        var parcele = original.parcels ?? [];
        for (int g = 0, i = Math.Min(copie.parcels?.Count ?? 0, parcele.Count); g < i; g++)
        GreseliReguli.Leaga(copie.parcels![g], parcele[g], ref colector);
        // Null entries are removed from the original only, so its indices are the compacted ones.
        var inscrieri = (original.registrations ?? []).Where(static r => r is not null).ToList();
        for (int g = 0, i = Math.Min(copie.registrations?.Count ?? 0, inscrieri.Count); g < i; g++)
        {
            var d1 = copie.registrations![g];
            var d2 = inscrieri[g];
            Leaga(d1, d2, ref colector);
            Leaga(d1.deed, d2.deed, ref colector);
            var persoane = d2.Persons ?? [];
            for (int h = 0, k = Math.Min(d1.Persons?.Count ?? 0, persoane.Count); h < k; h++)
            {
                GreseliReguli.Leaga(d1.Persons![h], persoane[h], ref colector);
                GreseliReguli.Leaga(d1.Persons![h]?.Address, persoane[h]?.Address, ref colector);
            }
        }
        return colector.harta;
    }

    private static void Leaga(object? copie, object? original, ref GreseliReguli.Colector colector)
    {
        // A pair with null on either side is not recorded, so child lookups under a missing parent
        // do nothing.
        if (copie is not null && original is not null) colector.harta[copie] = original;
    }

    private struct Colector
    {
        public Dictionary<object, object> harta;
    }
}
