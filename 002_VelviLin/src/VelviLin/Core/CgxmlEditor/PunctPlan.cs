namespace VelviLin.Core.CgxmlEditor;

/// <summary>Punct in plan, dat prin coordonatele X si Y.</summary>
public readonly record struct PunctPlan(double X, double Y)
{
    /// <summary>
    /// Shifts a point by an offset, e.g. (10, 5) + (2, -1) gives (12, 4).
    /// </summary>
    public static PunctPlan operator +(PunctPlan p, (double Dx, double Dy) d) => new(p.X + d.Dx, p.Y + d.Dy);
}
