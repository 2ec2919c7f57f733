namespace VelviLin.CitireActe.Modele;

// manifest.yaml din pachet (§11.2): ce e fiecare fișier, cu hash (integritatea
// fișierelor), contractul pachetului și compatibilitatea. Tot ce e pe disc
// ajunge aici comparat cu manifestul — orice diferență e refuz al pachetului,
// nu „mers mai departe".
public sealed record ManifestModel
{
    // Numele pachetului (san_llm etc.).
    public required string Id { get; init; }

    // Versiunea pachetului.
    public required string Versiune { get; init; }

    // Doar Onnx se suportă; „b" din trilema §2.
    public required string Format { get; init; }

    // Versiunea de operator (set de operații) cerută încărcării; motorul
    // refuză la încărcare un pachet cu opset peste cel suportat.
    public required int Opset { get; init; }

    // path relativ → hash+dimensiune; la încărcare fiecare fișier e re-hashat și
    // comparat — fără înregistrarea asta un pachet modificat ar rula la fel ca cel auditat.
    public required IReadOnlyDictionary<string, FisierModel> Fisiere { get; init; }

    // §11.2: model gratuit, dar ponderi fără licență compatibilă = refuz —
    // „liber constatat, nu presupus".
    public required LicentaModel Licenta { get; init; }

    // §11.3: fingerprintul de intrare (design §2 d).
    public required IntrareModel Intrare { get; init; }

    // §11.3: fingerprintul de ieșire.
    public required IesireModel Iesire { get; init; }

    // §9.1 (dicționar închis): clasele din pachet.
    public IReadOnlyList<string> Clase { get; init; } = [];

    /// <summary>
    /// Checked in PachetModel.Incarca. A package is refused when the running module version
    /// compares lower than ModulMin, and accepted when the two are equal. SchemaConfig is not
    /// checked there.
    /// </summary>
    public required CompatibilitateModel Compatibil { get; init; }
}
