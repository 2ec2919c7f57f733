using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace VelviLin.Content;
/// <summary>
/// ScrollViewer pentru bara de instrumente cu prea multe butoane:
/// derulare orizontala cu roata mouse-ului si deplasare lina animata pe pagini, plus masca
/// alfa (<see cref="UIElement.OpacityMask"/>) care estompeaza marginile dupa care mai exista
/// continut ascuns (CanScrollLeft/CanScrollRight arata daca exista continut ascuns la marginea respectiva).
/// </summary>
public class ToolbarScrollViewer : ScrollViewer
{
    private static readonly Duration DurataDerulare = new(TimeSpan.FromMilliseconds(220));

    // Offsetul animat; la fiecare schimbare se deruleaza ScrollViewer-ul la valoarea noua
    private static readonly DependencyProperty OffsetAnimatProperty =
        DependencyProperty.Register(nameof(OffsetAnimatProperty), typeof(double), typeof(ToolbarScrollViewer),
            new PropertyMetadata(0d, (d, e) => ((ToolbarScrollViewer)d).ScrollToHorizontalOffset((double)e.NewValue)));

    private static readonly DependencyPropertyKey CanScrollLeftKey =
        DependencyProperty.RegisterReadOnly(nameof(CanScrollLeft), typeof(bool), typeof(ToolbarScrollViewer), new PropertyMetadata(false));

    private static readonly DependencyPropertyKey CanScrollRightKey =
        DependencyProperty.RegisterReadOnly(nameof(CanScrollRight), typeof(bool), typeof(ToolbarScrollViewer), new PropertyMetadata(false));

    public static readonly DependencyProperty CanScrollLeftProperty = CanScrollLeftKey.DependencyProperty;
    public static readonly DependencyProperty CanScrollRightProperty = CanScrollRightKey.DependencyProperty;

    private readonly LinearGradientBrush _masca;

    /// <summary>Lățimea zonei de estompare la margini (px), ~30px arată bine pentru un toolbar mic.</summary>
    public double FadeWidth { get; set; } = 32;

    public bool CanScrollLeft => (bool)GetValue(CanScrollLeftProperty);

    public bool CanScrollRight => (bool)GetValue(CanScrollRightProperty);

    public ToolbarScrollViewer()
    {
        // 4 opriri: marginea stanga, inceputul zonei opace, sfarsitul zonei opace, marginea dreapta
        _masca = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0.5),
            EndPoint = new Point(1, 0.5),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(Colors.White, 0),
                new GradientStop(Colors.White, 0.02),
                new GradientStop(Colors.White, 0.98),
                new GradientStop(Colors.White, 1),
            }
        };
    }

    /// <summary>Derulare cu animatie spre stanga/dreapta cu un pas (ex. pentru butoanele din marginile toolbar-ului).</summary>
    public void ScrollByPage(int directie)
    {
        if (ScrollableWidth <= 0)
        {
            return;
        }

        // A page is the viewport minus 48 px, so some items stay visible across the step, with at
        // least 120 px; e.g. a 400 px viewport steps 352 px.
        double pas = Math.Max(120, ViewportWidth - 48);
        double destinatie = Math.Clamp(HorizontalOffset + (directie * pas), 0, ScrollableWidth);
        // Skips starting an animation when already at the target edge.
        if (Math.Abs(destinatie - HorizontalOffset) < 0.5)
        {
            return;
        }

        // se animeaza proprietatea proprie OffsetAnimat, care la fiecare pas apeleaza ScrollToHorizontalOffset
        BeginAnimation(OffsetAnimatProperty, null);
        // Pins the animated property to the current offset before the animation starts, so it
        // begins from where the view actually is even if the wheel moved it since the last
        // animation.
        SetValue(OffsetAnimatProperty, HorizontalOffset);
        BeginAnimation(OffsetAnimatProperty, new DoubleAnimation(HorizontalOffset, destinatie, DurataDerulare)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        });
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        if (ScrollableWidth <= 0)
        {
            base.OnMouseWheel(e);
            return;
        }

        // Stops any page animation still running, otherwise it would keep calling
        // ScrollToHorizontalOffset and override the wheel movement.
        BeginAnimation(OffsetAnimatProperty, null);
        // A positive Delta (wheel away from the user) scrolls left; one notch of 120 moves the
        // view 120 px, and the offset is clamped by ScrollViewer.
        ScrollToHorizontalOffset(HorizontalOffset - e.Delta);
        e.Handled = true;
    }

    protected override void OnScrollChanged(ScrollChangedEventArgs e)
    {
        base.OnScrollChanged(e);
        ActualizeazaStare();
    }

    private void ActualizeazaStare()
    {
        // The 0.5 px tolerance absorbs fractional layout offsets so the edges do not flicker
        // between states.
        bool stanga = HorizontalOffset > 0.5;
        bool dreapta = HorizontalOffset < ScrollableWidth - 0.5;
        SetValue(CanScrollLeftKey, stanga);
        SetValue(CanScrollRightKey, dreapta);

        // fara continut ascuns la niciuna din margini nu e nevoie de masca
        if (!stanga && !dreapta)
        {
            OpacityMask = null;
            return;
        }

        double latime = ActualWidth;
        // Before the first layout ActualWidth is 0, and dividing by it would give an infinite
        // fraction, so the mask is left unchanged.
        if (latime < 1)
        {
            return;
        }

        // The fade is capped at 40% per side so the two ramps never cross; e.g. 32 px on an 800 px
        // width gives 0.04, while on 60 px it stays at 0.4.
        double fractie = Math.Min(FadeWidth / latime, 0.4);
        _masca.GradientStops[0].Color = stanga ? Colors.Transparent : Colors.White;
        _masca.GradientStops[1].Offset = fractie;
        _masca.GradientStops[2].Offset = 1 - fractie;
        _masca.GradientStops[3].Color = dreapta ? Colors.Transparent : Colors.White;
        OpacityMask = _masca;
    }
}
