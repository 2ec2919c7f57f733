/*
 * Holds labelled probability lists, an orientation and an unknown score.
 */
using System.Collections.Generic;

namespace VelviLin.CitireActe.Componente;

public sealed record Probabilitate(string Eticheta, double P);

public sealed record RezultatClasificare(
    IReadOnlyList<Probabilitate> Tip,
    IReadOnlyList<Probabilitate> Fata,
    IReadOnlyList<Probabilitate> Varianta,
    int OrientareGrade,
    double ScorNecunoscut)
{
    /// <summary>
    /// Not set by the constructor, so it stays null unless given in an object initializer.
    /// </summary>
    public IReadOnlyList<double> ProbabilitatiOrientare { get; init; }
}
