using VelviLin.CitireActe.Configurare;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Catalogul de tipuri de acte (specificația 7.3): tipurile, variantele și fețele
/// recunoscute, împreună cu câmpurile fiecăreia.
/// </summary>
public sealed class CatalogTipuriActe
{
    /// <summary>Tipurile recunoscute, după id.</summary>
    public IReadOnlyDictionary<string, DefinitieTipAct> Tipuri { get; }

    /// <summary>Construiește catalogul; două tipuri cu același id dau eroarea de configurare.</summary>
    public CatalogTipuriActe(IEnumerable<DefinitieTipAct> tipuri)
    {
        // Ordinal comparer: type ids match case-sensitively, so "ci" and "CI" are two distinct
        // types.
        var dictionar = new Dictionary<string, DefinitieTipAct>(StringComparer.Ordinal);
        foreach (var t in tipuri)
            if (!dictionar.TryAdd(t.Id, t))
                throw new ConfigurareInvalidaException(
                    "tipuri-acte", [$"tipul „{t.Id}” e definit de două ori"]);
        // The dictionary is never mutated after construction; the property exposes it only as
        // read-only.
        Tipuri = dictionar;
    }

    /// <summary>Da dacă (tip, varianta, fata) e o înregistrare recunoscută.</summary>
    public bool AreFata(string? tip, string? varianta, string? fata)
        => tip != null && varianta != null && fata != null
           && Tipuri.TryGetValue(tip, out var t)
           && t.Variante.TryGetValue(varianta, out var v)
           && v.Fete.ContainsKey(fata);

    /// <summary>
    /// Da dacă fața nu există pentru un tip cunoscut: nu e în varianta dată sau, când
    /// varianta lipsește ori e necunoscută, în nicio variantă a tipului.
    /// </summary>
    public bool FataEliminata(string? tip, string? varianta, string? fata)
    {
        // An unknown type or a null type or side is never reported as removed; only sides missing
        // from a known type are.
        if (tip == null || fata == null || !Tipuri.TryGetValue(tip, out var t)) return false;
        // With a known variant the check is scoped to that variant alone; a side present in
        // another variant still counts as removed here.
        if (varianta != null && t.Variante.TryGetValue(varianta, out var variantaCunoscuta))
            return !variantaCunoscuta.Fete.ContainsKey(fata);
        // Variant null or unknown: the side is removed only if no variant of the type has it.
        return !t.Variante.Values.Any(x => x.Fete.ContainsKey(fata));
    }

    /// <summary>
    /// Da dacă un șir e clasa-triplet (tip/varianta/fata) a unei fețe definite.
    /// </summary>
    public bool AreClasa(string clasa)
    {
        // Exactly three parts are required; "a/b" or "a/b/c/d" fail the pattern and return false.
        if (clasa.Split('/') is [var tip, var varianta, var fata])
            return AreFata(tip, varianta, fata);
        return false;
    }

    /// <summary>Tipul cu id-ul dat, sau o excepție clară dacă nu e definit.</summary>
    public DefinitieTipAct Tip(string id)
        => Tipuri.TryGetValue(id, out var t)
            ? t : throw new KeyNotFoundException($"Tipul de act „{id}” nu e definit.");

    /// <summary>Varianta indicată, sau o excepție clară dacă nu e definită.</summary>
    public VariantaTipAct Varianta(string tip, string varianta)
        => Tip(tip).Variante.TryGetValue(varianta, out var v)
            ? v : throw new KeyNotFoundException(
                $"Varianta „{varianta}” nu e definită pentru „{tip}”.");

    /// <summary>
    /// Câmpurile tipărite într-o față (sau în toate fețele variantei) — nu și cele
    /// derivate sau constante.
    /// </summary>
    public IReadOnlySet<string> CampuriTiparite(string tip, string varianta, string? fata = null)
        => Varianta(tip, varianta).Fete
            .Where(f => fata == null || f.Key == fata)
            .SelectMany(f => f.Value.Elemente)
            .SelectMany(e => e.Campuri)
            .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Câmpurile valabile pentru o (tip, varianta): cele tipărite pe fețele variantei plus
    /// derivatele și constantele tipului.
    /// </summary>
    public IReadOnlySet<string> CampuriDisponibile(string tip, string varianta)
    {
        // Throws KeyNotFoundException for an unknown type before the variant lookup does.
        var t = Tip(tip);
        var set = new HashSet<string>(CampuriTiparite(tip, varianta), StringComparer.Ordinal);
        set.UnionWith(t.Derivate.Keys);
        set.UnionWith(t.Constante.Keys);
        return set;
    }

    /// <summary>
    /// Câmpurile declarabile n/a: tot catalogul, minus disponibilele.
    /// </summary>
    public IReadOnlySet<string> CampuriNeaplicabile(string tip, string varianta)
    {
        // A field printed on any side, derived or constant never appears here, so the two sets are
        // disjoint.
        var disponibile = CampuriDisponibile(tip, varianta);
        return CampuriActe.Toate.Where(c => !disponibile.Contains(c))
            .ToHashSet(StringComparer.Ordinal);
    }
}
