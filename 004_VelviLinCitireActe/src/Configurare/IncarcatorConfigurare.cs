/*
 * Loads the configuration. It reads the base YAML from the config directory and, if a local file
 * exists, validates that file alone against the local schema and deep-merges it over the base. The
 * merged object then passes the common schema, typing into ConfigurareCitireActe and
 * cross-reference checks. Each of these steps throws ConfigurareInvalidaException, naming the
 * layers as the source. The result carries the typed model, the merged JSON node and a SHA-256 of
 * a key-sorted form, so reordering keys in the YAML leaves the hash unchanged. Which schema files
 * apply depends on InformatiiModul.EsteDev.
 */
namespace VelviLin.CitireActe.Configurare;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Contracte;

/// <summary>YAML → validare pe schemă → tipare → verificări semantice.</summary>
public static class IncarcatorConfigurare
{
    public const string FisierBaza = "citire-acte.yaml";
    public const string FisierDev = "citire-acte.dev.yaml";

    private static readonly JsonSerializerOptions Optiuni = ContracteJson.Optiuni;

    public static string DirectorImplicit =>
        Path.Combine(AppContext.BaseDirectory, "CitireActe", "config");

    public static string SchemaConfig =>
        InformatiiModul.EsteDev
            ? "citire-acte.config.dev.v1.schema.json"
            : "citire-acte.config.v1.schema.json";

    public static string SchemaLocala =>
        InformatiiModul.EsteDev
            ? "citire-acte.local.dev.v1.schema.json"
            : "citire-acte.local.v1.schema.json";

    /// <summary>
    /// Configul de bază din <paramref name="director"/> + local-ul din
    /// <paramref name="caleLocala"/>, dacă există (implicit: căile instalării).
    /// </summary>
    public static ConfigurareIncarcata Incarca(string? director = null, string? caleLocala = null)
    {
        // A null argument falls back to the installation paths. A missing local file is skipped,
        // while a missing base file throws in CitesteObiect.
        director ??= DirectorImplicit;
        caleLocala ??= CaiLocale.ConfigurareLocala;

        // Layer names are kept in merge order; they become the error source and are stored in the
        // result.
        var straturi = new List<string> { FisierBaza };
        var baza = CitesteObiect(Path.Combine(director, FisierBaza), FisierBaza);

        if (File.Exists(caleLocala))
        {
            // An empty local YAML gives an empty object, which then merges as a no-op.
            var local = CitesteObiect(caleLocala, "local.yaml");
            // Schema-local înainte de fuzionare (erori de strat cu sursa corectă).
            var problemeLocal = ValidatorSchema.Implicit.Valideaza(
                SchemaLocala, JsonSerializer.SerializeToElement(local));
            if (problemeLocal.Count > 0)
                throw new ConfigurareInvalidaException("local.yaml",
                    problemeLocal.Select(e => e.ToString()).ToList());
            // Local values win: nested objects merge key by key, and anything else replaces the
            // base value.
            Uneste(baza, local);
            straturi.Add("local.yaml");
        }

        return DinJson(baza, straturi);
    }

    /// <summary>Pentru teste și pentru cine produce deja JSON-ul fuzionat.</summary>
    public static ConfigurareIncarcata DinJson(JsonObject json, IReadOnlyList<string> straturi)
    {
        // For example "citire-acte.yaml + local.yaml" when the local layer was applied.
        var numele = string.Join(" + ", straturi);
        var element = JsonSerializer.SerializeToElement(json);

        // Legea config-ului (schema comună).
        var problemeSchema = ValidatorSchema.Implicit.Valideaza(SchemaConfig, element);
        if (problemeSchema.Count > 0)
            throw new ConfigurareInvalidaException(numele,
                problemeSchema.Select(e => e.ToString()).ToList());

        var tipata = JsonSerializer.Deserialize<ConfigurareCitireActe>(element, Optiuni)
            ?? throw new ConfigurareInvalidaException(numele, ["configurarea este goală"]);

        var problemeSemantice = VerificariSemantice(tipata);
        if (problemeSemantice.Count > 0)
            throw new ConfigurareInvalidaException(numele, problemeSemantice);

        // The hash covers the merged JSON rather than the typed model, so keys the model ignores
        // still change it. The result holds the same json instance.
        return new ConfigurareIncarcata(tipata, json, HashCanonic(json), straturi);
    }

    /// <summary>Verificări care nu intră în Schema 2020-12 (§5.1, §5.4).</summary>
    private static List<string> VerificariSemantice(ConfigurareCitireActe c)
    {
        // Problems are collected rather than stopping at the first, so a single exception lists
        // every bad reference.
        var probleme = new List<string>();
        // Each profile named in the detection order, plus the fallback, must exist in
        // profile_hardware. A fallback also listed in the order is reported twice.
        foreach (var profil in c.Autodetectie.Ordine.Append(c.Autodetectie.Fallback))
            if (!c.ProfileHardware.ContainsKey(profil))
                probleme.Add($"/autodetectie: profilul „{profil}” nu există în profile_hardware");
        if (c.ProfilHardwareFortat is { } forțat && !c.ProfileHardware.ContainsKey(forțat))
            probleme.Add($"/profil_hardware_fortat: profilul „{forțat}” nu există în profile_hardware");
        // The ContainsKey guard means a missing fallback only gets the message above, instead of a
        // KeyNotFoundException here.
        if (c.ProfileHardware.ContainsKey(c.Autodetectie.Fallback) &&
            !c.ProfileHardware[c.Autodetectie.Fallback].Provideri.Contains(Provider.Cpu))
            probleme.Add("/autodetectie/fallback: profilul de rezervă trebuie să ruleze pe CPU");
        // Steps without a model are skipped; a named model must be a key of modele.
        foreach (var pas in c.Pipeline.ModA.Where(x => x.Model is not null && !c.Modele.ContainsKey(x.Model!)))
            probleme.Add($"/pipeline/mod_a: pasul „{pas.Pas}” cere modelul „{pas.Model}”, care nu e în registrul „modele”");
        return probleme;
    }

    private static JsonObject CitesteObiect(string cale, string numeAfisat)
    {
        if (!File.Exists(cale))
            throw new ConfigurareInvalidaException(numeAfisat, ["fișierul lipsește din instalare"]);
        var nod = YamlJson.Converteste(File.ReadAllText(cale, Encoding.UTF8), numeAfisat);
        // An empty document converts to null and is treated as an empty object. A list or scalar
        // at the root is rejected.
        return nod switch
        {
            null => new JsonObject(),
            JsonObject o => o,
            _ => throw new ConfigurareInvalidaException(numeAfisat, ["rădăcina trebuie să fie un obiect (chei: valori)"]),
        };
    }

    /// <summary>Suprapunere deep-merge, determinist.</summary>
    public static void Uneste(JsonObject tinta, JsonObject sus)
    {
        foreach (var (cheie, valoareSus) in sus.ToList())
        {
            // Only when both sides are objects do they merge recursively; lists and scalars
            // replace wholesale. Example: base {a:{x:1,y:2}} with local {a:{y:3}} gives
            // {a:{x:1,y:3}}, while local {a:null} sets a to null rather than removing it.
            // DeepClone is needed because the node already has a parent in sus.
            if (valoareSus is JsonObject obiectSus &&
                tinta[cheie] is JsonObject obiectTinta)
                Uneste(obiectTinta, obiectSus);
            else
                tinta[cheie] = valoareSus?.DeepClone();
        }
    }

    /// <summary>SHA-256 hex al formei canonice (§3.1).</summary>
    public static string HashCanonic(JsonNode? nod) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(
            Canonic(nod)?.ToJsonString() ?? "null")));

    /// <summary>
    /// Reordonare recursivă a lui <see cref="JsonObject"/> în ordine ordinală
    /// a cheilor (<c>StringComparer.Ordinal</c>: <c>100/10/2</c> → 10, 100, 2).
    /// </summary>
    private static JsonNode? Canonic(JsonNode? nod)
    {
        // New objects are built with children canonicalized recursively, so the input tree stays
        // untouched.
        if (nod is JsonObject obiect)
            return new JsonObject(obiect
                .OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => KeyValuePair.Create(kv.Key, Canonic(kv.Value))));
        // Arrays keep their element order; only objects inside them get their keys sorted.
        if (nod is JsonArray tablou)
            return new JsonArray(tablou.Select(Canonic).ToArray());
        // Leaves are cloned. A null node stays null and is hashed as the text "null".
        return nod?.DeepClone();
    }
}
