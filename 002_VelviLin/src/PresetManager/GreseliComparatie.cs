namespace PresetManager;

/// <summary>
/// Cele doua seturi de mesaje produse pentru acelasi document: unul cu regulile InIE, unul cu cele CGXML.
/// </summary>
/// <param name="InIe">Mesajele produse de regulile InIE.</param>
/// <param name="InCgxml">Mesajele produse de regulile CGXML.</param>
public sealed record GreseliComparatie(GreseliReguli InIe, GreseliReguli InCgxml)
{
    /// <summary>Mesajul InIE de pe <paramref name="ie"/>, doar daca regulile CGXML nu raporteaza nimic pe <paramref name="cgxml"/> pe aceleasi campuri.</summary>
    public string? Explicatie(object? cgxml, object? ie, params string[] campuri)
    {
        // The InIE message wins only when the CGXML rules stay silent on the same fields. Campuri
        // are looked up in both sets in the same order.
        var dInIe = InIe.Mesaj(ie, campuri);
        if (dInIe is null) return null;
        return InCgxml.Mesaj(cgxml, campuri) is not null ? null : dInIe;
    }

    /// <summary>
    /// Shared empty pair. Explicatie on it always returns null.
    /// </summary>
    public static GreseliComparatie Niciuna { get; } = new(GreseliReguli.Niciuna, GreseliReguli.Niciuna);
}
