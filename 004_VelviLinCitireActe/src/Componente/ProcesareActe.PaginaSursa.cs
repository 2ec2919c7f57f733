using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Componente;

/// <summary>O pagină a sursei: rasterul, de unde vine, mărimea în puncte PDF și câte caractere
/// are stratul text.</summary>
public sealed record PaginaSursa(
    int Index,
    Raster Raster,
    SursaRaster Sursa,
    double LatimePt,
    double InaltimePt,
    int CaractereStratText);
