using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Json.Schema;

namespace VelviLin.CitireActe.Contracte;

/// <summary>O eroare de schemă — unde e greșeala și ce e greșit; locația goală înseamnă rădăcina (<c>/</c>).</summary>
/// <param name="Locatie">Poziția în instanța JSON.</param>
/// <param name="Mesaj">Mesajul în română.</param>
public sealed record EroareSchema(string Locatie, string Mesaj)
{
    /// <summary>
    /// An empty pointer means the document root, shown as "/" so the message always has a location.
    /// </summary>
    public override string ToString() => (Locatie.Length == 0 ? "/" : Locatie) + ": " + Mesaj;
}

/// <summary>
/// Validatorul de schemă al contractelor citite — schemele sunt resurse încorporate în .dll, încărcate în ordine
/// deterministă într-un registru comun. Mesajele de eroare sunt traduse în română.
/// </summary>
public sealed class ValidatorSchema
{
    private const string Prefix = "VelviLin.CitireActe.Schema.";

    /// <summary>Instanța implicită, creată la prima folosire.</summary>
    public static ValidatorSchema Implicit => _implicit.Value;
    /// <summary>
    /// Lazy defaults to thread-safe construction, so the schemas are loaded once even with
    /// concurrent first use.
    /// </summary>
    private static readonly Lazy<ValidatorSchema> _implicit = new(() => new());

    /// <summary>Numele (fără prefixul resursei) schemelor încărcate.</summary>
    public IReadOnlyCollection<string> Scheme => _scheme.Keys;

    /// <summary>
    /// Lookups ignore case, so two resources that differ only in case would overwrite each other
    /// here.
    /// </summary>
    private readonly Dictionary<string, JsonSchema> _scheme = new(StringComparer.OrdinalIgnoreCase);

    private ValidatorSchema()
    {
        // Registru privat pentru schemele modulului.
        var registru = new SchemaRegistry();
        var buildOptions = new BuildOptions { SchemaRegistry = registru };
        var asamblare = typeof(ValidatorSchema).Assembly;
        // Names with ".dev." or "mod-b" are loaded last, and the rest go in ordinal order, so the
        // registry contents do not depend on how resources are listed.
        foreach (var resursa in asamblare.GetManifestResourceNames()
                     .Where(n => n.StartsWith(Prefix, StringComparison.Ordinal))
                     .OrderBy(n => n.Contains(".dev.", StringComparison.Ordinal)
                                   || n.Contains("mod-b", StringComparison.Ordinal) ? 1 : 0)
                     .ThenBy(n => n, StringComparer.Ordinal))
        {
            using var flux = asamblare.GetManifestResourceStream(resursa)!;
            using var reader = new StreamReader(flux);
            var schema = JsonSchema.FromText(reader.ReadToEnd(), buildOptions);
            // The key is the resource name minus the prefix, including its extension.
            _scheme[resursa[Prefix.Length..]] = schema;
        }
    }

    /// <summary>Validează un document față de schema numită și întoarce lista erorilor (goală dacă e valid).</summary>
    public IReadOnlyList<EroareSchema> Valideaza(string numeSchema, JsonElement instanta)
    {
        if (!_scheme.TryGetValue(numeSchema, out var schema))
            throw new ArgumentException($"Schema „{numeSchema}” nu există în această variantă a modulului.",
                nameof(numeSchema));

        // The hierarchical output keeps nested results, so Colecteaza can report the deepest
        // failing keyword with its location.
        var rezultat = schema.Evaluate(instanta, new EvaluationOptions { OutputFormat = OutputFormat.Hierarchical });
        if (rezultat.IsValid) return Array.Empty<EroareSchema>();

        var erori = new List<EroareSchema>();
        Colecteaza(rezultat, erori);
        // A result can be invalid with no keyword error attached anywhere in the tree; a generic
        // root error keeps the list from being empty.
        if (erori.Count == 0)
            erori.Add(new EroareSchema("", "Documentul nu respectă schema."));
        // Distinct relies on record equality, so the same location and message reported by several
        // branches appear only once.
        return erori.Distinct().ToList();
    }

    private static void Colecteaza(EvaluationResults nod, List<EroareSchema> erori)
    {
        // Valid subtrees are skipped entirely, including errors from branches that an anyOf or
        // oneOf later accepted.
        if (nod.IsValid) return;

        if (nod.Errors is { Count: > 0 } errors)
        {
            var path = nod.EvaluationPath.ToString();
            // Errors found under propertyNames, additionalProperties or unevaluatedProperties mean
            // an unknown field, whatever keyword reported them.
            var additional = path.Contains("/propertyNames", StringComparison.Ordinal)
                || path.EndsWith("/additionalProperties", StringComparison.Ordinal)
                || path.EndsWith("/unevaluatedProperties", StringComparison.Ordinal);
            foreach (var (kw, msg) in nod.Errors)
                erori.Add(new EroareSchema(nod.InstanceLocation.ToString(),
                          additional ? "câmp necunoscut (nu e permis aici)" : Traduce(kw, msg)));
        }

        // Details can be null on leaf nodes, hence the empty fallback.
        foreach (var detail in nod.Details ?? [])
            Colecteaza(detail, erori);
    }

    /// <summary>Validează un JSON brut — sinonim al Valideaza(element).</summary>
    public IReadOnlyList<EroareSchema> Valideaza(string numeSchema, string json)
    {
        // Parse throws JsonException on malformed text, before any schema lookup takes place.
        using var doc = JsonDocument.Parse(json);
        return Valideaza(numeSchema, doc.RootElement);
    }

    private static string Traduce(string cuvant, string mesaj) => cuvant switch
    {
        "required" => $"lipsește un câmp obligatoriu ({mesaj})",
        "additionalProperties" or "unevaluatedProperties" or "propertyNames" or "falseSchema" => $"câmp necunoscut ({mesaj})",
        "type" => $"tip greșit ({mesaj})",
        "enum" or "const" => $"valoare nepermisă ({mesaj})",
        "pattern" => $"format greșit ({mesaj})",
        "minimum" or "maximum" or "exclusiveMinimum" or "exclusiveMaximum" => $"valoare în afara intervalului ({mesaj})",
        "minItems" or "maxItems" => $"număr greșit de elemente ({mesaj})",
        _ => $"{cuvant}: {mesaj}",
    };
}
