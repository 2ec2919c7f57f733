namespace VelviLin.CitireActe.ModA.Recunoastere;

/// <summary>Pozitie in tiparul textului: string cu caractere posibile
/// (de ex. "0123456789X") si flag daca e optionala.</summary>
public sealed record PozitieTipar(string Caractere, bool Optionala = false);
