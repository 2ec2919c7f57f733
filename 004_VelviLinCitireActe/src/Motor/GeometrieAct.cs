using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Geometria unui act pe o pagină: pagina din care a ieșit, colțurile sale pe pagină,
/// omografia de întoarcere — <see cref="Inversa"/> aduce un punct din dreptunghiul
/// îndreptat înapoi pe pagină — și dimensiunile decupajului îndreptat.
/// </summary>
public sealed record GeometrieAct(
    int Pagina,
    IReadOnlyList<Punct> Colturi,
    Omografie Inversa,
    int LatimeDecupaj,
    int InaltimeDecupaj);
