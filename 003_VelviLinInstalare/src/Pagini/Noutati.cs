/*
 * Turns release-notes markdown into a vertical stack of WPF text elements, one per non-blank line,
 * for the welcome page to show in a panel. It strips carriage returns, trims each line and sorts
 * it by its prefix. Second- and third-level headings become upper-cased captions, a first-level
 * heading becomes a larger title, and every other line becomes a grid row with an optional bullet.
 * Brushes are looked up by key in the application's resources, so Application.Current must exist
 * and define Accent, Text and TextSecundar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>
    /// Transformă un `notițe.md` într-un element WPF. Nu e un motor de markdown complet:
    /// înțelege titluri (`#`, `##`, `###`), puncte de listă (`-`, `*`) și rânduri simple.
    /// </summary>
    internal static class Noutati
    {
        /// `null` = nu sunt notițe: UI-ul rămâne fără buton.
        public static UIElement Construieste(string markdown)
        {
            // Null, empty or whitespace-only input returns null before any element is built.
            if (string.IsNullOrWhiteSpace(markdown)) return null;

            var coloana = new StackPanel();
            // Removing \r first lets \n and \r\n endings split the same way.
            foreach (var rand in markdown.Replace("\r", "").Split('\n'))
            {
                var r = rand.Trim();
                if (r.Length == 0) continue;

                // Deeper headings such as "#### x", and prefixes without the space such as "##x",
                // match none of these checks and fall through to plain text.
                if (r.StartsWith("### ") || r.StartsWith("## "))
                {
                    // The title is everything after the first space, so "### Fixes" is shown as
                    // FIXES.
                    var titlu = r.Substring(r.IndexOf(' ') + 1).Trim();
                    // The top margin is 0 only for the first child, so a leading caption does not
                    // push the notes down, and 10 otherwise to separate sections.
                    coloana.Children.Add(new TextBlock
                    {
                        Text = titlu.ToUpperInvariant(),
                        FontSize = 11.5,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = (Brush)Application.Current.FindResource("Accent"),
                        Margin = new Thickness(0, coloana.Children.Count == 0 ? 0 : 10, 0, 4),
                    });
                }
                else if (r.StartsWith("# "))
                {
                    // Substring(2) drops "# ". Unlike the smaller captions, this title wraps.
                    coloana.Children.Add(new TextBlock
                    {
                        Text = r.Substring(2).Trim(),
                        FontSize = 14,
                        FontWeight = FontWeights.SemiBold,
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = (Brush)Application.Current.FindResource("Text"),
                        Margin = new Thickness(0, 0, 0, 4),
                    });
                }
                else
                {
                    // Only "- " and "* " followed by a space count as bullets. "-x" stays literal
                    // text.
                    var lista = r.StartsWith("- ") || r.StartsWith("* ");
                    var text = lista ? r.Substring(2).Trim() : r;

                    // Column 0 sizes to the bullet and column 1 takes the rest, so wrapped text
                    // lines up under the text rather than under the bullet.
                    var grid = new Grid { Margin = new Thickness(0, 1, 0, 1) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    if (lista)
                    {
                        grid.Children.Add(new TextBlock
                        {
                            Text = "•",
                            Margin = new Thickness(2, 0, 8, 0),
                            Foreground = (Brush)Application.Current.FindResource("Accent"),
                        });
                    }
                    var linie = new TextBlock
                    {
                        Text = text,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 13,
                        Foreground = (Brush)Application.Current.FindResource("TextSecundar"),
                    };
                    // The text always goes in column 1. For non-bullet lines column 0 is empty and
                    // auto-sized, so the text starts at the left edge.
                    Grid.SetColumn(linie, 1);
                    grid.Children.Add(linie);
                    coloana.Children.Add(grid);
                }
            }
            return coloana.Children.Count > 0 ? coloana : null;
        }
    }
}
