namespace VelviLin.Core.PdfEditor;

/// <summary>Modul de împărțire a documentului.</summary>
public enum ModImpartire
{
    /// <summary>Extragerea paginilor marcate.</summary>
    Marcaje,

    /// <summary>Un fișier PDF distinct pentru fiecare pagină.</summary>
    LaFiecare,

    /// <summary>Împărțirea pe capitole.</summary>
    Capitole,

    /// <summary>Fișierele de dimensiunea specificată.</summary>
    Marime,
}
