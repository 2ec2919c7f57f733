namespace RuleEngine;

/// <summary>Unitatea gestionată de regulă: un document întreg (modul „Toate datele") sau
/// elementele unei colecții dintr-un document (modul „Pentru fiecare"). Pur logic — nu depinde de
/// niciuna dintre cele două ferestre.</summary>
public sealed record ContextRegula(Type? TipElement)
{
    /// <summary>Modul „Toate datele": regula se aplică documentului întreg.</summary>
    public static readonly ContextRegula Document = new((Type?)null);

    /// <summary>Modul „Pentru fiecare": regula se aplică la fiecare element al colecției indicate.</summary>
    public bool InPentruFiecare => TipElement is not null;

    /// <summary>Tipul elementului curent al calii: tipul documentului (modul Document) sau TipElement (modul Pentru fiecare).</summary>
    public Type TipCurent => TipElement ?? CatalogReguli.TipDocument;
}
