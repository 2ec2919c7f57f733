using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Recunoastere;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Un rând detectat: poligonul, textul recunoscut și încrederea agregată, opțional
/// <see cref="IncrederiCaractere"/>, <see cref="PozitiiCaractere"/> și <see cref="Decodor"/>.
/// </summary>
public sealed record RandDetectat(
    IReadOnlyList<Punct> Poligon,
    string Text,
    double Incredere,
    IReadOnlyList<double>? IncrederiCaractere = null,
    IReadOnlyList<Punct>? PozitiiCaractere = null,
    DecodorRand? Decodor = null);
