namespace RuleEngine;

// ── Funcții ───────────────────────────────────────────────────────────────────

/// <summary>Categoria unei funcții.</summary>
public enum CategorieFunctie
{
    /// <summary>Verifică și returnează probleme</summary>
    Verificare = 0,
    /// <summary>Calculează și returnează un rezultat simplu</summary>
    Calcul = 1,
    /// <summary>Returnează probleme și/sau rezultat</summary>
    Actiune = 2,
    /// <summary>Acțiuni care se folosesc doar din macheta de reguli</summary>
    Main = 3,
    /// <summary>Returnează da/nu: aceleași funcții ca Verificare</summary>
    DaNu = Verificare,
}

// ── Model ─────────────────────────────────────────────────────────────────────

public enum OperatorCamp
{
    /// <summary>
    /// The operators number from 0 in the order listed. Reordering them changes the stored meaning
    /// of any saved numeric value.
    /// </summary>
    EsteGol,
    EsteCompletat,
    EgalCu,
    DiferitDe,
    MaiMareDecat,
    MaiMicDecat,
    CelPutin,
    CelMult,
    EsteDa,
    EsteNu,
}

public enum TipNodRegula
{
    /// <summary>
    /// Necunoscut is last, so adding a member before it changes its number.
    /// </summary>
    Daca,
    PentruFiecare,
    Seteaza,
    Apeleaza,
    Mesaj,
    Sectiune,
    Comentariu,
    Necunoscut,
}

public enum TipRandConditie { Camp, Verificare, Expresie }

public enum TipValoare
{
    /// <summary>
    /// This enum has different members from TipValoareCamp. For example, Camp is 4 here but 4 is
    /// Obiect there, so the two cannot be converted by number.
    /// </summary>
    Text,
    Numar,
    DaNu,
    Gol,
    Camp,
    Functie,
    Expresie,
}

public enum TipValoareCamp
{
    Text,
    Numar,
    DaNu,
    Obiect,
    Lista,
    Altul,
    /// <summary>Ultima grupă de valori simple: câmpurile până la ea inclusiv se compară ca valori.</summary>
    Bool = DaNu,
}
