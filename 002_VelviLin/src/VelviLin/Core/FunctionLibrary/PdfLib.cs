/*
 * Static helpers for drawing PDF table cells with PdfSharp. The static constructor installs a
 * CustomFontResolver only when no resolver is set, and asks for Windows fonts under Windows; it
 * swallows any exception from either setting. TokenizeForWrap splits words on spaces and after
 * hyphens, and WrapText builds lines by measuring each candidate. MeasureWrappedHeight and
 * DrawCellText both split on '\n' and wrap each line the same way, so a computed row height
 * matches the text that is drawn.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace VelviLin.Core.FunctionLibrary;

/// <summary>
/// Utilitar comun pentru PDF-uri: inregistreaza o singura data resolver-ul de fonturi,
/// furnizeaza fonturile pentru tabele si deseneaza celule de tabel cu text incadrat.
/// </summary>
public static class PdfLib
{
    public const double CellPadding = 2;
    public const double RowHeight = 14;

    /// <summary>
    /// A static constructor runs once, before the first access to any member of PdfLib, so the
    /// resolver is in place before any font in this class is built.
    /// </summary>
    static PdfLib()
    {
        try
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new CustomFontResolver();
            }
        }
        catch
        {
            // deja inregistrat - fara efect
        }

        try
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
        catch
        {
            // deja setat in alt punct - fara efect
        }
    }

    /// <summary>
    /// The body is empty; calling it only makes sure the static constructor has run before callers
    /// create XFont objects themselves.
    /// </summary>
    public static void EnsureFonts() { }

    public static XFont GetCellFont()
        => new XFont("Tahoma", 6, XFontStyleEx.Regular);

    public static XFont GetHeaderFont()
        => new XFont("Tahoma", 6, XFontStyleEx.Bold);

    public static XFont GetInfoFont()
        => new XFont("Tahoma", 8, XFontStyleEx.Regular);

    /// <summary>
    /// Splits after every hyphen that is not the last character, and the hyphen stays on the left
    /// piece: "a-b-c" gives "a-", "b-", "c", while "ab-" stays whole.
    /// </summary>
    private static List<string> BreakLongWord(string word)
    {
        var result = new List<string>();
        int start = 0;

        for (int i = 0; i < word.Length; i++)
        {
            if (word[i] == '-' && i < word.Length - 1)
            {
                result.Add(word.Substring(start, i - start + 1));
                start = i + 1;
            }
        }

        result.Add(word.Substring(start));
        return result;
    }

    private static List<(string Part, bool IsNewWord)> TokenizeForWrap(string text)
    {
        var result = new List<(string, bool)>();
        // Repeated spaces produce empty entries, and these are skipped.
        string[] words = text.Split(' ');
        for (int w = 0; w < words.Length; w++)
        {
            string word = words[w];
            if (string.IsNullOrEmpty(word))
            {
                continue;
            }

            var pieces = BreakLongWord(word);
            for (int i = 0; i < pieces.Count; i++)
            {
                // Only the first piece of a word after the first is marked as new, so WrapText
                // adds a space there, while hyphen pieces of the same word are glued together
                // directly.
                bool isNew = (i == 0) && (w > 0);
                result.Add((pieces[i], isNew));
            }
        }

        return result;
    }

    /// <summary>
    /// Imparte textul pe randuri care incap in maxWidth; cuvintele cu cratima se pot rupe
    /// dupa cratima.
    /// </summary>
    public static IEnumerable<string> WrapText(XGraphics gfx, string text, XFont font, double maxWidth)
    {
        var tokens = TokenizeForWrap(text);
        var lines = new List<string>();
        var sb = new StringBuilder();

        foreach ((string part, bool isNewWord) in tokens)
        {
            // For example, "pre-" followed by "fix" gives "pre-fix", and "pre-fix" followed by a
            // new word "x" gives "pre-fix x".
            string candidate = (sb.Length > 0 && isNewWord) ? sb + " " + part : sb + part;
            if (gfx.MeasureString(candidate, font).Width <= maxWidth)
            {
                sb.Clear();
                sb.Append(candidate);
            }
            else
            {
                if (sb.Length > 0)
                {
                    lines.Add(sb.ToString());
                }

                // A token that is wider than maxWidth on its own still starts a line of its own
                // and is kept whole.
                sb.Clear();
                sb.Append(part);
            }
        }

        if (sb.Length > 0)
        {
            lines.Add(sb.ToString());
        }

        return lines;
    }

    public static double MeasureWrappedHeight(XGraphics gfx, string text, XFont font, double colWidth)
    {
        if (string.IsNullOrEmpty(text))
        {
            return RowHeight;
        }

        // The 4 equals 2 × CellPadding, which is the same width that DrawCellText wraps to, so
        // both produce the same line count.
        double cellMaxW = colWidth - 4;
        string[] lines = text.Split('\n');
        int totalLines = 0;
        foreach (string ln in lines)
        {
            string t = ln.Trim();
            if (string.IsNullOrEmpty(t))
            {
                // A blank line still takes up one line of height.
                totalLines++;
                continue;
            }

            totalLines += gfx.MeasureString(t, font).Width <= cellMaxW
                ? 1
                : WrapText(gfx, t, font, cellMaxW).Count();
        }

        // With a font height of 7, three lines give 3 × 7 + 4 = 25; one line gives 11, which is
        // raised to RowHeight 14.
        return Math.Max(totalLines * font.GetHeight() + 4, RowHeight);
    }

    public static void DrawCellText(XGraphics gfx, string text, XFont font, XRect cellRect,
        XStringFormat fmt, XBrush? brush = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        brush ??= XBrushes.Black;
        // Saving the state before clipping lets the Restore at the end remove the clip, so later
        // drawing is not confined to this cell.
        XGraphicsState graphicsState = gfx.Save();
        gfx.IntersectClip(cellRect);

        var cellTextRect = new XRect(
            cellRect.X + CellPadding,
            cellRect.Y,
            cellRect.Width - (CellPadding * 2),
            cellRect.Height);

        var allLines = new List<string>();
        foreach (string rawLine in text.Split('\n'))
        {
            string ln = rawLine.Trim();
            if (string.IsNullOrEmpty(ln))
            {
                // A single space keeps a blank line as a row of its own in the block.
                allLines.Add(" ");
                continue;
            }

            if (gfx.MeasureString(ln, font).Width <= cellTextRect.Width)
            {
                allLines.Add(ln);
            }
            else
            {
                allLines.AddRange(WrapText(gfx, ln, font, cellTextRect.Width));
            }
        }

        if (allLines.Count == 1)
        {
            // un singur rand: aliniat dupa fmt in interiorul celulei
            gfx.DrawString(allLines[0], font, brush, cellTextRect, fmt);
        }
        else
        {
            // mai multe randuri: blocul centrat vertical, fiecare rand cu alinierea
            // orizontala din fmt
            double fontH = font.GetHeight();
            double blockH = allLines.Count * fontH;
            // The 0.8 × fontH is added here and subtracted again in each rect, so each line's top
            // is centred top + k × fontH. For a cell 30 high with 2 lines of height 7, the block
            // is 14 high and starts 8 below the cell top.
            double blockY = cellRect.Y + ((cellRect.Height - blockH) / 2.0) + (fontH * 0.8);
            var fmtStart = new XStringFormat
            {
                Alignment = fmt.Alignment,
                LineAlignment = XLineAlignment.Near,
            };
            foreach (string jobLine in allLines)
            {
                gfx.DrawString(
                    jobLine,
                    font,
                    brush,
                    new XRect(cellTextRect.X, blockY - (fontH * 0.8), cellTextRect.Width, fontH),
                    fmtStart);
                blockY += fontH;
            }
        }

        gfx.Restore(graphicsState);
    }

    public static void DrawTableCell(XGraphics gfx, double x, double y, double w, double h,
        string text, XFont font, XPen pen, XStringFormat fmt)
    {
        var cellRect = new XRect(x, y, w, h);
        // The white fill covers anything underneath before the text is drawn.
        gfx.DrawRectangle(pen, XBrushes.White, cellRect);

        if (!string.IsNullOrEmpty(text))
        {
            DrawCellText(gfx, text, font, cellRect, fmt);
        }
    }

    public static void DrawThickString(XGraphics gfx, string text, XFont font, XBrush brush,
        XRect rect, XStringFormat fmt)
    {
        // The same string is drawn three times: shifted 0.2 left, 0.2 right and in place, which
        // makes the text look heavier.
        double[,] offs = { { -0.2, 0 }, { 0.2, 0 }, { 0, 0 } };
        for (int i = 0; i < offs.GetLength(0); i++)
        {
            gfx.DrawString(text, font, brush,
                new XRect(rect.X + offs[i, 0], rect.Y + offs[i, 1], rect.Width, rect.Height),
                fmt);
        }
    }
}
