/*
 * Groups a source page, the document records found on it, and a quality value.
 */
using System.Collections.Generic;
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.Componente;

public sealed record PaginaNormalizata(
    PaginaSursa Sursa,
    IReadOnlyList<DocumentDecupat> Documente,
    Calitate Calitate);
