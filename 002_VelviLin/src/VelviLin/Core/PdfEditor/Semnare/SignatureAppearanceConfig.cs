using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Aspectul casetei semnăturii digitale (motivul, locația și rândurile de text), păstrat într-un
/// fișier al utilizatorului, ca <see cref="SetariSemnare"/>.
/// </summary>
public sealed class SignatureAppearanceConfig
{
    public string Reason { get; set; } = "";
    public string Location { get; set; } = "";
    public List<string> Lines { get; set; } = new() { "Semnat digital de {name}", "Data: {date:dd.MM.yyyy HH:mm}" };

    /// <summary>Rândurile casetei cu numele semnatarului și data de acum puse în locul marcajelor.</summary>
    public List<string> ResolveLines(string nume) => Lines
        .Select(l => l.Replace("{name}", nume).Replace("{date:dd.MM.yyyy HH:mm}", DateTime.Now.ToString("dd.MM.yyyy HH:mm")))
        .ToList();

    private static string Cale => AppPaths.UserFile("semnare-aspect.json");

    public static SignatureAppearanceConfig Load()
    {
        try
        {
            if (File.Exists(Cale))
                return JsonSerializer.Deserialize<SignatureAppearanceConfig>(File.ReadAllText(Cale)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Aspect corupt/inaccesibil: se pornește cu cel implicit.
        }
        return new();
    }

    public void Save()
    {
        try { File.WriteAllText(Cale, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true })); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Eșecul scrierii nu oprește semnarea.
        }
    }
}
