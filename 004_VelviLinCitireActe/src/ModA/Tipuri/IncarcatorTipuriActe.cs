/*
 * Builds the act-type catalog from every .yaml or .json file in one directory. Each file is
 * converted to a JSON object, deserialized into a DefinitieTipAct, and the template of each value
 * element is parsed into SablonDescompus. Format problems and template errors from one file are
 * collected and thrown together in a single ConfigurareInvalidaException naming that file, so the
 * first bad file stops the whole load.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Validare;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Încarcă definițiile tipurilor de acte (câte un fișier <c>*.yaml</c> sau <c>*.json</c> per tip)
/// din directorul numit de <c>tipuri_acte.director</c> și descompune șabloanele elementelor.
/// </summary>
public static class IncarcatorTipuriActe
{
    /// <summary>Catalogul din <paramref name="director"/>; null → directorul din configurarea
    /// implicită. O cale relativă se ia față de directorul aplicației.</summary>
    public static CatalogTipuriActe IncarcaDirector(string? director = null)
    {
        // With no argument, the default configuration is loaded here only to read the types
        // directory.
        director ??= IncarcatorConfigurare.Incarca().Config.TipuriActe.Director;
        if (!Path.IsPathRooted(director))
            director = Path.Combine(AppContext.BaseDirectory, director);
        // The message carries only the last path segment, not the full path.
        if (!Directory.Exists(director))
            throw new ConfigurareInvalidaException("tipuri-acte", [$"directorul tipurilor de acte lipsește ({Path.GetFileName(director)})"]);

        var tipuri = new List<DefinitieTipAct>();
        // Ordinal sorting gives the same type order on every file system, whatever order the
        // directory listing returns.
        foreach (var fisier in Directory.EnumerateFiles(director)
                     .Where(f => f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase)
                                 || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                     .Order(StringComparer.Ordinal))
            tipuri.Add(Incarca(fisier));
        return new CatalogTipuriActe(tipuri);
    }

    /// <summary>Un tip de act dintr-un fișier, cu șabloanele descompuse și formatele verificate.</summary>
    public static DefinitieTipAct Incarca(string fisier)
    {
        var nume = Path.GetFileName(fisier);
        DefinitieTipAct tip;
        try
        {
            // A document that does not convert to a JSON object (for example an empty file or a
            // bare list) is reported as empty.
            var nod = YamlJson.Converteste(File.ReadAllText(fisier), nume) as JsonObject
                      ?? throw new ConfigurareInvalidaException(nume, ["fișierul e gol"]);
            tip = nod.Deserialize<DefinitieTipAct>(ContracteJson.Optiuni)
                  ?? throw new ConfigurareInvalidaException(nume, ["fișierul e gol"]);
        }
        catch (JsonException e)
        {
            throw new ConfigurareInvalidaException(nume, [e.Message]);
        }

        var probleme = new List<string>();
        // Problems are gathered here rather than thrown, so that one exception at the end lists
        // every bad format and template in the file.
        foreach (var (camp, model) in tip.Reguli?.Formate ?? new Dictionary<string, string>())
            if (ReguliAct.ProblemaExpresie(model) is { } p)
                probleme.Add($"formatul câmpului „{camp}”: {p}");

        ElementTiparit Descompune(string unde, ElementTiparit e)
        {
            // Only value elements carry a template, and a missing Sablon is parsed as an empty
            // string.
            if (e.Tip != TipElement.Valoare) return e;
            try
            {
                return e with { SablonDescompus = SablonValoare.Parseaza(e.Sablon ?? "") };
            }
            catch (FormatException ex)
            {
                // The location is type/variant/face, so the message shows which face's element
                // failed.
                probleme.Add($"{unde}: {ex.Message}");
                return e;
            }
        }

        // Variants, faces and elements are rebuilt as new records; the deserialized type keeps its
        // unparsed elements until the final with.
        var variante = tip.Variante.ToDictionary(v => v.Key, v => v.Value with
        {
            Fete = v.Value.Fete.ToDictionary(f => f.Key, f => f.Value with
            {
                Elemente = f.Value.Elemente.Select(e => Descompune($"{tip.Id}/{v.Key}/{f.Key}", e)).ToList(),
            }),
        });
        if (probleme.Count > 0)
            throw new ConfigurareInvalidaException(nume, probleme);
        return tip with { Variante = variante };
    }
}
