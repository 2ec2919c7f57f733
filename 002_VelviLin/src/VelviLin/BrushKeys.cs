namespace VelviLin;

/// <summary>Cheile de resurse ale pensulelor folosite de completarea automată a persoanelor.</summary>
internal static class BrushKeys
{
    public const string TextPrimary = "TextPrimary";
    public const string TextSecondary = "TextSecondary";
    public const string SurfaceBackground = "SurfaceBackground";
    public const string ControlBorder = "ControlBorder";
    public const string AccentWarning = "AccentWarning";
}
