namespace VelviLin.CitireActe.Contracte.ModA;
using System.Text.Json.Serialization;
using VelviLin.CitireActe.Documente;
/// <summary>
/// Rezultatul complet al procesării Modului A.
/// </summary>
/// <remarks>
/// Instanțele sunt imuabile. Colecțiile sunt expuse prin interfețe read-only.
/// </remarks>
public sealed record RezultatModA
{
    /// <summary>
    /// Obține produsele vizuale aflate în memorie pentru documentul curent.
    /// </summary>
    [JsonIgnore]
    public DepozitDecupaje Decupaje { get; init; } = null!;

    /// <summary>
    /// Identifică schema JSON.
    /// </summary>
    public const string IdSchema = "velvilin.citire-acte/mod-a";

    /// <summary>
    /// Versiunea curentă implicită a schemei JSON.
    /// </summary>
    public const string VersiuneCurenta = "1.1.0";

    /// <summary>
    /// Obține sau inițializează identitatea schemei.
    /// </summary>
    public string Schema { get; init; } = IdSchema;

    /// <summary>
    /// Obține sau inițializează versiunea schemei.
    /// </summary>
    public string VersiuneSchema { get; init; } = VersiuneCurenta;

    /// <summary>
    /// Obține sau inițializează informațiile despre motor.
    /// </summary>
    public required InfoMotor Motor { get; init; }

    /// <summary>
    /// Obține sau inițializează datele sursei analizate.
    /// </summary>
    public required SursaDocument Sursa { get; init; }

    /// <summary>
    /// Obține sau inițializează starea finală a procesării.
    /// </summary>
    public required StareProcesare Stare { get; init; }

    /// <summary>
    /// Obține sau inițializează timpul de execuție al fiecărei etape.
    /// </summary>
    public required TimpProcesare Timp { get; init; }

    /// <summary>
    /// Obține sau inițializează paginile procesate.
    /// </summary>
    public IReadOnlyList<PaginaRezultat> Pagini { get; init; } = Array.Empty<PaginaRezultat>();

    /// <summary>
    /// Obține sau inițializează documentele identificate.
    /// </summary>
    public IReadOnlyList<DocumentIdentitate> Documente { get; init; } = Array.Empty<DocumentIdentitate>();

    /// <summary>
    /// Obține sau inițializează grupurile finale.
    /// </summary>
    public IReadOnlyList<GrupDocumente> Grupuri { get; init; } = Array.Empty<GrupDocumente>();

    /// <summary>
    /// Obține sau inițializează avertismentele finale.
    /// </summary>
    public IReadOnlyList<Motiv> Avertismente { get; init; } = Array.Empty<Motiv>();
}

/// <summary>
/// Informații despre runtime, pachetele model și configurația activă.
/// </summary>
public sealed record InfoMotor
{
    /// <summary>
    /// Obține sau inițializează versiunea modulului.
    /// </summary>
    public required string VersiuneModul { get; init; }

    /// <summary>
    /// Obține sau inițializează identificatorul build-ului.
    /// </summary>
    public required string Build { get; init; }

    /// <summary>
    /// Obține sau inițializează amprenta SHA-256 a configurației.
    /// </summary>
    public required string ConfigSha256 { get; init; }

    /// <summary>
    /// Obține sau inițializează profilul hardware activ.
    /// </summary>
    public required string ProfilHardware { get; init; }

    /// <summary>
    /// Obține sau inițializează providerul de inferență ales.
    /// </summary>
    public required ProviderInferenta Provider { get; init; }

    /// <summary>
    /// Obține sau inițializează pachetele model incluse în rulare.
    /// </summary>
    public IReadOnlyList<PachetFolosit> PacheteModel { get; init; } = Array.Empty<PachetFolosit>();

    /// <summary>
    /// Indicates whether the maximum precision mode was enabled for this run.
    /// </summary>
    public required bool ModPrecizieMaxima { get; init; }
}

/// <summary>
/// Identifică un pachet model folosit în execuție.
/// </summary>
/// <param name="Id">Identificatorul pachetului.</param>
/// <param name="Versiune">Versiunea pachetului.</param>
/// <param name="Sha256">Amprenta SHA-256 a fișierelor incluse.</param>
public sealed record PachetFolosit(string Id, string Versiune, string Sha256);

/// <summary>
/// Date despre sursa analizată.
/// </summary>
/// <param name="Tip">Tipul sursei analizate.</param>
/// <param name="Sha256">Amprenta SHA-256 a sursei sau a ansamblului de imagini.</param>
/// <param name="Pagini">Numărul de pagini procesate.</param>
public sealed record SursaDocument(TipSursa Tip, string Sha256, int Pagini);

/// <summary>
/// Durate de execuție pentru etapele principale.
/// </summary>
public sealed record TimpProcesare
{
    /// <summary>
    /// Obține sau inițializează durata totală.
    /// </summary>
    public required double TotalMs { get; init; }

    /// <summary>
    /// Obține durata fiecărei etape raportate.
    /// </summary>
    public IReadOnlyDictionary<string, double> EtapeMs { get; init; } = new Dictionary<string, double>();

    /// <summary>
    /// Obține sau inițializează bugetul maxim configurat.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? BugetMs { get; init; }

    /// <summary>
    /// Obține sau inițializează valoarea care indică dacă bugetul a fost depășit.
    /// </summary>
    public required bool BugetDepasit { get; init; }
}
