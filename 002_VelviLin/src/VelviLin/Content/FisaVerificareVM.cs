using System.Globalization;

namespace VelviLin.Content;

/// <summary>Fișa de detalii a CF-ului ales în verificarea de sector.</summary>
public sealed class FisaVerificareVM
{
    public FisaVerificareVM(CgxmlVerificatVM cgxml, bool doarDiferente)
    {
        Cgxml = cgxml;
        DoarDiferente = doarDiferente;
    }

    public CgxmlVerificatVM Cgxml { get; }

    public bool DoarDiferente { get; }

    /// <summary>Aria din IE diferă de aria legală a terenului.</summary>
    public bool AreDiferentaArie =>
        double.TryParse(Cgxml.Doc.IEArea, NumberStyles.Float, CultureInfo.InvariantCulture, out var ie)
        && double.TryParse(Cgxml.Doc.land?.legalArea, NumberStyles.Float, CultureInfo.InvariantCulture, out var legala)
        && ie != legala;
}
