/*
 * Options record whose character set defaults to null and alternatives count to 5.
 */
namespace VelviLin.CitireActe.Componente;

public sealed record OptiuniRecunoastere(
    string? SetCaractere = null,
    int Alternative = 5);
