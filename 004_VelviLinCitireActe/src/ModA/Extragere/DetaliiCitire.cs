using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Rezultat citire cu detalii exhaustive.
/// </summary>
public sealed record DetaliiCitire(
    Raster Drept,
    IReadOnlyList<RandCitit> Randuri,
    IReadOnlyList<IReadOnlyList<Punct>>? Detectate = null,
    Func<string, string, double?>? Scor = null);
