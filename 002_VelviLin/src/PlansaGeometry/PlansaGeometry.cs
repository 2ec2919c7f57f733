/*
 * Splits a zero-based page count into the pages before the first start and one contiguous document
 * per start page, then labels those documents and renders a text report. The split result feeds
 * both later steps: its document count should drive BuildPageLabels, and BuildReport pairs each
 * document with the label at the same index.
 */
using System.Text;

namespace PlansaGeometry;

internal sealed record PageSplit(IReadOnlyList<int> Inainte, IReadOnlyList<IReadOnlyList<int>> Documente);

internal static class PageSplitter
{
    /// <summary>
    /// Imparte paginile in documente, fiecare document incepand la una dintre paginile de start date.
    /// <c>Inainte</c> contine paginile dinaintea primei pagini de start, iar <c>Documente</c> contine
    /// intervalele de pagini ale fiecarui document.
    /// </summary>
    public static PageSplit SplitByPages(IReadOnlyList<int> paginiStart, int totalPagini)
    {
        // Starts outside 0..totalPagini-1 are dropped and duplicates removed before sorting; with
        // starts {5, 2, 2, 9} and 8 pages this gives [2, 5].
        var starturi = paginiStart
            .Where(p => p >= 0 && p < totalPagini)
            .Distinct()
            .OrderBy(p => p)
            .ToList();

        if (starturi.Count == 0)
        {
            // With no usable start, every page goes into Inainte and no document is produced.
            return new PageSplit(Enumerable.Range(0, totalPagini).ToList(), new List<IReadOnlyList<int>>());
        }

        var inainte = Enumerable.Range(0, starturi[0]).ToList();
        var documente = new List<IReadOnlyList<int>>();

        for (int i = 0;i < starturi.Count;i++)
        {
            // Each document runs up to the page before the next start, and the last one runs to
            // the end; [2, 5] over 8 pages gives Inainte [0, 1] and documents [2, 3, 4] and [5, 6,
            // 7].
            var sfarsit = i + 1 < starturi.Count ? starturi[i + 1] : totalPagini;
            documente.Add(Enumerable.Range(starturi[i], sfarsit - starturi[i]).ToList());
        }

        return new PageSplit(inainte, documente);
    }

    /// <summary>
    /// Genereaza denumiri pentru intervalele de documente: numere secventiale de la <paramref name="startId"/>,
    /// sau numere de la 1 cu prefix implicit cand acesta lipseste.
    /// </summary>
    public static List<string> BuildPageLabels(int count, int? startId)
    {
        // With startId 10 and count 3 the labels are "10", "11", "12"; without startId the index
        // is counted from 1.
        return Enumerable.Range(0, count)
            .Select(index => startId is { } x ? (x + index).ToString() : $"{Resources.ApiStrings.axH()}{index + 1}")
            .ToList();
    }

    public static string BuildReport(PageSplit split, IReadOnlyList<string> labels, IReadOnlyCollection<int> markedStarts, IReadOnlyList<string> sources, string numeInainte, int? startId)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine($"{Resources.ApiStrings.rb()}{DateTime.Now:dd.MM.yyyy HH:mm}");
        sb.AppendLine($"{Resources.ApiStrings.rC()}{sources.Count}{Resources.ApiStrings.nY()}{string.Join(Resources.ApiStrings.aQ(), sources)}");
        sb.AppendLine($"{Resources.ApiStrings.rc()}{split.Documente.Count}");
        sb.AppendLine(startId is int x ? $"{Resources.ApiStrings.rd()}{x}{Resources.ApiStrings.rE()}" : Resources.ApiStrings.rD());

        sb.AppendLine();
        if (split.Inainte.Count > 0)
        {
            sb.AppendLine($"{Resources.ApiStrings.re()}{FormatRange(split.Inainte)}{Resources.ApiStrings.gE()}{numeInainte}{Resources.ApiStrings.rF()}");
        }

        for (int i = 0;i < split.Documente.Count;i++)
        {
            var document = split.Documente[i];
            // labels must have at least as many entries as there are documents.
            sb.Append($"{labels[i]} => {FormatRange(document)}");
            // document[0] is that document's start page, and no document is empty because the
            // starts are distinct and sorted.
            if (markedStarts.Contains(document[0]))
            {
                sb.Append(Resources.ApiStrings.rG());
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }

    private static string FormatRange(IReadOnlyList<int> pagini)
    {
        // Pages are stored zero-based but printed one-based, so [2, 3, 4] prints its ends as 3 and
        // 5.
        return pagini.Count == 1 ? $"{pagini[0] + 1}" : $"{pagini[0] + 1}{Resources.ApiStrings.oJ()}{pagini[^1] + 1}";
    }
}
