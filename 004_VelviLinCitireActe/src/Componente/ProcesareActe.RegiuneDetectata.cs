/*
 * Pairs a class label and polygon with a confidence score.
 */
using System.Collections.Generic;
using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.Componente;

public sealed record RegiuneDetectata(string Clasa, IReadOnlyList<Punct> Poligon, double Incredere);
