/*
 * Turns YAML text into a JsonNode tree. The stream is parsed, must hold at most one document, and
 * is then walked recursively: mappings become JsonObjects, sequences JsonArrays, and scalars are
 * typed from their text and style. Parser errors, non-text or repeated keys, and unsupported nodes
 * all surface as ConfigurareInvalidaException tagged with the given source name. An empty stream
 * gives null.
 */
namespace VelviLin.CitireActe.Configurare;

using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

/// <summary>
/// YAML → <see cref="JsonNode"/> cu regulile de tipare YAML 1.2 Core pentru scalarul
/// plain: <c>yes</c>/<c>no</c>/<c>on</c> NU sunt bool; un singur document;
/// chei text, unice; numerele octale (<c>0o123</c>) și hex (<c>0x1F</c>) rămân text.
/// </summary>
public static partial class YamlJson
{
    public static JsonNode? Converteste(string yaml, string sursa)
    {
        var flux = new YamlStream();
        try
        {
            flux.Load(new StringReader(yaml));
        }
        catch (YamlException e)
        {
            // Duplicate-key parser messages are reworded; other messages pass through unchanged,
            // prefixed with the parser's start position.
            var msg = e.Message.Contains("Duplicate key", StringComparison.OrdinalIgnoreCase)
                ? "o cheie apare de două ori în același obiect"
                : e.Message;
            throw new ConfigurareInvalidaException(
                sursa, [$"YAML invalid la linia {e.Start.Line}, coloana {e.Start.Column}: {msg}"]);
        }

        // Empty or comment-only text yields no documents.
        if (flux.Documents.Count == 0)
            return null;
        if (flux.Documents.Count > 1)
            throw new ConfigurareInvalidaException(
                sursa, ["fișierul conține mai multe documente YAML; e permis unul singur"]);
        return Nod(flux.Documents[0].RootNode, sursa);
    }

    private static JsonNode? Nod(YamlNode nod, string sursa) => nod switch
    {
        YamlMappingNode m => Obiect(m, sursa),
        YamlSequenceNode s => new JsonArray(s.Children.Select(c => Nod(c, sursa)).ToArray()),
        YamlScalarNode sc => Scalar(sc),
        _ => throw new ConfigurareInvalidaException(sursa, [$"nod YAML nesuportat la linia {nod.Start.Line}"]),
    };

    private static JsonObject Obiect(YamlMappingNode m, string sursa)
    {
        var obiect = new JsonObject();
        foreach (var (cheie, valoare) in m.Children)
        {
            // Keys must be scalars with a value, so a mapping or sequence used as a key is
            // rejected with its line.
            if (cheie is not YamlScalarNode { Value: { } nume })
                throw new ConfigurareInvalidaException(
                    sursa, [$"cheie care nu e text la linia {cheie.Start.Line}"]);
            // A repeated key is rejected here rather than letting the later value overwrite the
            // earlier one.
            if (obiect.ContainsKey(nume))
                throw new ConfigurareInvalidaException(
                    sursa, [$"cheia „{nume}” apare de două ori (linia {cheie.Start.Line})"]);
            obiect[nume] = Nod(valoare, sursa);
        }
        return obiect;
    }

    private static JsonNode? Scalar(YamlScalarNode sc)
    {
        // A scalar with no value becomes "", which the plain rules below turn into JSON null.
        var text = sc.Value ?? "";

        // Text cotat sau bloc literal/folded → mereu text.
        var cotatSauBloc = sc.Style is ScalarStyle.SingleQuoted or ScalarStyle.DoubleQuoted
            or ScalarStyle.Literal or ScalarStyle.Folded;
        // Non-specific tags such as "!" do not count. Only an explicit !!str forces text; other
        // explicit tags fall through to plain typing.
        var taguit = !sc.Tag.IsEmpty && !sc.Tag.IsNonSpecific;
        if (cotatSauBloc || (taguit && sc.Tag.Value == "tag:yaml.org,2002:str"))
            return JsonValue.Create(text);

        // Examples: "~" gives null, "TRUE" gives true, "yes" stays text, "-42" gives long -42,
        // "1e3" gives 1000.0, and "0x1F" stays text because neither pattern accepts letters.
        return text switch
        {
            "" or "~" or "null" or "Null" or "NULL" => null,
            "true" or "True" or "TRUE" => JsonValue.Create(true),
            "false" or "False" or "FALSE" => JsonValue.Create(false),
            _ when Intreg().IsMatch(text) &&
                   long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var nr)
                => JsonValue.Create(nr),
            _ when Real().IsMatch(text) &&
                   double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var nrd)
                => JsonValue.Create(nrd),
            // Plain, fără tipare numerică/bool/null → text (nu ghicim:
            // date: 2026-06-01 rămâne text).
            _ => JsonValue.Create(text),
        };
    }

    /// <summary>
    /// An optional sign followed by decimal digits, so "+7" and "007" qualify (both parse to 7),
    /// but "1_000" stays text.
    /// </summary>
    [GeneratedRegex(@"^[-+]?[0-9]+$")]
    private static partial Regex Intreg();

    // .inf/.nan nu sunt numere aici.
    [GeneratedRegex(@"^[-+]?(\.[0-9]+|[0-9]+(\.[0-9]*)?)([eE][-+]?[0-9]+)?$")]
    private static partial Regex Real();
}
