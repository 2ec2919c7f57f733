/*
 * Three page source kinds; the default, zero value is Baza.
 */
namespace VelviLin.Core.PdfEditor.Motor;

public enum SursaPagina
{
    Baza,
    Externa,
    Alba,
}
