namespace VelviLin.Content;

/// <summary>Un editor care stă într-o filă a unei gazde (<see cref="GazdaFile{TEditor}"/>).</summary>
public interface IDocumentInFila
{
    /// <summary>S-a schimbat ce arată fila: titlul, calea, starea de modificat.</summary>
    event Action StareSchimbata;
    string CaleDocument { get; }
    bool IsModified { get; }
    /// <summary>False dacă utilizatorul anulează închiderea.</summary>
    bool ConfirmaInchiderea();
    void Elibereaza();
    void FisierMutat(string caleNoua);
}
