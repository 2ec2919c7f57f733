using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace VelviLin.Core.DxfEditor;

/// <summary>
/// Manerul de rotire pentru texte (TEXT și MTEXT): geometria pe ecran, testul de
/// atingere și calculul rotației noi din mișcarea cursorului.
///
/// Manerul e plasat la capătul drept al textului, la jumătatea înălțimii, și se
/// rotește împreună cu textul în jurul punctului de inserție.
/// </summary>
public static class ManerRotireText
{
    public const double Departare = 5; // px ecran
    public const double RazaMin = 5;   // px ecran
    public const double RazaMax = 9;   // px ecran
    public const double Toleranta = 4; // px ecran

    /// <summary>Pasul, în grade, când rotirea se face în pași.</summary>
    public const double PasShift = 15;
    /// <summary>
    /// In free rotation, the angle is rounded to tenths of a degree.
    /// </summary>
    public const double PasLiber = 0.1;

    // Măsurare FormattedText arbitrară; măsurătorile sunt scalate la ecran cu zoom.
    private const double MarimeMasurare = 100.0;
    private static readonly Typeface Consolas = new(AppConstants.FontConsolas);
    /// <summary>
    /// The key is the text content only. The font is fixed, and the size is scaled out at measuring
    /// time.
    /// </summary>
    private static readonly Dictionary<string, (double W, double H)> Masuri = new();

    /// <summary>True dacă entitatea e text (DTEXT sau MTEXT) cu Rotation editabil.</summary>
    public static bool AreManer(netDxf.Entities.EntityObject entitate)
        => entitate is netDxf.Entities.Text or netDxf.Entities.MText;

    /// <summary>Rotația entității în grade, convenția DXF (unghi pozitiv = antiorar).</summary>
    public static double Rotatie(netDxf.Entities.EntityObject entitate) => entitate switch
    {
        netDxf.Entities.Text t => t.Rotation,
        netDxf.Entities.MText m => m.Rotation,
        _ => 0,
    };

    /// <summary>Scrie rotația în entitate.</summary>
    public static void SeteazaRotatie(netDxf.Entities.EntityObject entitate, double grade)
    {
        switch (entitate)
        {
            case netDxf.Entities.Text t:
                t.Rotation = grade;
                break;
            case netDxf.Entities.MText m:
                m.Rotation = grade;
                break;
        }
    }

    /// <summary>Varianta care ia zoom-ul și transformarea în ecran din modelul editorului.</summary>
    public static Geometrie? Calculeaza(netDxf.Entities.EntityObject entitate, DxfEditorViewModel vm)
        => Calculeaza(entitate, vm.ZoomLevel, (x, y) => vm.DxfToScreen(x, y));

    /// <summary>
    /// Geometria manerului în coordonate de ecran; null dacă nu e text sau e prea
    /// mic de văzut (sub 1 px).
    /// </summary>
    public static Geometrie? Calculeaza(netDxf.Entities.EntityObject entitate,
        double zoom, Func<double, double, Point> dxfToScreen)
    {
        string continut;
        double inaltime, x, y, rotatie;
        switch (entitate)
        {
            case netDxf.Entities.Text t:
                continut = t.Value ?? "";
                inaltime = t.Height;
                x = t.Position.X;
                y = t.Position.Y;
                rotatie = t.Rotation;
                break;
            case netDxf.Entities.MText m:
                // `\P` apare ca spațiu, ca la redare.
                continut = DxfCanvasRenderer.BaraLaSpatiu(m.Value ?? "");
                inaltime = m.Height;
                x = m.Position.X;
                y = m.Position.Y;
                rotatie = m.Rotation;
                break;
            default:
                return null;
        }

        // Below this zoom the handle is skipped even before the text height is checked.
        if (zoom < 0.002) return null; // zoom prea mic
        double inaltimeEcran = inaltime * zoom;
        // Skips texts shorter than one screen pixel, and also infinite or NaN heights that would
        // poison the measurements below.
        if (inaltimeEcran < 1.0 || !double.IsFinite(inaltimeEcran)) return null;

        var (mW, mH) = MasurareText(continut);
        double lat = mW * inaltimeEcran;
        double inalt = mH * inaltimeEcran;
        // The radius follows 40% of the on-screen text height, kept between 5 and 9 px. For
        // example, 10 px gives 4, which becomes 5; 30 px gives 12, which becomes 9.
        double raza = Math.Clamp(inalt * 0.4, RazaMin, RazaMax);

        var pivot = dxfToScreen(x, y);

        // Capătul drept al textului, la Departare px spre dreapta, la jumătatea
        // înălțimii textului; apoi rotit împreună cu textul în jurul pivotului.
        var centruNerotit = new Point(pivot.X + lat + Departare, pivot.Y - inalt / 2);

        // Both the unrotated and the rotated centre are kept. Only Centru is used for hit testing.
        return new Geometrie(pivot, centruNerotit, Roteste(centruNerotit, pivot, rotatie), raza, rotatie);
    }

    /// <summary>
    /// Rotește punctul în jurul pivotului cu rotația textului; unghiul e negat
    /// pentru că ecranul are Y în jos.
    /// </summary>
    public static Point Roteste(Point punct, Point pivot, double rotatieGrade)
    {
        var matrice = Matrix.Identity;
        matrice.RotateAt(-rotatieGrade, pivot.X, pivot.Y);
        return matrice.Transform(punct);
    }

    public static bool Atinge(Geometrie g, Point cursor)
    {
        // A hit counts within the radius plus Toleranta, so a 5 px handle accepts clicks up to 9
        // px away.
        double dx = cursor.X - g.Centru.X, dy = cursor.Y - g.Centru.Y;
        double raza = g.Raza + Toleranta;
        return dx * dx + dy * dy <= raza * raza;
    }

    /// <summary>
    /// Unghiul cursorului față de pivot în convenția DXF (grade, CCW dintre +X) —
    /// ecranul are Y în jos, de aici negarea.
    /// </summary>
    public static double UnghiCursor(Point pivot, Point cursor)
        => Math.Atan2(pivot.Y - cursor.Y, cursor.X - pivot.X) * 180.0 / Math.PI;

    /// <summary>
    /// Rotația nouă: rotația de plecare plus deplasarea unghiulară a cursorului,
    /// rotunjită la pasul ales (PasShift în pași, altfel PasLiber) și normalizată în [0, 360).
    /// </summary>
    public static double RotatieNoua(double rotatieStart, double unghiStart, double unghiAcum, bool inPasi)
    {
        double delta = unghiAcum - unghiStart;
        double pas = inPasi ? PasShift : PasLiber;
        double bruta = rotatieStart + delta;
        // Math.Round sends midpoints to the even step. With a step of 15, 37.5 gives 2.5, which
        // rounds to 2, giving 30.
        double cuantizata = Math.Round(bruta / pas) * pas;
        // Normalizing here also absorbs the 360 jump coming from Atan2.
        return NumarDxf.NormalizeazaUnghi(cuantizata);
    }

    private static (double W, double H) MasurareText(string continut)
    {
        // The cache is static and shared, so reads and writes are done under the lock.
        lock (Masuri)
        {
            if (Masuri.TryGetValue(continut, out var deja)) return deja;
            // Limită simplă a cache-ului.
            if (Masuri.Count > 4096) Masuri.Clear();

            var ft = new FormattedText(continut, System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, Consolas, MarimeMasurare, Brushes.White, 1.0);
            // The sizes are divided by the measuring size, so they are per unit of height.
            // Multiplying by the on-screen height then gives pixels.
            var rezultat = (ft.Width / MarimeMasurare, ft.Height / MarimeMasurare);
            Masuri[continut] = rezultat;
            return rezultat;
        }
    }

    public readonly record struct Geometrie(Point Pivot, Point CentruNerotit, Point Centru,
        double Raza, double RotatieGrade);
}
