using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VelviLin.Core.FunctionLibrary;

/// <summary>
/// Completeaza un shablon DOCX: inlocuieste placeholder-ele {NUMECAMP} cu valorile date, fara
/// a modifica restul textului; formatarea se pastreaza.
/// Lista persoanelor: blocul dintre paranteze al primului paragraf care il contine se copiaza
/// pentru fiecare persoana in ordine si se leaga cu „, " (si „ și " intre ultimele doua).
/// </summary>
public static class DocxTemplateEngine
{
    // {NUMECAMP} - valoare simpla (identificator ASCII)
    private static readonly Regex SimplePlaceholderPattern =
        new Regex(@"\{([A-Za-z][A-Za-z0-9_]*)\}", RegexOptions.Compiled);

    // blocul persoanelor, intre paranteze
    private static readonly Regex BracketPattern =
        new Regex(@"\(.*?\|Name\|.*?\|Pren\|.*?\)\s*,?", RegexOptions.Compiled | RegexOptions.Singleline);

    // |NUMECAMP| - camp al persoanei, in interiorul blocului
    private static readonly Regex PersonPlaceholderPattern =
        new Regex(@"\|([A-Za-z][A-Za-z0-9_]*)\|", RegexOptions.Compiled);

    private const string PersonJoinSeparator = ", ";
    private const string PersonJoinLastSeparator = " și ";

    /// <summary>
    /// Completeaza shablonul si salveaza documentul rezultat la <paramref name="outputPath"/>.
    /// <paramref name="simpleValues"/> contine valorile {CAMP}; <paramref name="persons"/> contine
    /// cate un dictionar per persoana, cu cheile fara delimitatori:
    /// ND, Name, Pren, CNP, Nlocuitor.
    /// </summary>
    public static void FillTemplate(
        string templatePath,
        string outputPath,
        Dictionary<string, string>? simpleValues,
        List<Dictionary<string, string>>? persons)
    {
        simpleValues ??= new Dictionary<string, string>();
        persons ??= new List<Dictionary<string, string>>();

        // se lucreaza pe o copie a shablonului
        File.Copy(templatePath, outputPath, overwrite: true);

        using var doc = WordprocessingDocument.Open(outputPath, true);
        MainDocumentPart mainPart = doc.MainDocumentPart
            ?? throw new InvalidOperationException("Documentul Word nu contine MainDocumentPart.");
        Body? body = mainPart.Document?.Body
            ?? throw new InvalidOperationException("Documentul Word nu contine Body.");

        // 1) Blocul persoanelor
        FillPersonBlock(body, persons);

        // 2) Placeholder-ele simple din corp
        FillPlaceholders(body, simpleValues);

        // 3) Header-e si footer-e
        foreach (HeaderPart headerPart in mainPart.HeaderParts)
        {
            if (headerPart.Header != null)
            {
                FillPlaceholders(headerPart.Header, simpleValues);
            }
        }

        foreach (FooterPart footerPart in mainPart.FooterParts)
        {
            if (footerPart.Footer != null)
            {
                FillPlaceholders(footerPart.Footer, simpleValues);
            }
        }

        mainPart.Document!.Save();
    }

    /// <summary>
    /// Inlocuieste {NUME} in toate paragrafele unui subarbore OpenXML (corp, header, footer).
    /// Cautarea se face pe textul concatenat al paragrafului, deci si pe placeholder-e impartite
    /// intre mai multe elemente Text.
    /// </summary>
    public static void FillPlaceholders(OpenXmlElement root, IDictionary<string, string> values)
    {
        // The list is taken first because SetText can insert Break and Text nodes into the tree
        // while it is being walked.
        foreach (var paragraph in root.Descendants<Paragraph>().ToList())
        {
            // cate o inlocuire pe trecere, cu un numar limitat de treceri
            for (int pass = 0; pass <= 1000; pass++)
            {
                // The Text list is rebuilt on every pass because the previous replacement can
                // change or add nodes; unknown names become empty text rather than staying as
                // placeholders.
                if (!ReplaceInText(
                    paragraph.Descendants<Text>().ToList(),
                    SimplePlaceholderPattern,
                    m => values.TryGetValue(m.Groups[1].Value, out var v) ? v ?? string.Empty : string.Empty))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gaseste primul paragraf cu blocul persoanelor, izoleaza blocul in run-uri proprii, sterge
    /// parantezele si copiaza run-urile blocului pentru fiecare persoana, completand valorile ei.
    /// Fara persoane, blocul se sterge.
    /// </summary>
    public static void FillPersonBlock(Body body, List<Dictionary<string, string>> persons)
    {
        foreach (var paragraph in body.Descendants<Paragraph>().ToList())
        {
            var texts = paragraph.Descendants<Text>().ToList();
            if (texts.Count == 0)
            {
                continue;
            }

            var (fullText, _) = Concatenate(texts);
            Match m = BracketPattern.Match(fullText);
            if (!m.Success)
            {
                continue;
            }

            int blockStart = m.Index;
            int blockEnd = fullText.LastIndexOf(')', m.Index + m.Length - 1) + 1;

            // Sparge run-urile la marginile blocului si dupa/inaintea parantezelor,
            // ca blocul si parantezele sa aiba run-uri proprii.
            SplitRunAt(paragraph, blockStart);
            // The second and third splits give the opening and closing bracket their own runs, so
            // they can be found and removed below by exact text match; the block start and end
            // splits must come first because each split only divides runs at a text index.
            SplitRunAt(paragraph, blockStart + 1);
            SplitRunAt(paragraph, blockEnd - 1);
            SplitRunAt(paragraph, blockEnd);

            texts = paragraph.Descendants<Text>().ToList();
            var (_, tNodes) = Concatenate(texts);

            // Run-urile din bloc, fara cele care contin doar paranteze.
            var stripped = new List<Run>();
            for (int t = 0; t < tNodes.Count; t++)
            {
                var (tN, posN, lenN) = tNodes[t];
                // Only Text nodes lying wholly inside the block count; the earlier splits make the
                // block edges fall on node boundaries, so no node straddles them.
                if (posN >= blockStart && posN + lenN <= blockEnd)
                {
                    string txt = tN.Text ?? string.Empty;
                    if (txt == "(" || txt == ")")
                    {
                        continue;
                    }

                    // A run with several Text nodes would otherwise be added once per node and
                    // then copied several times per person.
                    if (tN.Parent is Run r0 && !stripped.Contains(r0))
                    {
                        stripped.Add(r0);
                    }
                }
            }

            // Run-urile cu paranteze se sterg.
            foreach (var (tText, posT, lenT) in tNodes)
            {
                if (posT >= blockStart && posT + lenT <= blockEnd)
                {
                    string txt = tText.Text ?? string.Empty;
                    if (txt == "(" || txt == ")")
                    {
                        if (tText.Parent is Run rr)
                        {
                            rr.Remove();
                        }
                    }
                }
            }

            // With no persons, or nothing left between the brackets, the block vanishes entirely;
            // the brackets are already gone at this point.
            if (stripped.Count == 0 || persons.Count == 0)
            {
                foreach (var rr in stripped)
                {
                    rr.Remove();
                }
                return;
            }

            // Run-urile blocului se copiaza, cu formatarea lor, pentru fiecare persoana.
            var person = new List<Run>();

            for (int i = 0; i < persons.Count; i++)
            {
                // Each person gets fresh deep copies of the block runs, so the replacements for
                // one person never touch the runs of another or the source runs.
                var per = stripped.Select(r => (Run)r.CloneNode(true)).ToList();
                // One placeholder is replaced per pass, so the cap bounds the work if a value
                // itself contains text shaped like a placeholder.
                for (int pass = 0; pass <= 1000; pass++)
                {
                    if (!ReplaceInText(
                        per.SelectMany(r => r.Descendants<Text>()).ToList(),
                        PersonPlaceholderPattern,
                        pm => persons[i].TryGetValue(pm.Groups[1].Value, out var v) ? v ?? string.Empty : string.Empty))
                    {
                        break;
                    }
                }

                person.AddRange(per);

                if (i < persons.Count - 1)
                {
                    // For three persons the joiners are ", " after the first and " și " after the
                    // second, giving "A, B și C"; one person gets no joiner.
                    string joiner = i == persons.Count - 2
                        ? PersonJoinLastSeparator
                        : PersonJoinSeparator;

                    var sepRun = new Run();
                    // The joiner takes the formatting of the first block run, so it matches the
                    // start of each entry.
                    var rpr = stripped[0].RunProperties;
                    if (rpr != null)
                    {
                        sepRun.RunProperties = (RunProperties)rpr.CloneNode(true);
                    }
                    sepRun.AppendChild(new Text(joiner) { Space = SpaceProcessingModeValues.Preserve });
                    person.Add(sepRun);
                }
            }

            // Copies are chained after the last block run so they keep their order; the source
            // runs are removed only afterwards, since they anchor the insertion point.
            var after = stripped[stripped.Count - 1];
            foreach (var pRun in person)
            {
                after.InsertAfterSelf(pRun);
                after = pRun;
            }

            foreach (var r in stripped)
            {
                r.Remove();
            }
            // Only the first paragraph that matches is filled; later matching paragraphs keep
            // their brackets and placeholders.
            return;
        }
    }

    #region Concatenare / inlocuire pe text

    /// <summary>
    /// Concateneaza text-urile, tinand la fiecare si pozitia si lungimea lor in textul
    /// concatenat.
    /// </summary>
    private static (string Full, List<(Text Node, int Pos, int Length)> Nodes) Concatenate(List<Text> nodes)
    {
        var list = new List<(Text, int, int)>();
        var sb = new System.Text.StringBuilder();
        foreach (var t in nodes)
        {
            string s = t.Text ?? string.Empty;
            list.Add((t, sb.Length, s.Length));
            sb.Append(s);
        }
        return (sb.ToString(), list);
    }

    /// <summary>
    /// Cauta prima potrivire in textul concatenat si o inlocuieste cu rezultatul callback-ului:
    /// valoarea intra in primul Text atins, din celelalte se taie doar partea potrivita.
    /// Intoarce false daca nu exista nicio potrivire.
    /// </summary>
    private static bool ReplaceInText(List<Text> nodes, Regex pattern, Func<Match, string> evaluator)
    {
        if (nodes.Count == 0)
        {
            return false;
        }

        var (full, list) = Concatenate(nodes);
        Match m = pattern.Match(full);
        if (!m.Success)
        {
            return false;
        }

        // The value goes only into the first node the match touches, which keeps that node's run
        // formatting; the other nodes just lose their matched slice.
        string replacement = evaluator(m) ?? string.Empty;
        int start = m.Index;
        int end = m.Index + m.Length;

        bool first = false;
        foreach (var (t, pos, len) in list)
        {
            int tEnd = pos + len;
            if (tEnd <= start || pos >= end)
            {
                continue; // nu se intersecteaza
            }

            string txt = t.Text ?? string.Empty;
            // For example, a match at 5..12 over a node at 3..8 gives localStart 2 and localEnd 5,
            // so only the node's last three characters are cut.
            int localStart = Math.Max(start, pos) - pos;
            int localEnd = Math.Min(end, tEnd) - pos;

            string pre = txt.Substring(0, localStart);
            string post = txt.Substring(localEnd);

            string newText = first ? pre + post : pre + replacement + post;
            SetText(t, newText);
            if (!first)
            {
                first = true;
            }
        }

        return true;
    }

    /// <summary>
    /// Scrie textul pastrand xml:space="preserve" si spargand in elemente Break textele cu
    /// newline-uri.
    /// </summary>
    private static void SetText(Text node, string text)
    {
        // Text after the first newline goes into new Text nodes placed after Break elements inside
        // the same run.
        if (!text.Contains('\n'))
        {
            node.Text = text;
            node.Space = SpaceProcessingModeValues.Preserve;
            return;
        }

        var parts = text.Split('\n');
        node.Text = parts[0];
        node.Space = SpaceProcessingModeValues.Preserve;

        OpenXmlElement cur = node;
        for (int k = 1; k < parts.Length; k++)
        {
            var br = new Break();
            cur.InsertAfterSelf(br);
            var tNode = new Text(parts[k]) { Space = SpaceProcessingModeValues.Preserve };
            br.InsertAfterSelf(tNode);
            cur = tNode;
        }
    }

    #endregion

    #region Split run la un index de text concatenat

    /// <summary>
    /// Daca idx cade in mijlocul unui Text al paragrafului, runul parinte e spart in doua copii
    /// cu proprietati identice.
    /// </summary>
    private static void SplitRunAt(Paragraph paragraph, int idx)
    {
        var texts = paragraph.Descendants<Text>().ToList();
        int acc = 0;
        foreach (var t in texts)
        {
            string s = t.Text ?? string.Empty;
            int tStart = acc;
            int tEnd = acc + s.Length;

            // Only an index strictly inside a node splits it; an index on a node boundary already
            // separates two runs.
            if (idx > tStart && idx < tEnd)
            {
                if (t.Parent is Run run)
                {
                    SplitRunAt(run, idx - tStart);
                    return;
                }
            }

            acc = tEnd;
        }
    }

    /// <summary>
    /// Imparte runul in doua la localIdx (runul pastreaza prima parte, copia cu restul se
    /// insereaza dupa el).
    /// </summary>
    private static void SplitRunAt(Run run, int localIdx)
    {
        // InnerText joins every Text in the run; the split falls inside the Text holding
        // localIdx, and each half keeps only the children on its own side.
        string text = run.InnerText;
        // An index at either end of the run's text would leave one half empty, so nothing is
        // split.
        if (localIdx <= 0 || localIdx >= text.Length)
        {
            return;
        }

        var runB = (Run)run.CloneNode(true);
        var kidsA = run.ChildElements.ToList();
        var kidsB = runB.ChildElements.ToList();
        int acc = 0;
        bool splitDone = false;
        for (int k = 0; k < kidsA.Count; k++)
        {
            if (kidsA[k] is RunProperties)
            {
                continue;
            }
            if (splitDone)
            {
                kidsA[k].Remove();
            }
            else if (kidsA[k] is Text tA)
            {
                string s = tA.Text ?? string.Empty;
                if (localIdx < acc + s.Length)
                {
                    tA.Text = s.Substring(0, localIdx - acc);
                    tA.Space = SpaceProcessingModeValues.Preserve;
                    var tB = (Text)kidsB[k];
                    tB.Text = s.Substring(localIdx - acc);
                    tB.Space = SpaceProcessingModeValues.Preserve;
                    foreach (var kb in kidsB.Take(k).Where(e => e is not RunProperties))
                    {
                        kb.Remove();
                    }
                    splitDone = true;
                }
                acc += s.Length;
            }
        }

        run.InsertAfterSelf(runB);
    }

    #endregion
}
