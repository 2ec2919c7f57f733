namespace VelviLin.CitireActe.Configurare;

using System.Text.Json.Nodes;

/// <summary>
/// Rezultatul încărcării: modelul tipat, nodul JSON fuzionat (secțiunea „date”
/// se citește din el), hash-ul canonic și straturile încărcate.
/// </summary>
public sealed record ConfigurareIncarcata(
    ConfigurareCitireActe Config,
    JsonObject Json,
    string Sha256,
    IReadOnlyList<string> Straturi);
