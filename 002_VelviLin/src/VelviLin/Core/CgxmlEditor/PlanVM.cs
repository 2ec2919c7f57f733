/*
 * Gathers the land contour first, then each building's contour, into a list fixed at construction,
 * so buildings added later are absent from Contururi. CereRedesenare raises Redeseneaza only when
 * it has subscribers.
 */
namespace VelviLin.Core.CgxmlEditor;

/// <summary>Planul documentului: conturul terenului și ale clădirilor, desenate împreună.</summary>
public sealed class PlanVM : EntitateVM
{
    public PlanVM(DocumentCgxmlVM document)
    {
        Parinte = document;
        Contururi = new[] { document.Teren.Contur }.Concat(document.Cladiri.Elemente.Select(c => c.Contur)).ToList();
    }

    public IReadOnlyList<ConturVM> Contururi { get; }

    /// <summary>Planul trebuie redesenat.</summary>
    public event Action Redeseneaza;

    public override TipEntitate Tip => TipEntitate.Plan;
    public override string Titlu => Loc.Litere.Get("Plan");
    public override string Pictograma => Loc.Pictograme.Get("Plan");

    internal void CereRedesenare() => Redeseneaza?.Invoke();
}
