using System;
using System.Collections.Generic;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// O observație de calibrare: câmpul, încrederea brută și dacă valoarea citită a fost corectă.
/// </summary>
public sealed record ObservatieCalibrare(string Camp, double IncredereBruta, bool Corect);

/// <summary>
/// O funcție izotonă: puncte de cot, evaluate prin interpolare liniară.
/// </summary>
public sealed record FunctieIzotona(IReadOnlyList<double> X, IReadOnlyList<double> Y)
{
    /// <summary>
    /// Assumes X is sorted ascending and Y has the same count as X; values outside the knots clamp
    /// to the end values.
    /// </summary>
    public double Evalueaza(double x)
    {
        // With no knots every confidence maps to 0.
        if (X.Count == 0) return 0;
        if (x <= X[0]) return Y[0];
        if (x >= X[^1]) return Y[^1];
        // Safe scan: x lies strictly inside the knot range here, so some X[i] >= x exists before
        // the end.
        int i = 1;
        while (X[i] < x) i++;
        // Divisor floored at 1e-12 so two equal knots give weight near 1 and never divide by zero.
        var w = (x - X[i - 1]) / Math.Max(1e-12, X[i] - X[i - 1]);
        return Y[i - 1] + w * (Y[i] - Y[i - 1]);
    }
}

/// <summary>
/// Un câmp la calibrare: funcția izotonă, pragul opțional, numărul de observații și eroarea de calibrare.
/// </summary>
public sealed record GrupCalibrare(FunctieIzotona Functie, double? Prag, int Observatii, double Ece);

/// <summary>
/// Pachetul de calibrare: versiune, pachetele ale căror date l-au produs, câmpurile.
/// </summary>
public sealed record FisierCalibrare
{
    public required string Versiune { get; init; }
    public required IReadOnlyList<string> Pachete { get; init; }
    public required IReadOnlyDictionary<string, GrupCalibrare> Grupuri { get; init; }
    public required double RiscTinta { get; init; }
}

/// <summary>Opțiunile refacerii.</summary>
public sealed record OptiuniCalibrare
{
    /// <summary>Riscul țintă implicit.</summary>
    public double RiscTinta { get; init; } = 0.001;
    /// <summary>
    /// Minimum observations required per field.
    /// </summary>
    public int ObservatiiMinime { get; init; } = 500;
    /// <summary>Câmpurile critice.</summary>
    public IReadOnlySet<string> Critice { get; init; } =
        new HashSet<string> { "cnp", "nume", "prenume", "serie", "numar", "numar_document", "data_nasterii" };
}
