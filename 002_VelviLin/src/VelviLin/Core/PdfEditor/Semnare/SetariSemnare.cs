using System;
using System.IO;
using System.Text.Json;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Setările persistente ale semnării PDF, păstrate într-un fișier al utilizatorului.
/// </summary>
public sealed class SetariSemnare
{
    /// <summary>Calea imaginii olografe.</summary>
    public string? Olograf { get; set; }
    /// <summary>
    /// True by default and kept when the saved file lacks this property.
    /// </summary>
    public bool MarcaTemporala { get; set; } = true;

    private static string Cale => AppPaths.UserFile("semnare.json");

    public static SetariSemnare Citeste()
    {
        try
        {
            // A file containing JSON null yields a null result and falls back to default settings.
            if (File.Exists(Cale))
                return JsonSerializer.Deserialize<SetariSemnare>(File.ReadAllText(Cale)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Setări corupte/inaccesibile: se pornește gol, nu se blochează semnarea.
        }
        // A missing file gives default settings, with the timestamp turned on.
        return new();
    }

    public void Salveaza()
    {
        // The whole file is rewritten on each save; a failed write keeps the previous settings.
        try { File.WriteAllText(Cale, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true })); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Eșecul scrierii setărilor nu oprește semnarea.
        }
    }
}
