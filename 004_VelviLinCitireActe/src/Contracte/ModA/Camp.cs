using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Răspunsul final al unei pagini la un câmp logic.</summary>
public sealed record Camp
{
    /// <summary>Serializat mereu (chiar dacă null), ca middleware-ul lgt să vadă „valoare negăsită”
    /// explicit, nu absența proprietății — exportul omite null-urile celorlalte câmpuri.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Valoare { get; init; }                         // forma canonică; null dacă lipsă
    public string? ValoareBruta { get; init; }                    // textul exact din document
    public required StareCamp Stare { get; init; }
    /// <summary>
    /// Motive, Surse, Validari and Regiuni default to empty lists, so a Camp built without them
    /// holds [] rather than null.
    /// </summary>
    public IReadOnlyList<Motiv> Motive { get; init; } = [];
    /// <summary>
    /// Stare and Incredere are required, so every Camp must state a status and a confidence even
    /// when Valoare is null.
    /// </summary>
    public required double Incredere { get; init; }
    public IReadOnlyList<SursaCamp> Surse { get; init; } = [];
    /// <summary>
    /// Nullable on purpose: null leaves engine agreement unstated, which is distinct from false.
    /// </summary>
    public bool? AcordMotoare { get; init; }                      // true=ambele motoare au obținut text (OK_auto)
    public IReadOnlyList<Validare> Validari { get; init; } = []; // verificări pe forma canonică (ex. „014040 fost la Chioaru")
    public IReadOnlyList<Regiune> Regiuni { get; init; } = [];   // supraprinderile (doar suprafețe) — pentru frontend; NU intră în export
    public string? Decupaj { get; init; }                        // PNG-ul (base64) al bbox-ului supraprinderii; doar dacă ExtrageDetaliiSemnaturi
}
