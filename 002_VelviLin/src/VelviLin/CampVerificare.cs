using System.Collections.Generic;
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin;

/// <summary>
/// Un câmp al actului, pentru verificarea umană.
/// </summary>
public sealed record CampVerificare
{
    /// <summary>Cheia canonică a câmpului.</summary>
    public required string Cheie { get; init; }

    /// <summary>
    /// Null when nothing was proposed; compare with ValoareCitita to see what the clerk or matching
    /// changed.
    /// </summary>
    public string? Valoare { get; init; }
    /// <summary>
    /// Final depends only on this status: Ok and AjustatManual end review, every other value keeps
    /// the field pending.
    /// </summary>
    public required StareCamp Stare { get; init; }
    public required SursaValoareOcr Sursa { get; init; }
    /// <summary>
    /// Only meaningful together with Sursa; no range is enforced here.
    /// </summary>
    public double Incredere { get; init; }
    /// <summary>Motivele stării câmpului.</summary>
    public IReadOnlyList<string> Motive { get; init; } = System.Array.Empty<string>();

    /// <summary>Valoarea brută citită din act, vs. <see cref="Valoare"/> propusă.</summary>
    public string? ValoareCitita { get; init; }

    /// <summary>Valoarea canonică din setul de valori permise, dacă există.</summary>
    public string? ValoareLista { get; init; }

    /// <summary>Candidații încărcați (cu scor) pentru listele închise.</summary>
    public IReadOnlyList<CandidatNomenclator> Candidati { get; init; } =
        System.Array.Empty<CandidatNomenclator>();

    /// <summary>Documentul din care provine câmpul.</summary>
    public string? Document { get; init; }
    /// <summary>
    /// Image areas the value was read from, empty when the source gives no location.
    /// </summary>
    public IReadOnlyList<Regiune> Regiuni { get; init; } = System.Array.Empty<Regiune>();

    /// <summary>Decupajul implicit al zonei.</summary>
    public string? Decupaj { get; init; }

    /// <summary>True când nu mai cere nicio intervenție.</summary>
    public bool Final => Stare is StareCamp.Ok or StareCamp.AjustatManual;
}
