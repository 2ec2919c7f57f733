namespace VelviLin.Content;

/// <summary>Ce cere <see cref="GazdaFile{TEditor}"/> unui editor ținut într-o filă.</summary>
public interface IDocumentInFila
{
    /// <summary>Calea completă a fișierului deschis; null cât timp nu e încărcat.</summary>
    string? CaleDocument { get; }

    bool IsModified { get; }

    /// <summary>Titlul, modificarea ori calea s-au schimbat: fila se reface.</summary>
    event Action? StareSchimbata;

    /// <summary>Întreabă ce se face cu modificările; false dacă utilizatorul renunță la închidere.</summary>
    bool ConfirmaInchiderea();

    /// <summary>Eliberează resursele editorului închis.</summary>
    void Elibereaza();

    /// <summary>Fișierul a fost mutat ori redenumit pe disc.</summary>
    void FisierMutat(string caleNoua);
}
