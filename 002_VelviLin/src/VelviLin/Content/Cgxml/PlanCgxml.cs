using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core.CgxmlEditor;

namespace VelviLin.Content.Cgxml;

/// <summary>
/// Suprafața de lucru pentru planul .cgxml: afișează contururile, permite selecția lor, tragerea muchiilor
/// și inserarea sau ștergerea punctelor. Toate mutările trec prin <see cref="ConturVM"/>.
/// </summary>
public sealed class PlanCgxml : FrameworkElement
{
    /// <summary>Rază de prindere a unui punct, în pixeli de ecran.</summary>
    private const double RazaPunct = 8;

    /// <summary>Cât de aproape trebuie să fie cursorul de o margine (pixeli), ca să o poți lua de acolo.</summary>
    private const double RazaMuchie = 7;

    /// <summary>Rază de lipire a capetelor muchiei trase de punctele planului (pixeli).</summary>
    private const double RazaLipire = 10;

    private PlanVM? _plan;

    // Vedere: centrul (coordonate reale) + scara (pixeli de ecran / unitate de plan).
    private double _cx;
    private double _cy;
    private bool _incadrat;
    private double _scara = 1;

    /// <summary>Conturul selectat.</summary>
    private ConturVM? _ales;

    // Elementul de sub cursor:
    //   _muchieSub — contur + indexul muchiei;
    //   _punctSub  — contur + indexul punctului.
    private (ConturVM contur, int index)? _muchieSub;
    private (ConturVM contur, int index)? _punctSub;
    private Point _cursor;
    private bool _cursorInauntru;

    // Tragerea unei muchii: contur + muchie, punctul de pornire și delta curentă.
    private ConturVM? _tragContur;
    private int _tragMuchie;
    private PunctPlan _tragStart;
    private (double X, double Y) _tragDelta;

    /// <summary>Punctul de vecinătate de care s-a „lipit” tragerea (evidențiat discret la ecran).</summary>
    private PunctPlan? _lipit;

    // Inserarea unui punct nou pe o muchie: conturul + muchia, punctul de pe muchie și poziția
    // curentă a cursorului.
    private ConturVM? _insContur;
    private int _insMuchie;
    private PunctPlan _insPeMuchie;
    private PunctPlan _insPozitie;

    // Deplasarea vederii.
    private bool _deplasare;
    private Point _deplasareStart;
    private double _deplasareCx;
    private double _deplasareCy;

    /// <summary>Ce se întâmplă când utilizatorul dă dublu-clic pe un contur: navigare în fișă.</summary>
    public event Action<EntitateVM>? CerereNavigare;

    public PlanCgxml()
    {
        Focusable = true;
        FocusVisualStyle = null;
        ClipToBounds = true;
        SizeChanged += (_, _) =>
        {
            // Prima dimensiune reală încadrează planul; redimensionările ulterioare nu mai mută vederea.
            if (!_incadrat) Incadreaza();
            InvalidateVisual();
        };
    }

    /// <summary>Planul afișat. La schimbare (reîncărcare fișier) vederea se reîncadrează.</summary>
    public PlanVM? Plan
    {
        get => _plan;
        set
        {
            // Assigning the same plan again is a no-op. Without this early return the view would
            // be re-framed and any drag or insert in progress would be cancelled for nothing.
            if (ReferenceEquals(_plan, value)) return;
            // Unsubscribe from the old plan before swapping it, or its Redeseneaza event would
            // keep this control alive and keep redrawing it.
            if (_plan is not null) _plan.Redeseneaza -= ReimprospateazaLaFiecarePlan;
            // A drag or insert holds references to a contour of the old plan, so it is dropped
            // before the new plan becomes visible.
            TragereCancel();
            _plan = value;
            _ales = value?.Contururi.FirstOrDefault();
            _punctSub = _muchieSub = null;
            if (_plan is not null) _plan.Redeseneaza += ReimprospateazaLaFiecarePlan;
            // Clearing the flag first lets a resize or render re-frame the plan even when
            // Incadreaza returns early here because the control is still too small.
            _incadrat = false;
            Incadreaza();
            InvalidateVisual();
        }
    }

    /// <summary>La schimbarea planului se recalculează elementul de sub cursor și se redesenează.</summary>
    private void ReimprospateazaLaFiecarePlan()
    {
        // A plan change can move or remove the point under a stationary cursor, so the hover
        // target is recomputed from the last known cursor position.
        if (_cursorInauntru) ActualizeazaSubPunct(_cursor);
        InvalidateVisual();
    }

    // ── Adaptoare coordonate plan ⇄ ecran ───────────────────────────────────

    private Point LaEcran(PunctPlan d) => new(
        (d.X - _cx) * _scara + ActualWidth / 2,
        ActualHeight / 2 - (d.Y - _cy) * _scara);

    /// <summary>
    /// Exact inverse of LaEcran. Any change to one must be mirrored in the other, or hit-testing
    /// and zoom drift away from the drawing.
    /// </summary>
    private PunctPlan DinEcran(Point p) => new(
        (p.X - ActualWidth / 2) / _scara + _cx,
        (ActualHeight / 2 - p.Y) / _scara + _cy);

    /// <summary>Centrează vederea pe toate contururile și mărește cât încape.</summary>
    public void Incadreaza()
    {
        List<PunctPlan>? pct = _plan?.Contururi.SelectMany(c => c.Puncte).ToList();
        // Returns early with _incadrat still false on an empty plan or an unmeasured control
        // (below 10 px). The next resize or render then retries.
        if (pct is null or [] || ActualWidth < 10 || ActualHeight < 10) return;
        double minX = pct.Min(p => p.X), maxX = pct.Max(p => p.X);
        double minY = pct.Min(p => p.Y), maxY = pct.Max(p => p.Y);
        // Sub 0,5 unități se limitează: un contur degenerat (o singură ordonată) ar da scară infinită.
        double dx = Math.Max(maxX - minX, 0.5), dy = Math.Max(maxY - minY, 0.5);
        // Leaves a 40 px margin on each side and picks the tighter axis so the whole plan fits.
        // Example: 880×480 px over a 100×50 extent gives min(8, 8) = 8 px per unit.
        _scara = Math.Min((ActualWidth - 80) / dx, (ActualHeight - 80) / dy);
        // Guards against a control narrower than 80 px, which would make the scale zero or
        // negative and break both coordinate conversions.
        if (_scara <= 0 || double.IsInfinity(_scara)) _scara = 1;
        _cx = (minX + maxX) / 2;
        _cy = (minY + maxY) / 2;
        _incadrat = true;
        InvalidateVisual();
    }

    // ── Hit-testing ─────────────────────────────────────────────────────────

    private IEnumerable<ConturVM> Ordine()
    {
        // În desen, contururile mai noi (ultimele) sunt deasupra — la fel se apucă din plan.
        if (_plan is not null) return _plan.Contururi.Reverse();
        return [];
    }

    private (ConturVM contur, int index)? PunctSub(Point loc)
    {
        (ConturVM contur, int index)? cel = null;
        // Only points strictly closer than the radius count. The nearest point wins across all
        // contours, and on a tie the one found first (the topmost contour) is kept.
        double bestD = RazaPunct;
        foreach (var c in Ordine())
        {
            for (int i = 0; i < c.Puncte.Count; i++)
            {
                double d = (LaEcran(c.Puncte[i]) - loc).Length;
                if (d < bestD) { bestD = d; cel = (c, i); }
            }
        }
        return cel;
    }

    /// <summary>Muchia de sub cursor (indexul muchiei = indexul punctului de la capătul ei);
    /// contururile se parcurg în ordinea în care se apucă din plan.</summary>
    private (ConturVM contur, int muchie)? MuchieSub(Point loc)
    {
        (ConturVM contur, int muchie)? cel = null;
        double bestD = RazaMuchie;
        foreach (var c in Ordine())
        {
            // The edge count equals the point count because the last edge closes back to point 0,
            // so i runs over every point.
            if (c.Puncte.Count < 2) continue;
            for (int i = 0; i < c.Puncte.Count; i++)
            {
                var (a, b) = c.Muchie(i);
                double d = DistantaSegment(loc, LaEcran(a), LaEcran(b), out _);
                if (d < bestD) { bestD = d; cel = (c, i); }
            }
        }
        return cel;
    }

    private ConturVM? ConturSub(Point loc)
    {
        PunctPlan p = DinEcran(loc);
        return Ordine().FirstOrDefault(c => InPoligon(c.Puncte, p));
    }

    private static bool InPoligon(IReadOnlyList<PunctPlan> poly, PunctPlan p)
    {
        // Ray-casting pe coordonate reale.
        bool inauntru = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
        {
            var pi = poly[i];
            var pj = poly[j];
            // The strict > on both ends counts a vertex lying exactly on the ray's height once,
            // not twice. Because the two Y comparisons differ, pj.Y - pi.Y is never zero in the
            // division.
            if (pi.Y > p.Y != pj.Y > p.Y && p.X < (pj.X - pi.X) * (p.Y - pi.Y) / (pj.Y - pi.Y) + pi.X)
                inauntru = !inauntru;
        }
        return inauntru;
    }

    /// <summary>Distanța de la <paramref name="p"/> la segmentul <paramref name="a"/>–<paramref name="b"/>;
    /// piciorul e dat ca fracție din segment, limitat la capete.</summary>
    private static double DistantaSegment(Point p, Point a, Point b, out double t)
    {
        var d = b - a;
        double len2 = d.LengthSquared;
        // A zero-length segment would divide by zero, so t falls back to its start point. Clamping
        // to [0, 1] measures beyond the ends to the nearer endpoint, not to the infinite line.
        t = len2 < 1e-12 ? 0 : Math.Clamp(Vector.Multiply(p - a, d) / len2, 0, 1);
        return (p - (a + d * t)).Length;
    }

    // ── Hover ───────────────────────────────────────────────────────────────

    private void ActualizeazaSubPunct(Point loc)
    {
        _punctSub = PunctSub(loc);
        // Points take priority over edges. When a point is hit, no edge is reported, so Delete and
        // the context menu act on the point.
        _muchieSub = _punctSub is null ? MuchieSub(loc) : null;
        Cursor = _muchieSub is not null ? Cursors.SizeAll : Cursors.Arrow;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        _cursor = e.GetPosition(this);
        _cursorInauntru = true;
        if (_deplasare)
        {
            var d = _cursor - _deplasareStart;
            // Panning works from the centre captured at mouse-down plus the total mouse offset,
            // not per-move increments, so no rounding error builds up. Y is added because screen Y
            // is inverted.
            _cx = _deplasareCx - d.X / _scara;
            _cy = _deplasareCy + d.Y / _scara;
        }
        else if (_tragContur is not null)
        {
            ActualizeazaTragere();
        }
        else if (_insContur is not null)
        {
            _insPozitie = DinEcran(_cursor); // punctul inserat urmărește cursorul
        }
        else
        {
            ActualizeazaSubPunct(_cursor);
        }

        InvalidateVisual();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        _cursorInauntru = false;
        // During a drag or pan the mouse is captured, so leaving the bounds must not clear the
        // state the operation still relies on.
        if (_tragContur is null && !_deplasare)
        {
            _punctSub = _muchieSub = null;
            InvalidateVisual();
        }
    }

    // ── Clic: selecție / tragere ────────────────────────────────────────────

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        _cursor = e.GetPosition(this);

        if (e.ChangedButton == MouseButton.Middle) { DeplasareStart(); e.Handled = true; return; }
        if (e.ChangedButton == MouseButton.Right)
        {
            // Right-click during insertion confirms with the point snapped onto the edge, not at
            // the cursor. It does not cancel.
            if (_insContur is not null) InsertieConfirma(true);
            else if (_tragContur is not null) TragereCancel();
            else MenuContext();
            e.Handled = true;
            return;
        }
        if (e.ChangedButton != MouseButton.Left) return;

        // În timpul inserției, clicul stâng plasează punctul în poziția cursorului.
        if (_insContur is not null) { InsertieConfirma(false); e.Handled = true; return; }

        if (e.ClickCount == 2)
        {
            // Dublu-clic pe un contur — navigarea la intrarea din fișă.
            if (ConturSub(_cursor) is { } cDbl) CerereNavigare?.Invoke(cDbl.Entitate);
            e.Handled = true;
            return;
        }

        // Edge grabbing is tried before selection. A click on an edge therefore starts a drag and
        // never pans, even inside another contour.
        if (PornesteTragere(_cursor))
        {
            InvalidateVisual();
            e.Handled = true;
            return;
        }

        // Altfel: clicul în interiorul unui contur îl selectează, iar vederea se deplasează cu butonul stâng.
        if (ConturSub(_cursor) is { } c) _ales = c;
        DeplasareStart();
        InvalidateVisual();
        e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        // Pan can be started by either the middle or the left button, so releasing either ends it.
        if (_deplasare && (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Left))
        {
            _deplasare = false;
            ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
            e.Handled = true;
            return;
        }
        if (_tragContur is not null && e.ChangedButton == MouseButton.Left)
        {
            _cursor = e.GetPosition(this);
            ConfirmaTragere();
            e.Handled = true;
        }
    }

    // ── Zoom & taste ────────────────────────────────────────────────────────

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        // Zoom spre poziția cursorului: punctul sub cursor rămâne pe loc.
        Point loc = e.GetPosition(this);
        PunctPlan sub = DinEcran(loc);
        // Each wheel notch of 120 scales by 1.15 and is clamped to [1e-4, 1e5]. Example: one notch
        // up from scale 2 gives 2.3.
        _scara = Math.Clamp(_scara * Math.Pow(1.15, e.Delta / 120.0), 1e-4, 1e5);
        PunctPlan dupa = DinEcran(loc);
        // Moving the centre by the drift keeps the plan point under the cursor fixed on screen, so
        // the zoom is centred on the cursor.
        _cx += sub.X - dupa.X;
        _cy += sub.Y - dupa.Y;
        // The drag delta comes from screen distances through the snap radius, so it has to be
        // recomputed after the scale changes.
        if (_tragContur is not null) ActualizeazaTragere();
        InvalidateVisual();
        e.Handled = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape && (_tragContur is not null || _insContur is not null))
        {
            if (_insContur is not null) InsertieConfirma(true); else TragereCancel();
            e.Handled = true;
        }
        else if (e.Key == Key.Delete && _punctSub is ({ } c, var i) && c.PoateSterge)
        {
            c.StergePunct(i);
            e.Handled = true;
        }
        else if ((e.Key == Key.LeftShift || e.Key == Key.RightShift
               || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
        {
            // Pressing Shift or Ctrl changes the axis lock or snapping, so the drag is
            // re-evaluated without waiting for the mouse to move.
            if (_tragContur is not null) { ActualizeazaTragere(); InvalidateVisual(); }
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        if (_tragContur is not null) { ActualizeazaTragere(); InvalidateVisual(); }
    }

    // ── Deplasarea vederii ──────────────────────────────────────────────────

    private void DeplasareStart()
    {
        _deplasare = true;
        _deplasareStart = _cursor;
        _deplasareCx = _cx;
        _deplasareCy = _cy;
        Cursor = Cursors.ScrollAll;
        CaptureMouse();
    }

    private void TragereCancel()
    {
        _tragContur = null;
        _insContur = null;
        _lipit = null;
        if (IsMouseCaptured) ReleaseMouseCapture();
        InvalidateVisual();
    }

    // ── Pornire interacțiunii ───────────────────────────────────────────────

    /// <summary>Apucă muchia de sub cursor; întoarce false dacă acolo nu e nicio muchie.</summary>
    internal bool PornesteTragere(Point loc)
    {
        _cursor = loc;
        ActualizeazaSubPunct(loc);
        // Reads the edge state just set by ActualizeazaSubPunct. If the cursor is on a point,
        // _muchieSub is null and no drag starts.
        if (_muchieSub is not ({ } c, var muchie)) return false;
        _ales = c;
        _tragContur = c;
        _tragMuchie = muchie;
        // Stored in plan units, so the delta stays correct when the view zooms during the drag.
        _tragStart = DinEcran(loc);
        _tragDelta = (0, 0);
        _lipit = null;
        CaptureMouse();
        return true;
    }

    /// <summary>Mută tragerea în curs la <paramref name="loc"/>, cu modificatorii dați în locul celor ai tastaturii.</summary>
    internal void SimuleazaTragere(Point loc, ModifierKeys mods)
    {
        _cursor = loc;
        ActualizeazaTragere(mods);
        InvalidateVisual();
    }

    /// <summary>Termină tragerea și aplică mutarea.</summary>
    internal void ConfirmaTragere()
    {
        if (_tragContur is not { } c) return;
        int m = _tragMuchie;
        var (dx, dy) = _tragDelta;
        _tragContur = null;
        _lipit = null;
        if (IsMouseCaptured) ReleaseMouseCapture();
        // A movement below half a screen pixel on both axes is treated as a plain click and does
        // not change the contour.
        if (Math.Abs(dx) * _scara >= 0.5 || Math.Abs(dy) * _scara >= 0.5) c.MutaMuchia(m, dx, dy);
        ActualizeazaSubPunct(_cursor);
        InvalidateVisual();
    }

    /// <summary>Poziția unui punct al planului în coordonate de ecran.</summary>
    internal Point PuncteazaEcran(PunctPlan d) => LaEcran(d);

    // ── Tragerea cu constrângeri: lipire + axă ──────────────────────────────

    /// <summary>Recalculează delta-ul de tragere: cu Shift mutarea se face doar pe normala muchiei,
    /// apoi capetele mutate „se lipesc" de cel mai apropiat punct al planului aflat într-o rază de
    /// pixeli (Ctrl oprește lipirea).</summary>
    private void ActualizeazaTragere() => ActualizeazaTragere(Keyboard.Modifiers);

    /// <summary>Recalculează delta-ul de tragere; atunci când <paramref name="mods"/> nu reflectă
    /// starea globală a tastaturii (mutare programată din simulare).</summary>
    private void ActualizeazaTragere(ModifierKeys mods)
    {
        if (_tragContur is null) return;
        var pCursor = DinEcran(_cursor);
        double dx = pCursor.X - _tragStart.X;
        double dy = pCursor.Y - _tragStart.Y;

        var (a, b) = _tragContur.Muchie(_tragMuchie);

        // Axa: cu Shift, delta se proiectează pe normala muchiei apucate.
        if (mods.HasFlag(ModifierKeys.Shift))
        {
            double ex = b.X - a.X, ey = b.Y - a.Y;
            double dl = Math.Sqrt(ex * ex + ey * ey);
            if (dl > 1e-9)
            {
                // Unit normal, the edge direction rotated 90°. Example: edge (0,0)→(3,4) gives
                // normal (−0.8, 0.6), and a delta of (1, 1) projects to −0.2, giving (0.16,
                // −0.12).
                double ux = -ey / dl, uy = ex / dl; // normala pe muchie
                double proj = dx * ux + dy * uy;
                dx = proj * ux;
                dy = proj * uy;
            }
        }

        _lipit = null;
        if (!mods.HasFlag(ModifierKeys.Control) && _plan is not null)
        {
            int nN = _tragContur.Puncte.Count;
            // These indices are the endpoints of the dragged edge. Excluding them keeps the edge
            // from snapping to its own original corners.
            int i0 = _tragMuchie, i1 = (_tragMuchie + 1) % nN;
            // The best distance is shared by both endpoints, so only the single closest match over
            // both candidates is applied as one extra shift to the whole edge.
            double baseD = RazaLipire;
            (double Lx, double Ly)? cel = null;
            PunctPlan? celLipit = null;

            // Cele două capete ale muchiei mutate caută cel mai apropiat punct al planului.
            foreach (var cand in new PunctPlan[] { a + (dx, dy), b + (dx, dy) })
            {
                var pCand = LaEcran(cand);
                foreach (var vec in _plan.Contururi)
                {
                    for (int i = 0; i < vec.Puncte.Count; i++)
                    {
                        if (ReferenceEquals(vec, _tragContur) && (i == i0 || i == i1)) continue; // propriul contur
                        var pVecPct = vec.Puncte[i];
                        double d = (LaEcran(pVecPct) - pCand).Length;
                        if (d < baseD)
                        {
                            baseD = d;
                            // The correction is the plan-unit offset that carries that endpoint
                            // exactly onto the neighbour point. The other endpoint moves by the
                            // same amount.
                            cel = (pVecPct.X - cand.X, pVecPct.Y - cand.Y);
                            celLipit = pVecPct;
                        }
                    }
                }
            }

            if (cel is { } adj)
            {
                dx += adj.Lx;
                dy += adj.Ly;
                _lipit = celLipit;
            }
        }

        _tragDelta = (dx, dy);
    }

    // ── Meniu contextual ────────────────────────────────────────────────────

    private void MenuContext()
    {
        ActualizeazaSubPunct(_cursor);
        var menu = new ContextMenu
        {
            Background = TryFindResource("DB.Chrome.Background") as Brush,
            Foreground = TryFindResource("DB.Chrome.Text") as Brush,
            BorderBrush = TryFindResource("DB.Chrome.Line") as Brush
        };

        if (_punctSub is ({ } c, var i))
        {
            var sterge = new MenuItem
            {
                Header = $"Șterge punctul {ConturVM.Eticheta(i)} — {c.Entitate.Titlu}",
                IsEnabled = c.PoateSterge,
                ToolTip = c.PoateSterge ? null : "Un contur are cel puțin 3 puncte; „Adaugă punct” face restul."
            };
            ToolTipService.SetShowOnDisabled(sterge, true);
            sterge.Click += (_, _) => c.StergePunct(i);
            menu.Items.Add(sterge);
        }
        else if (_muchieSub is ({ } cm, var im))
        {
            var (a, b) = cm.Muchie(im);
            // Punctul propus: piciorul perpendicularei din cursor pe muchie.
            DistantaSegment(_cursor, LaEcran(a), LaEcran(b), out double t);
            var peMuchie = new PunctPlan(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
            var insereaza = new MenuItem
            {
                Header = $"Adaugă punct {ConturVM.Eticheta(im)}→{ConturVM.Eticheta((im + 1) % cm.Puncte.Count)} pe muchie — {cm.Entitate.Titlu}"
            };
            insereaza.Click += (_, _) => InserieStart(cm, im, peMuchie);
            menu.Items.Add(insereaza);
        }

        var contur = ConturSub(_cursor);
        // Skipped when a point is hovered, so the point menu does not also offer navigation.
        if (contur is not null && _punctSub is null)
        {
            if (menu.Items.Count > 0) menu.Items.Add(new Separator());
            var navig = new MenuItem { Header = "Către fișă — " + contur.Entitate.Titlu };
            navig.Click += (_, _) => CerereNavigare?.Invoke(contur.Entitate);
            menu.Items.Add(navig);
        }

        if (menu.Items.Count > 0) menu.Items.Add(new Separator());
        var incadreaza = new MenuItem { Header = "Încadrează tot planul" };
        incadreaza.Click += (_, _) => Incadreaza();
        menu.Items.Add(incadreaza);

        menu.PlacementTarget = this;
        menu.IsOpen = true;
    }

    // ── Inserare punct pe muchie ─────────────────────────────────────────────

    private void InserieStart(ConturVM c, int muchie, PunctPlan peMuchie)
    {
        _ales = c;
        _insContur = c;
        _insMuchie = muchie;
        // Both start on the edge. The cursor position then diverges on mouse move, and
        // InsertieConfirma chooses between them.
        _insPeMuchie = _insPozitie = peMuchie;
        Focus();
        InvalidateVisual();
    }

    private void InsertieConfirma(bool peMuchie)
    {
        if (_insContur is not { } c) return;
        _insContur = null;
        var loc = peMuchie ? _insPeMuchie : _insPozitie;
        // The new point goes after index _insMuchie, matching the preview drawn by
        // lista.Insert(_insMuchie + 1, …) in OnRender.
        c.InsereazaPunct(_insMuchie, loc);
        ActualizeazaSubPunct(_cursor);
        InvalidateVisual();
    }

    // ── Desen ───────────────────────────────────────────────────────────────

    private static readonly CultureInfo Ro = CultureInfo.GetCultureInfo("ro-RO");

    protected override void OnRender(DrawingContext dc)
    {
        var fundal = Brush("DB.Targa.ColumnBackground", Color.FromRgb(30, 30, 30));
        dc.DrawRectangle(fundal, null, new Rect(0, 0, ActualWidth, ActualHeight));
        if (_plan is null) return;
        // Frames lazily once the control has a size. Incadreaza is a no-op until then.
        if (!_incadrat) Incadreaza(); // vederea e nevalidă cât timp controlul nu e măsurat — acum e

        var culEse = Culoare("DB.Marcaj.Dream", Color.FromRgb(79, 193, 255));
        var culStrainul = Culoare("DB.Marcaj.Matasarit", Color.FromRgb(229, 160, 60));
        var textCh = Brush("DB.Chrome.Text", Colors.Gainsboro);
        var samsara = Brush("DB.Chrome.TextSecondary", Colors.Gray);
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        foreach (var c in _plan.Contururi)
        {
            bool ese = c.Entitate is TerenVM;
            var col = ese ? culEse : culStrainul;
            // Pe durata tragerii sau a inserției se desenează forma nouă; conturul vechi rămâne
            // dedesubt, întrerupt.
            IReadOnlyList<PunctPlan> pct = ReferenceEquals(c, _tragContur) ? _tragContur.CuMuchiaMutata(_tragMuchie, _tragDelta.Item1, _tragDelta.Item2) : c.Puncte;
            if (ReferenceEquals(c, _insContur))
            {
                var lista = pct.ToList();
                // Inserts into a copy, so the contour itself changes only on confirmation.
                lista.Insert(_insMuchie + 1, _insPozitie);
                pct = lista;
            }
            if (pct.Count is 0) continue;

            if (ReferenceEquals(c, _tragContur) || ReferenceEquals(c, _insContur))
            {
                // The unchanged shape is drawn dashed underneath so the user can compare old and
                // new while editing.
                dc.DrawGeometry(null, Plin(Color.FromArgb(150, col.R, col.G, col.B), 1, true), Geometrie(c.Puncte));
            }

            bool sel = ReferenceEquals(c, _ales);
            dc.DrawGeometry(
                new SolidColorBrush(Color.FromArgb(ese ? (byte)28 : (byte)55, col.R, col.G, col.B)),
                Plin(col, sel ? 2 : 1.4),
                Geometrie(pct));
            // Muchia trasă sau cea de sub cursor: îngroșată, cu lungimea ei.
            int? mu = ReferenceEquals(c, _tragContur) ? _tragMuchie
                    : ReferenceEquals(_muchieSub?.contur, c) && _tragContur is null && _insContur is null ? _muchieSub!.Value.index
                    : null;
            // The index check guards a contour whose point count changed while hover state still
            // pointed at an old edge.
            if (mu is { } m && m < pct.Count)
            {
                var (ma, mb) = (pct[m], pct[(m + 1) % pct.Count]);
                dc.DrawLine(Plin(col, 4), LaEcran(ma), LaEcran(mb));
                DeseneazaText(dc, ConturVM.Lungime(ma, mb).ToString("0.0", Ro) + " m", Mijloc(LaEcran(ma), LaEcran(mb)) + new Vector(6, -18), textCh, dpi, 11, fundal);
            }

            for (int i = 0; i < pct.Count; i++)
            {
                var p = LaEcran(pct[i]);
                // The hover highlight is suppressed while dragging or inserting, since the hover
                // state is stale then.
                bool prins = _punctSub is ({ } cp, var ip) && ReferenceEquals(cp, c) && ip == i && _tragContur is null && _insContur is null;
                double r = prins ? 4.5 : 3;
                dc.DrawRectangle(prins ? Brushes.White : new SolidColorBrush(col), null, new Rect(p.X - r, p.Y - r, 2 * r, 2 * r));
                if (sel) DeseneazaText(dc, ConturVM.Eticheta(i), p + new Vector(5, -16), samsara, dpi, 10, null);
            }

            // Eticheta conturului, în centrul lui: denumirea și suprafața (inclusiv în timpul tragerii).
            var centruPct = new PunctPlan(pct.Average(d => d.X), pct.Average(d => d.Y));
            var eticheta = ese ? "" : c.Entitate.Titlu;
            int suprafata = ConturVM.SuprafataDin(pct);
            string text = ese ? $"E = {suprafata} mp" : $"{eticheta}  ·  {suprafata} mp";
            DeseneazaText(dc, text, LaEcran(centruPct), textCh, dpi, 11.5, null, true);
        }

        // Punctul lipit (sublinie vizuală discretă).
        if (_lipit is { } np)
        {
            var pNP = LaEcran(np);
            dc.DrawEllipse(null, Plin(Colors.White, 1.5), pNP, 7, 7);
        }

        // Punctul de inserție.
        if (_insContur is not null)
        {
            var pN = LaEcran(_insPozitie);
            dc.DrawEllipse(Brushes.White, null, pN, 4, 4);
        }

        DeseneazaMarginea(dc, textCh, samsara, fundal, dpi);
    }

    /// <summary>Bara de scară și mesajul interacțiunii în curs (tragere / inserție / coordonatele cursorului).</summary>
    private void DeseneazaMarginea(DrawingContext dc, Brush text, Brush samsara, Brush fundal, double dpi)
    {
        // Bara de scară „liniuță + cifră", plasată stânga-jos.
        double barLen = RotujaScara(100d / _scara);
        double barPx = barLen * _scara;
        var bsO = new Point(14, ActualHeight - 18);
        var barPen = new Pen(samsara, 1.5);
        dc.DrawLine(barPen, bsO, bsO + new Vector(barPx, 0));
        dc.DrawLine(barPen, bsO, bsO + new Vector(0, -5));
        dc.DrawLine(barPen, bsO + new Vector(barPx, 0), bsO + new Vector(barPx, -5));
        DeseneazaText(dc, barLen.ToString("0.0", Ro) + " m", bsO + new Vector(barPx + 6, -10), samsara, dpi, 10.5, null);

        // Mesaj riglă (interacțiune în curs).
        string? mesaj = null;
        if (_tragContur is not null)
        {
            double dist = Math.Sqrt(_tragDelta.Item1 * _tragDelta.Item1 + _tragDelta.Item2 * _tragDelta.Item2);
            int supr = _tragContur.Suprafata;
            int supN = ConturVM.SuprafataDin(_tragContur.CuMuchiaMutata(_tragMuchie, _tragDelta.Item1, _tragDelta.Item2));
            mesaj = $"{_tragContur.Entitate.Titlu}  ·  Δ = {dist.ToString("0.0", Ro)} m  ·  {supr} mp → {supN} mp"
                  + (_lipit is not null ? "  ·  lipire" : "") + "  ·  apasă pentru a fixa";
        }
        else if (_insContur is not null)
        {
            mesaj = "Click — punct pe muchie  ·  apasă pentru a plasa punctul în cursor";
        }
        else if (_cursorInauntru)
        {
            var p = DinEcran(_cursor);
            mesaj = "X=" + p.X.ToString("0.0", Ro) + "  Y=" + p.Y.ToString("0.0", Ro);
        }
        if (mesaj is not null) DeseneazaText(dc, mesaj, new Point(barPx + 90, ActualHeight - 28), text, dpi, 11, fundal);
    }

    /// <summary>Rotunjire la o valoare „rotundă" (1-2-5 × 10ⁿ) pentru scala vizuală. Protejată
    /// pentru a preveni excepții în diverse inițializări.</summary>
    private static double RotujaScara(double valoare)
    {
        if (valoare <= 0 || double.IsNaN(valoare) || double.IsInfinity(valoare)) return 1;
        double magn = Math.Pow(10, Math.Floor(Math.Log10(valoare)));
        double norm = valoare / magn;
        // Thresholds sit between the steps. Example: 0.00042 → magnitude 0.0001 and norm 4.2,
        // giving 5 × 0.0001.
        double rot = norm < 1.5 ? 1 : norm < 3.5 ? 2 : norm < 7.5 ? 5 : 10;
        return rot * magn;
    }

    private StreamGeometry Geometrie(IReadOnlyList<PunctPlan> d)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            // Assumes at least one point. OnRender skips empty lists before calling.
            ctx.BeginFigure(LaEcran(d[0]), isFilled: true, isClosed: true);
            for (int i = 1; i < d.Count; i++) ctx.LineTo(LaEcran(d[i]), true, false);
        }
        g.Freeze();
        return g;
    }

    private static Point Mijloc(Point a, Point b)
        => new((a.X + b.X) / 2, (a.Y + b.Y) / 2);

    private static Pen Plin(Color col, double grosime, bool intrerupt = false)
    {
        var pen = new Pen(new SolidColorBrush(col), grosime) { LineJoin = PenLineJoin.Round };
        if (intrerupt) pen.DashStyle = DashStyles.Dash;
        return pen;
    }

    private void DeseneazaText(DrawingContext dc, string text, Point loc, Brush brush, double dpi, double marime, Brush? fundal, bool centrat = false)
    {
        var ft = new FormattedText(text, Ro, FlowDirection.LeftToRight, new Typeface("Segoe UI"), marime, brush, dpi);
        if (centrat) loc -= new Vector(ft.Width / 2, ft.Height / 2);
        if (fundal is not null)
            dc.DrawRoundedRectangle(fundal, null, new Rect(loc.X - 4, loc.Y - 2, ft.Width + 8, ft.Height + 4), 3, 3);
        dc.DrawText(ft, loc);
    }

    /// <summary>Culoarea semantică de chrome, cu rezervă dacă resursa lipsește.</summary>
    private Brush Brush(string cheie, Color rezerva)
        => TryFindResource(cheie) as Brush ?? new SolidColorBrush(rezerva);

    private Color Culoare(string cheie, Color rezerva)
        => TryFindResource(cheie) is SolidColorBrush b ? b.Color : rezerva;
}
