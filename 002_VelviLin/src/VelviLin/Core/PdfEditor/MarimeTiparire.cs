namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Strategia de dimensionare la tiparire.
/// </summary>
public enum MarimeTiparire
{
    /// <summary>Încadrează pagina în dimensiunea selectată.</summary>
    Potrivire,

    /// <summary>Păstrează dimensiunea reală (100%).</summary>
    MarimeReala,

    /// <summary>Micșorează doar paginile mai mari decât formatul ales.</summary>
    MicsoreazaMari,
}
