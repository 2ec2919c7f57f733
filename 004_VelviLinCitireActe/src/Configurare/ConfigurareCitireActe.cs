using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VelviLin.CitireActe.Configurare;

/// <summary>
/// Required members must appear when deserializing with System.Text.Json; Modele alone falls back
/// to an empty dictionary.
/// </summary>
public sealed record ConfigurareCitireActe
{
    /// <summary>Versiunea schema-ului config (intreg, independent de versiunea pipeline-ului).</summary>
    public required int VersiuneSchema { get; init; }

    /// <summary>Catalogul profilurilor hardware keyed by nume.</summary>
    public required IReadOnlyDictionary<string, ProfilHardware> ProfileHardware { get; init; }

    /// <summary>Politica de autodetectie a profilului hardware.</summary>
    public required Autodetectie Autodetectie { get; init; }

    /// <summary>Numele profilului fortat (bypass autodetectie). Null = autodetectie activa.</summary>
    public string? ProfilHardwareFortat { get; init; }

    /// <summary>Referintele modelelor, keyed by nume.</summary>
    public IReadOnlyDictionary<string, ReferintaModel> Modele { get; init; } = new Dictionary<string, ReferintaModel>();

    /// <summary>Configurarea pipeline-ului (pasi + parametri).</summary>
    public required ConfigurarePipeline Pipeline { get; init; }

    /// <summary>Setarile de politici.</summary>
    public required Politici Politici { get; init; }

    /// <summary>Catalogul tipurilor de acte.</summary>
    public required TipuriActe TipuriActe { get; init; }

    /// <summary>Prefix-map: cheia = tipul de act (ex CI, PASAPORT), valoarea = prefixul asociat.</summary>
    public required IReadOnlyDictionary<string, string> MapareTipAct { get; init; }
}

/// <param name="VramMinMb">VRAM minim (MB) cerut de profil. Omis = fara cerinta.</param>
public sealed record CerinteProfil(int? VramMinMb = null);
