namespace VelviLin.CitireActe.Documente.Pdf;

/// <summary>Excepție pentru un document PDF invalid.</summary>
public sealed class DocumentPdfInvalidException(string mesaj) : Exception(mesaj);
