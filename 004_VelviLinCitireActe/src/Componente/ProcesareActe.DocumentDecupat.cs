/*
 * Carries a document's raster, page polygon, transform coefficients, rotation, skew and detection
 * confidence.
 */
using System.Collections.Generic;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Componente;

/// <summary>
/// Record equality compares the array field by reference, not element by element.
/// </summary>
public sealed record DocumentDecupat(
    Raster Imagine,
    IReadOnlyList<Punct> PoligonPePagina,
    double[] OmografieInversa,
    int OrientareGrade,
    double InclinareGrade,
    double IncredereDetectie);
