namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>
/// PDF-ul e cifrat şi n-a venit parola — fie cerută la deschidere, fie
/// respinsă.
/// </summary>
public sealed class PdfParolaNecesaraException : Exception
{
    /// <summary>
    /// True when a password was given and rejected, false when the document asked for one and none
    /// was supplied.
    /// </summary>
    public bool ParolaGresita { get; }

    public PdfParolaNecesaraException(bool parolaGresita) => ParolaGresita = parolaGresita;
}

public sealed class PdfInvalidException : Exception
{
    public PdfInvalidException(string mesaj) : base(mesaj) { }
}
