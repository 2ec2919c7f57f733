using System.Text.Json;
using System.Text.Json.Serialization;
using VelviLin.CitireActe.ModA.Validare;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Catalogul închis al câmpurilor unui act.
/// </summary>
public static class CampuriActe
{
    /// <summary>
    /// Order here is the catalogue order used when listing fields; Date and Adrese are subsets of
    /// this list.
    /// </summary>
    public static readonly IReadOnlyList<string> Toate =
    [
        "nume", "prenume", "nume_anterior", "cnp", "sex", "data_nasterii", "loc_nastere",
        "cetatenie", "serie", "numar", "numar_document", "tara_emitenta", "emis_de",
        "data_emiterii", "data_expirarii", "prenume_tata", "prenume_mama", "domiciliu",
        "resedinta", "valabilitate_resedinta"
    ];

    /// <summary>
    /// These fields hold dates; note that valabilitate_resedinta is a date too, though it is not
    /// used by the order rules.
    /// </summary>
    public static readonly IReadOnlySet<string> Date = new HashSet<string>
    {
        "data_nasterii", "data_emiterii", "data_expirarii", "valabilitate_resedinta"
    };

    public static readonly IReadOnlySet<string> Adrese = new HashSet<string> { "domiciliu", "resedinta" };
}

/// <summary>Definiția unui tip de act: formatul fizic, variantele și regulile lui.</summary>
public sealed record DefinitieTipAct
{
    public required string Schema { get; init; }
    public required string Id { get; init; }
    public required string Denumire { get; init; }
    public required FormatFizic Format { get; init; }
    public required IReadOnlyList<double> DimensiuniMm { get; init; }
    /// <summary>
    /// Optional maps default to empty, never null, so callers can enumerate them without a null
    /// check.
    /// </summary>
    public IReadOnlyDictionary<string, string> Constante { get; init; } = new Dictionary<string, string>();
    public IReadOnlyDictionary<string, SursaDerivata> Derivate { get; init; } = new Dictionary<string, SursaDerivata>();
    public required IReadOnlyDictionary<string, VariantaTipAct> Variante { get; init; }

    /// <summary>Regulile actului; null dacă tipul nu are reguli.</summary>
    public ReguliTip? Reguli { get; init; }

    /// <summary>Testele declarate în tabel.</summary>
    public IReadOnlyList<TestReguli> Teste { get; init; } = [];

    /// <summary>
    /// DimensiuniMm is expected to hold at least width then height; a shorter list makes these
    /// properties throw.
    /// </summary>
    public double LatimeMm => DimensiuniMm[0];
    public double InaltimeMm => DimensiuniMm[1];
}

/// <summary>O perioadă de emitere dintr-o variantă de document.</summary>
public sealed record PerioadaEmitere(string DeLa, string? PanaLa = null);

/// <summary>Dreptunghi în milimetri: x, y, lățime, înălțime.</summary>
[JsonConverter(typeof(ConvertorRegiune))]
public readonly record struct RegiuneMm(double X, double Y, double Latime, double Inaltime)
{
    public double Dreapta => X + Latime;
    public double Jos => Y + Inaltime;

    /// <summary>Aria comună; zero dacă se ating doar pe margine.</summary>
    public double AriaComuna(RegiuneMm alta)
    {
        // Overlap along each axis; a negative or zero span means the rectangles are disjoint or
        // only touch.
        var l = Math.Min(Dreapta, alta.Dreapta) - Math.Max(X, alta.X);
        var h = Math.Min(Jos, alta.Jos) - Math.Max(Y, alta.Y);
        return l > 0 && h > 0 ? l * h : 0;
    }

    /// <summary>În limitele remanenței, cu o toleranță pentru rotunjirile din tabel.</summary>
    public bool EsteInauntru(double latime, double inaltime, double toleranta = 0.01) =>
        X >= -toleranta && Y >= -toleranta && Dreapta <= latime + toleranta && Jos <= inaltime + toleranta;

    /// <summary>
    /// Invariant culture keeps the decimal point a dot regardless of the machine locale, matching
    /// the JSON array form.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"[{X}, {Y}, {Latime}, {Inaltime}]");
}

/// <summary>Tabloul JSON [x, y, lățime, înălțime].</summary>
internal sealed class ConvertorRegiune : JsonConverter<RegiuneMm>
{
    public override RegiuneMm Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var valori = JsonSerializer.Deserialize<double[]>(ref reader, options);
        // A null token or any array length other than four is rejected, so a malformed region
        // never loads as a zero rectangle.
        return valori is { Length: 4 }
            ? new RegiuneMm(valori[0], valori[1], valori[2], valori[3])
            : throw new JsonException("O regiune are patru numere: [x, y, lățime, înălțime].");
    }

    public override void Write(Utf8JsonWriter writer, RegiuneMm value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, new[] { value.X, value.Y, value.Latime, value.Inaltime }, options);
}
