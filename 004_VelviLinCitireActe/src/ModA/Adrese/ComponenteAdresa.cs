using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>Componentele unei adrese, în ordinea lor canonică (de la `judet` până la
/// `apartament`).</summary>
public static class ComponenteAdresa
{
    /// <summary>
    /// Order matters: components run from county down to apartment, matching the canonical order of
    /// an address.
    /// </summary>
    public static readonly IReadOnlyList<string> Toate =
    [
        "judet", "tip_uat", "uat", "sector", "tip_localitate", "localitate",
        "tip_artera", "artera", "numar", "bloc", "scara", "etaj", "apartament",
    ];
}
