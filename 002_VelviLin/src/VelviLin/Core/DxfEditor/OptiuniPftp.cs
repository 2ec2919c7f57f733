namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Opțiunile operației PFTP: straturile folosite, pragurile și limitele aplicate
/// la asocierea textelor cu poliliniile.
/// </summary>
public sealed class OptiuniPftp
{
    /// <summary>
    /// These default layer names are used as given, so they must match the layer names in the
    /// drawing.
    /// </summary>
    public string LayerVectorizat { get; set; } = "Vectorizat";
    public string LayerTexte { get; set; } = "Texte";
    public string LayerImobile { get; set; } = "Imobile";
    public string LayerIdImobile { get; set; } = "Id_imobile";

    /// <summary>
    /// Null means no component is chosen.
    /// </summary>
    public ComponentaPftp? Componenta { get; set; }

    public double MarjaBuget { get; set; } = 1.2;

    public double PragListare { get; set; } = 0.05;

    public double PragFolosireObligatorie { get; set; } = 0.2;

    public int MaximSurse { get; set; } = 5;

    /// <summary>
    /// By default this allows one source more than MaximSurse.
    /// </summary>
    public int MaximSurseLaNevoie { get; set; } = 6;

    public double TolerantaVecinatate { get; set; } = 0.5;

    public bool DoarLaturiLungi { get; set; } = true;

    /// <summary>Înălțimea textului introdus, în unitățile desenului.</summary>
    public double InaltimeText { get; set; } = 5;

    /// <summary>
    /// This is false unless a caller turns it on.
    /// </summary>
    public bool PermiteVeciniFaraSuprapunere { get; set; }
}
