namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Componentele PFTP.
/// </summary>
public enum ComponentaPftp
{
    /// <summary>
    /// The members have no explicit values, so they number from 0 in the order listed. Reordering
    /// them changes each number.
    /// </summary>
    ParcelaFunciara,
    Tarla,
    Parcela,
}
