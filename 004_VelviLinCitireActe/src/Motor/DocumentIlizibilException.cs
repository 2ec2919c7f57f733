namespace VelviLin.CitireActe.Motor;

/// <summary>Documentul nu poate fi procesat — eroare de client.</summary>
public sealed class DocumentIlizibilException(string mesaj) : Exception(mesaj);
