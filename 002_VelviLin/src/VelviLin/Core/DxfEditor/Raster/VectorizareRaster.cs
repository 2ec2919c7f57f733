namespace VelviLin.Core.DxfEditor.Raster;

/// <summary>Numele layerelor create de vectorizarea imaginilor raster.</summary>
public static class VectorizareRaster
{
    /// <summary>Sufixul adăugat numelui grupului de imagini.</summary>
    public const string SuffixLayer = "_VECTORIZAT";
}
