namespace VelviLin;

/// <summary>Fontul glifelor din meniul „Unelte individuale”.</summary>
internal static class GlyphFont
{
    public const string Symbol = "Segoe MDL2 Assets";
}
