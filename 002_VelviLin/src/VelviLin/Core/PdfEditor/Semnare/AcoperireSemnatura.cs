/*
 * Three signature coverage states; TotDocumentul is the default, zero value.
 */
namespace VelviLin.Core.PdfEditor.Semnare;

public enum AcoperireSemnatura
{
    TotDocumentul,
    UrmataDeAlteSemnaturi,
    ModificatDupa,
}
