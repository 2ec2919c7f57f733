namespace RuleEngine;

/// <summary>Rezultatul rezolvării unei căi: ultimul segment țintit + calea formală pentru validator.
/// Dacă <see cref="Gasita"/> este false, conține mesajul pentru utilizator în <see cref="Problema"/>.</summary>
public sealed record RezolvareCale(
    bool Gasita,
    Type? Tip,
    IReadOnlyList<CampModel> Segmente,
    bool DinElement,
    string? Problema)
{
    /// <summary>Ultimul segment (câmpul efectiv ținta) sau null dacă nu a fost găsit.</summary>
    public CampModel? Camp => Segmente.Count > 0 ? Segmente[^1] : null;
}

/// <summary>O opțiune de câmp propusă de editorul de condiții: calea complet formală
/// + eticheta afișată + grupul.</summary>
public sealed record OptiuneCamp(
    string Cale,
    string Eticheta,
    string Grup,
    TipValoareCamp TipValoare,
    Type? Tip,
    bool Modificabil,
    string? Descriere)
{
    /// <summary>Eticheta pentru afișare: „Grup › Etichetă" sau doar eticheta.</summary>
    public string EtichetaCompleta => Grup.Length > 0 ? $"{Grup} › {Eticheta}" : Eticheta;
}

/// <summary>O opțiune de colecție (ex. {PoligonPoints ...}): calea + eticheta + tipul elementelor.</summary>
public sealed record OptiuneColectie(string Cale, string Eticheta, Type? TipElement);

/// <summary>Parametrul unei funcții, așa cum apare în semnătură.</summary>
public sealed record ParametruFunctie(string Nume, string Eticheta, Type Tip);

/// <summary>O formă de apel a unei funcții (aceeași funcție poate avea mai multe variante).</summary>
public sealed class VariantaFunctie
{
    /// <summary>
    /// Name shown in the signature; several variants may share it.
    /// </summary>
    public required string Nume { get; init; }
    /// <summary>
    /// The return type and every result flag below come from this method.
    /// </summary>
    public required System.Reflection.MethodInfo Metoda { get; init; }
    public required string Titlu { get; init; }
    public required string Descriere { get; init; }
    /// <summary>
    /// Optional; null when the variant has no template.
    /// </summary>
    public string? Sablon { get; init; }
    public string? Exemplu { get; init; }
    public CategorieFunctie Categorie { get; init; }
    /// <summary>
    /// True when choosing this variant opens a separate window.
    /// </summary>
    public bool DeschideFereastra { get; init; }
    /// <summary>
    /// True for variants kept out of normal listings.
    /// </summary>
    public bool Ascunsa { get; init; }
    /// <summary>
    /// Order matches the signature; Semnatura lists their labels in this order.
    /// </summary>
    public required IReadOnlyList<ParametruFunctie> Parametri { get; init; }

    /// <summary>Tipul valorii întoarse de funcție.</summary>
    public Type TipReturnat => Metoda.ReturnType;

    /// <summary>True dacă rezultatul este o valoare booleană (poate sta ca termen al expresiei).</summary>
    public bool IntoarceAdevaratFals => TipReturnat == typeof(bool);

    /// <summary>True dacă funcția întoarce o valoare (poate sta și în membru dreapta al unei condiții).</summary>
    public bool IntoarceValoare => TipReturnat != typeof(void);

    /// <summary>True dacă funcția se poate apela singură, ca instrucțiune (apeleaza).</summary>
    public bool EsteActiune => Categorie is CategorieFunctie.Actiune or CategorieFunctie.Main;

    /// <summary>Ordinea în care e declarată funcția.</summary>
    public int Ordine => Metoda.MetadataToken;

    /// <summary>Semnătura scurtă, pentru afișare: <c>Nume(p1, p2, …)</c>.</summary>
    public string Semnatura =>
        $"{Nume}({string.Join(", ", Parametri.Select(p => p.Eticheta))})";
}
