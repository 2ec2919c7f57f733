/*
 * Enumerations for per-item change kinds and for the overall outcome of a comparison.
 */
namespace PresetManager;

public enum TipSchimbare
{
    Neschimbat,
    Modificat,
    Adaugat,
    Eliminat,
    Ignorat,
}
public enum StareComparatieIE { Modificari, FaraModificari, Eroare, IeInactiv }
