/*
 * Converts between PDF page points and fractional page positions through an affine frame: an
 * origin plus two axis vectors. It also declares records for page text, links, bookmarks and
 * compression settings and results. DinFractie goes from fraction to point, and InFractie inverts
 * it.
 */
using System;
using System.Windows;

namespace VelviLin.Core.PdfEditor.Motor;

public readonly record struct GeometriePagina(Point P00, Vector Ex, Vector Ey)
{
    public Point DinFractie(double u, double v) => P00 + u * Ex + v * Ey;

    public Point InFractie(Point punctPdf)
    {
        Vector d = punctPdf - P00;
        double determinant = Ex.X * Ey.Y - Ex.Y * Ey.X;
        // Nearly parallel axes leave no inverse, so (0,0) is returned.
        if (Math.Abs(determinant) < 1e-12)
        {
            return default;
        }

        // Cramer's rule: with P00=(0,0), Ex=(100,0), Ey=(0,200), point (50,100) gives determinant
        // 20000 and fraction (0.5,0.5).
        return new Point(
            (d.X * Ey.Y - d.Y * Ey.X) / determinant,
            (Ex.X * d.Y - Ex.Y * d.X) / determinant);
    }

    public Rect InFractie(Rect dreptunghiPdf)
    {
        // All four corners are mapped because rotated axes can swap edges; the result is their
        // bounding box.
        Point p1 = InFractie(dreptunghiPdf.TopLeft);
        Point p2 = InFractie(dreptunghiPdf.TopRight);
        Point p3 = InFractie(dreptunghiPdf.BottomLeft);
        Point p4 = InFractie(dreptunghiPdf.BottomRight);
        double stanga = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
        double sus = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
        double dreapta = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
        double jos = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
        return new Rect(new Point(stanga, sus), new Point(dreapta, jos));
    }
}

public sealed record TextPagina(string Text, Rect[] Cutii)
{
    public static readonly TextPagina Gol = new(string.Empty, Array.Empty<Rect>());
}

public sealed record LinkPagina(Rect Dreptunghi, int? PaginaDestinatie, string? Adresa);

public sealed record SemnDeCarte(
    string Titlu,
    int? Pagina,
    System.Collections.Generic.IReadOnlyList<SemnDeCarte> Copii);

public sealed record OptiuniCompresie(int Dpi, int CalitateJpeg)
{
    public static readonly OptiuniCompresie Usoara = new(200, 85);
    public static readonly OptiuniCompresie Medie = new(150, 75);
    public static readonly OptiuniCompresie Puternica = new(100, 60);
}

public sealed record RezultatCompresie(
    int ImaginiRecomprimate,
    System.Collections.Generic.IReadOnlyList<int> PaginiPastrate);
