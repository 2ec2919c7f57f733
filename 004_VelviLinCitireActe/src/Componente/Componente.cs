/*
 * Defines the records passed between extraction components, along with a name-keyed registry that
 * builds them. Components are first registered under a unique name with a factory, and the
 * factory's result type is kept as the component's role. Later they are created by name and
 * requested role, with checks that the name exists, the role fits and the instance reports the
 * same name.
 */
using System.Text.Json;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.ModA.Recunoastere;

namespace VelviLin.CitireActe.Componente;

public sealed record IpotezaText(
    string Text, double Incredere,
    IReadOnlyList<Probabilitate> Alternative,
    IReadOnlyList<double> IncrederePeCaracter,
    IReadOnlyList<double>? PozitiiCaractere = null)
{
    /// <summary>
    /// null! means no value is supplied by default, so whoever builds the hypothesis must set it in
    /// an initializer.
    /// </summary>
    public DecodorRand Decodor { get; init; } = null!;
}

public sealed record CerereVlm(
    Documente.Raster Decupaj, string Camp, string ValoarePropusa, string SetCaractere);

public sealed record RaspunsVlm(string? Text, double Incredere, bool? ConfirmaValoarea);

public sealed record ContextExtragere(
    DocumentDecupat Document,
    string Tip, string Fata,
    IReadOnlyList<RegiuneDetectata> Regiuni,
    IReadOnlyDictionary<string, IReadOnlyList<IpotezaText>> Citiri);

public sealed record ContextCreare(
    ConfigurareIncarcata Configurare, JsonElement? Parametri);

public sealed class RegistruComponente
{
    /// <summary>
    /// Ordinal comparison makes names case-sensitive, so "ocr" and "OCR" are separate entries.
    /// </summary>
    private readonly Dictionary<string, (Type Rol, Func<ContextCreare, IComponenta> Fabrica)> _fabrici =
        new(StringComparer.Ordinal);

    public IReadOnlyCollection<string> Nume => _fabrici.Keys;

    public void Inregistreaza<T>(string nume, Func<ContextCreare, T> fabrica) where T : IComponenta
    {
        if (string.IsNullOrWhiteSpace(nume))
            throw new ArgumentException("Numele componentei e obligatoriu.", nameof(nume));
        // A duplicate name throws instead of overwriting, and the wrapping lambda gives every
        // entry the same factory signature.
        if (!_fabrici.TryAdd(nume, (typeof(T), c => fabrica(c))))
            throw new InvalidOperationException($"Componenta „{nume}” este deja înregistrată.");
    }

    public TRol Creeaza<TRol>(string nume, ContextCreare context) where TRol : IComponenta
    {
        if (!_fabrici.TryGetValue(nume, out var f))
        {
            throw new Configurare.ConfigurareInvalidaException(
                string.Join(" + ", context.Configurare.Straturi),
                $"componenta „{nume}” nu există în această variantă a modulului " +
                $"(disponibile: {string.Join(", ", _fabrici.Keys.Order())})");
        }
        // Assignability lets a component be requested through any interface or base its registered
        // type implements.
        if (!typeof(TRol).IsAssignableFrom(f.Rol))
        {
            throw new Configurare.ConfigurareInvalidaException(
                string.Join(" + ", context.Configurare.Straturi),
                $"componenta „{nume}” nu poate fi folosită ca {typeof(TRol).Name}");
        }
        var instanta = f.Fabrica(context);
        if (instanta.Nume != nume)
            throw new InvalidOperationException(
                $"Componenta înregistrată ca „{nume}” își spune „{instanta.Nume}”.");
        return (TRol)instanta;
    }
}
