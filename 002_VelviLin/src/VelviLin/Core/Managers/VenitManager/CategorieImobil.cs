/*
 * Three property categories; an unset value defaults to CuIE, the zero member.
 */
namespace VelviLin.Core.Managers.VenitManager;

public enum CategorieImobil
{
    CuIE,
    Identificat,
    Neidentificat,
}
