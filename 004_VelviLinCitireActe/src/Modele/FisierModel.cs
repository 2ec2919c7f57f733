namespace VelviLin.CitireActe.Modele;

/// <summary>Identitatea unui fișier de model: impresul SHA-256 (litere mici,
/// 64 de cifre hexazecimale) și dimensiunea în octeți.</summary>
/// <param name="Sha256">Impresul SHA-256 al fișierului, cu litere mici.</param>
/// <param name="Octeti">Dimensiunea fișierului în octeți.</param>
public sealed record FisierModel(string Sha256, long Octeti);
