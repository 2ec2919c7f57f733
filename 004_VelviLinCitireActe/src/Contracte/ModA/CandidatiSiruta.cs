namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Un candidat SIRUTA pentru un nume scris.</summary>
public sealed record CandidatSiruta(
    string Cod,          // SIRUTA, 6-7 cifre, cu zero-blocul valid
    string Denumire,     // cu diacritice CANONICE (forma UTF-16 reală din registru)
    double Scor,         // 0..1
    string? IdCatalog = null);

/// <summary>Rezultatul rezolvării unui atom de localitate pe registrul oficial.</summary>
public sealed record CandidatiSiruta
{
    /// <summary>
    /// Uat and Localitate have no initializer and are not required, so they stay null unless set,
    /// unlike the lists in Camp.
    /// </summary>
    public IReadOnlyList<CandidatSiruta> Uat { get; init; }
    public IReadOnlyList<CandidatSiruta> Localitate { get; init; }
    /// <summary>
    /// These flags are set independently of the candidate lists; nothing here ties them to list
    /// contents.
    /// </summary>
    public bool UatRezolvat { get; init; }
    public bool LocalitateRezolvata { get; init; }
}
