/*
 * Keeps a contour as a current and a saved list of plan points, both built from the entity's
 * vertices. Each edit (moving an edge, inserting a point, deleting a point) copies the current
 * list, changes the copy and passes it to Aplica. Aplica records the old and new lists in the
 * document history and then swaps the new list in. Because lists are replaced and never changed in
 * place, the saved list and the lists held by the history stay intact. MarcheazaSalvat makes the
 * current list the saved one, and ScrieIn writes points back to a Polyline only when they differ.
 */
using System.Globalization;
using DxfClasses;
using static VelviLin.Constante.ConstFiser;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Conturul editabil al unei entitati: punctele curente si cele salvate, suprafata si operatiile de mutare a unei muchii,
/// de inserare si de stergere a punctelor, inregistrate in istoricul documentului (<see cref="IstoricCgxml"/>).
/// </summary>
public sealed class ConturVM : Observabil
{
    /// <summary>
    /// StergePunct refuses to go below this: with 4 points one can be deleted, with 3 none.
    /// </summary>
    public const int MinimPuncte = 3;

    private IReadOnlyList<PunctPlan> _puncte;
    private IReadOnlyList<PunctPlan> _salvat;
    internal ConturVM(EntitateVM entitate, IEnumerable<Vertex>? varfuri)
    {
        Entitate = entitate;
        // Both fields start as the same list, so EsteModificat is false; null vertices give an
        // empty contour.
        _puncte = _salvat = (varfuri ?? []).Select(v => new PunctPlan(v.X, v.Y)).ToList();
    }

    public EntitateVM Entitate { get; }

    public IReadOnlyList<PunctPlan> Puncte => _puncte;

    /// <summary>True daca punctele curente difera de cele salvate.</summary>
    public bool EsteModificat => !_puncte.SequenceEqual(_salvat);

    /// <summary>Suprafata poligonului format de punctele curente.</summary>
    public int Suprafata => SuprafataDin(_puncte);

    /// <summary>Se declanseaza la fiecare schimbare a punctelor curente.</summary>
    public event Action<ConturVM> Schimbat;

    public static int SuprafataDin(IReadOnlyList<PunctPlan> puncte) => new Polyline(CaVarfuri(puncte)).Area;
    public static double Lungime(PunctPlan a, PunctPlan b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
    /// <summary>
    /// Edge i joins point i to the next point, wrapping around: with 4 points, edge 3 is (p3, p0).
    /// </summary>
    public (PunctPlan A, PunctPlan B) Muchie(int index) => (_puncte[index], _puncte[(index + 1) % _puncte.Count]);
    /// <summary>Punctele cu muchia mutata, fara a modifica conturul.</summary>
    public IReadOnlyList<PunctPlan> CuMuchiaMutata(int index, double dx, double dy)
    {
        // The edit works on a copy, so the current list and any list held by the history stay
        // unchanged.
        List<PunctPlan> proiect = _puncte.ToList();
        int urmatorul = (index + 1) % proiect.Count;
        // Both endpoints get the same offset, so the edge moves parallel to itself; for edge 1 of
        // 4 points, points 1 and 2 move.
        proiect[index] += (dx, dy);
        proiect[urmatorul] += (dx, dy);
        return proiect;
    }
    public void MutaMuchia(int index, double dx, double dy)
    {
        // A zero offset returns early, so no history entry is recorded for a move that changes
        // nothing.
        if (!PoateEdita(index) || dx == 0 && dy == 0) return;
        IReadOnlyList<PunctPlan> proiect = CuMuchiaMutata(index, dx, dy);
        // The history label names the edge by the 1-based labels of its two endpoints.
        Aplica(proiect, Bbq + Eticheta(index) + oJ + Eticheta((index + 1) % _puncte.Count) + dS + Entitate.Titlu + aq);
    }
    public void InsereazaPunct(int muchie, PunctPlan punct)
    {
        if (!PoateEdita(muchie)) return;
        List<PunctPlan> proiect = _puncte.ToList();
        // Inserting at muchie + 1 puts the point between the edge's endpoints; for the last edge
        // it is appended, which is between the last and first points.
        proiect.Insert(muchie + 1, punct);
        Aplica(proiect, BbR + Entitate.Titlu + aq);
    }

    public bool PoateSterge => _puncte.Count > MinimPuncte;

    public void StergePunct(int index)
    {
        if (!PoateEdita(index) || !PoateSterge) return;
        List<PunctPlan> proiect = _puncte.ToList();
        proiect.RemoveAt(index);
        Aplica(proiect, Bbr + Eticheta(index) + dS + Entitate.Titlu + aq);
    }

    public static string Eticheta(int index) => (index + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Needs an index within the list and at least two points, since an edge needs two.
    /// </summary>
    private bool PoateEdita(int index) => index >= 0 && index < _puncte.Count && _puncte.Count >= 2;

    private void Aplica(IReadOnlyList<PunctPlan> proiect, string eticheta)
    {
        // The previous list is captured before the swap so the history gets both the old and the
        // new state.
        IReadOnlyList<PunctPlan> anterior = _puncte;
        IstoricCgxml? istoric = Entitate.Document?.Istoric;
        // Without a document or history, the change is applied but not recorded; the finally block
        // closes the group even if recording or notification throws.
        istoric?.IncepeGrup();
        try
        {
            istoric?.Inregistreaza(this, anterior, proiect, eticheta);
            SeteazaProvizoriu(proiect);
        }
        finally
        {
            istoric?.IncheieGrup();
        }
    }

    /// <summary>Seteaza punctele curente; cele salvate raman neschimbate.</summary>
    internal void SeteazaProvizoriu(IReadOnlyList<PunctPlan> proiect)
    {
        // Only the current list is replaced, so EsteModificat becomes true whenever the content
        // differs from the saved list.
        _puncte = proiect;
        Anunta(bO);
        Anunta(SZ);
        Anunta(BBg);
        Schimbat?.Invoke(this);
    }

    /// <summary>
    /// After a save both fields share the current list, so EsteModificat turns false.
    /// </summary>
    internal void MarcheazaSalvat() { _salvat = _puncte; Anunta(BBg); }

    /// <summary>
    /// Vertices are numbered from 1 in list order.
    /// </summary>
    internal static List<Vertex> CaVarfuri(IReadOnlyList<PunctPlan> puncte) => puncte.Select((p, i) => new Vertex(p.X, p.Y, i + 1)).ToList();

    internal void ScrieIn(Polyline plin)
    {
        // An unchanged contour leaves the polyline untouched.
        if (EsteModificat) plin.SetPolyline(new Polyline(CaVarfuri(_puncte)));
    }
}
