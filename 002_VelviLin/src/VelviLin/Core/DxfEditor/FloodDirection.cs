namespace VelviLin.Core.DxfEditor
{
    /// <summary>Sensul în care se numerotează parcelele.</summary>
    public enum FloodDirection
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
    }
}
