/*
 * Immutable record of two strings, a flag and three optional null-defaulting strings, compared by
 * value.
 */
namespace VelviLin.Content;


public sealed record DescriereFila (
    string Titlu,
    string Cale,
    bool Modificat,
    string? Eticheta = null,
    string? Pictograma = null,
    string? Detalii = null
);
