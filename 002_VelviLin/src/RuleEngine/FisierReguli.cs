/*
 * Reads a rules XML document into a tree of NodRegula objects and writes it back as text, keeping
 * XML comments as section titles, standalone comments or element descriptions. Reading runs from
 * DinXml or DinFragment into CitesteCopii, which buffers comments and hands them to Emite when an
 * element, a blank line or the end of the parent arrives. CitesteElement maps known tags to typed
 * nodes and keeps every other element as a detached XML copy. Writing runs from CatreText or
 * CatreFragment through ScrieNoduri and ScrieNod, which rebuild attributes with GhiceazaAtribute
 * and add blank lines so that a standalone comment is not read back as the next element's
 * description. CatreDocument builds an element-only XDocument whose elements are annotated with
 * their nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RuleEngine;

/// <summary>
/// Un fisier de reguli: citit din XML si scris inapoi, pastrand comentariile, descrierile si
/// titlurile de sectiune.
/// </summary>
public sealed class FisierReguli
{
    /// <summary>Separatorul de linii folosit la serializare: CRLF.</summary>
    private const string Rand = "\r\n";

    /// <summary>Latimea, in caractere, a titlului unei sectiuni noi.</summary>
    private const int LatimeCaseta = 66;

    /// <summary>Caracterele din care sunt facute barele decorative ale sectiunilor.</summary>
    private const string CaractereLinie = "\u2550\u2500\u2501=-*#~_+";

    /// <summary>Numarul de reguli din fisier.</summary>
    public int NumarReguli
    {
        // Recomputed on every read by walking the whole tree, so the count always matches the
        // current Noduri.
        get { return NumaraReguliEfective(Noduri, subConditie: false); }
    }

    /// <summary>Numara regulile dintr-o lista de noduri: un DACA conteaza 1 plus continutul lui, un
    /// PENTRUFIECARE conteaza doar continutul lui, sectiunile si comentariile nu conteaza, iar orice alt
    /// element conteaza 1 doar in afara unui DACA.</summary>
    /// <param name="subConditie">True daca lista se afla sub un DACA.</param>
    private static int NumaraReguliEfective(IEnumerable<NodRegula> noduri, bool subConditie)
    {
        // Example: a root list holding a DACA with two SETEAZA children, a SETEAZA, and a
        // PENTRUFIECARE holding one SETEAZA gives 1 + 0 + 0, then 1, then 1, for a total of 3.
        int total = 0;
        foreach (NodRegula nod in noduri)
        {
            switch (nod.Tip)
            {
                case TipNodRegula.Daca:
                    total += 1 + NumaraReguliEfective(nod.Copii, subConditie: true);
                    break;
                case TipNodRegula.PentruFiecare:
                    // The flag is passed through unchanged, so a loop nested inside a DACA also
                    // contributes 0 for its plain children.
                    total += NumaraReguliEfective(nod.Copii, subConditie);
                    break;
                case TipNodRegula.Sectiune:
                case TipNodRegula.Comentariu:
                    break;
                default:
                    // Plain actions under a condition are treated as part of that DACA rule and
                    // add nothing of their own.
                    total += subConditie ? 0 : 1;
                    break;
            }
        }
        return total;
    }

    /// <summary>
    /// These root attributes are filled by DinXml and written back first, in this order, by
    /// GhiceazaAtributeRadacina.
    /// </summary>
    public string? Descriere { get; set; }
    public string? CopieDupa { get; set; }
    public string? AmprentaSursa { get; set; }
    public DateTime? CopiatLa { get; set; }

    public List<NodRegula> Noduri { get; } = new List<NodRegula>();
    /// <summary>
    /// Only the local name is kept, so a namespace on the root element is not written back.
    /// </summary>
    public string NumeRadacina { get; set; } = XmlConstante.NumeRadacinaImplicita;
    /// <summary>
    /// Root attributes that were not recognised, or that failed to parse, are kept here as detached
    /// copies and written after the known ones.
    /// </summary>
    public List<XAttribute> AlteAtributeRadacina { get; } = new List<XAttribute>();

    /// <summary>Aplatizeaza arborele: fiecare nod al fisierului, inclusiv descendentii blocurilor DACA
    /// si PENTRUFIECARE, in ordine document.</summary>
    public IEnumerable<NodRegula> ToateNodurile
    {
        get { return Noduri.SelectMany(nod => nod.CuDescendenti()); }
    }

    // ----- Citire -----

    /// <summary>Incarca un fisier de reguli de pe disc. Elementele necunoscute sunt pastrate ca noduri
    /// de tip <see cref="TipNodRegula.Necunoscut"/>.</summary>
    public static FisierReguli Incarca(string cale)
    {
        // Whitespace must be preserved because CitesteCopii counts newlines in whitespace text
        // nodes to detect blank lines; without it those nodes are dropped and every comment group
        // sticks to the next element.
        return DinXml(XDocument.Load(cale, LoadOptions.PreserveWhitespace));
    }

    /// <summary>Parseaza continutul unui fisier de reguli din text, cu aceleasi reguli ca
    /// <see cref="Incarca"/>.</summary>
    public static FisierReguli DinText(string xml)
    {
        return DinXml(XDocument.Parse(xml, LoadOptions.PreserveWhitespace));
    }

    public static FisierReguli DinXml(XDocument doc)
    {
        // A document without a root element is rejected here, before any state is built.
        XElement radacina = doc.Root ?? throw new InvalidDataException(
            "Fisierul XML nu are element radacina.");

        var fisier = new FisierReguli
        {
            NumeRadacina = radacina.Name.LocalName
        };

        foreach (XAttribute atr in radacina.Attributes())
        {
            // Only attributes without a namespace are matched to the known names; any attribute
            // that reaches the end of the switch falls through to AlteAtributeRadacina.
            switch (atr.Name.LocalName)
            {
                case XmlAtributeUniversale.Descriere when atr.Name.Namespace == XNamespace.None:
                    fisier.Descriere = atr.Value;
                    continue;

                case XmlAtributeUniversale.CopieDupa when atr.Name.Namespace == XNamespace.None:
                    fisier.CopieDupa = atr.Value;
                    continue;

                case XmlAtributeUniversale.AmprentaSursa when atr.Name.Namespace == XNamespace.None:
                    fisier.AmprentaSursa = atr.Value;
                    continue;

                // A CopiatLa value that does not parse is not lost: the guard fails and the raw
                // attribute is kept in AlteAtributeRadacina.
                case XmlAtributeUniversale.CopiatLa when atr.Name.Namespace == XNamespace.None
                    && DateTime.TryParse(atr.Value, CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out DateTime data):
                    fisier.CopiatLa = data;
                    continue;
            }

            // The copy constructor detaches the attribute from the source document so it can later
            // be added to new elements.
            fisier.AlteAtributeRadacina.Add(new XAttribute(atr));
        }

        fisier.Noduri.AddRange(CitesteCopii(radacina));
        return fisier;
    }

    /// <summary>Transforma un fragment de text in noduri. Un text care incepe cu declaratia XML e
    /// tratat ca document complet; altfel e parsat ca fragment cu mai multe radacini. Lista e goala
    /// daca textul nu contine decat spatii albe.</summary>
    public static List<NodRegula> DinFragment(string text)
    {
        // Null is treated the same as an empty or whitespace-only text.
        text = (text ?? "").Trim();
        if (text.Length == 0)
            return new List<NodRegula>();

        if (text.StartsWith(XmlConstante.InceputDeclaratieXml, StringComparison.OrdinalIgnoreCase))
        {
            // Only the root's children are returned here; the root's name and attributes are
            // dropped.
            return DinText(text).Noduri;
        }

        // The text is wrapped so that a fragment with several top-level elements parses as one
        // element; whitespace is preserved for the same blank-line detection as in Incarca.
        var wrapper = XElement.Parse(
            XmlConstante.DeschidereWrapper + text + XmlConstante.InchidereWrapper,
            LoadOptions.PreserveWhitespace);

        // Un singur element necunoscut care contine reguli e doar un invelis: se preiau copiii lui.
        if (wrapper.Elements().Count() == 1 && !wrapper.Nodes().OfType<XComment>().Any())
        {
            // Example: "<bloc><daca/></bloc>", with "bloc" not a known tag, returns the nodes read
            // from the daca element instead of a single unknown node.
            XElement prim = wrapper.Elements().First();
            if (prim != null && !EsteTagCunoscut(prim.Name.LocalName)
                && prim.Elements().Any(copil => EsteTagCunoscut(copil.Name.LocalName)))
            {
                return CitesteCopii(prim);
            }
        }
        return CitesteCopii(wrapper);
    }

    private static bool EsteTagCunoscut(string num)
    {
        // Matching is case-insensitive; this list also contains two tags that CitesteElement does
        // not map to a type, so those still become unknown nodes when read.
        switch (num.ToLowerInvariant())
        {
            case XmlConstante.TagDacaLC:
            case XmlConstante.TagPentruFiecareLC:
            case XmlConstante.TagSeteazaLC:
            case XmlConstante.TagApeleazaLC:
            case XmlConstante.TagMesajLC:
            case XmlConstante.TagRegulaLC:
            case XmlConstante.TagReguliLC:
                return true;
            default:
                return false;
        }
    }

    /// <summary>Citeste continutul unui element parinte sau al radacinii. Comentariile dinaintea unui
    /// element pot deveni titluri de sectiune sau descrierea elementului; o linie goala intre
    /// comentarii si element le desparte, iar atunci comentariile nu mai devin descriere.</summary>
    private static List<NodRegula> CitesteCopii(XContainer parinte)
    {
        var noduri = new List<NodRegula>();
        var comentariiPending = new List<XComment>();
        // Set when a whitespace run containing at least two newlines, meaning one blank line,
        // follows the buffered comments.
        bool liniePendingDupaComentarii = false;

        foreach (XNode nod in parinte.Nodes())
        {
            switch (nod)
            {
                case XComment comentariu:
                    // A comment after a blank line starts a new group, so the earlier group is
                    // flushed with no element and cannot become a description.
                    if (liniePendingDupaComentarii)
                    {
                        Emite(comentariiPending, noduri, null);
                        liniePendingDupaComentarii = false;
                    }
                    comentariiPending.Add(comentariu);
                    break;

                // Whitespace is only examined while comments are buffered; text with content and
                // any other node kind match no case and are not kept.
                case XText txt when string.IsNullOrWhiteSpace(txt.Value) && comentariiPending.Count > 0:
                    if (txt.Value.Count(caracter => caracter == '\n') >= 2)
                        liniePendingDupaComentarii = true;
                    break;

                case XElement element:
                    NodRegula nodRegula = CitesteElement(element);
                    // Emite runs before the element is added, so sections and comments come before
                    // it in the list, and the description is attached only if no blank line
                    // separated it.
                    Emite(comentariiPending, noduri, liniePendingDupaComentarii ? null : nodRegula);
                    liniePendingDupaComentarii = false;
                    noduri.Add(nodRegula);
                    break;
            }
        }
        // Comments left at the end of the parent become sections or standalone comments.
        Emite(comentariiPending, noduri, null);

        return noduri;
    }

    /// <summary>
    /// Turns the buffered comments into section nodes, standalone comment nodes or the element's
    /// description, then clears the buffer for the next group.
    /// </summary>
    private static void Emite(List<XComment> comentariiPending, List<NodRegula> noduri,
        NodRegula? element)
    {
        int i = 0;
        while (i < comentariiPending.Count)
        {
            string text = comentariiPending[i].Value;

            // Sectiune impachetata: bara, titlu, bara, in trei comentarii consecutive.
            if (i + 2 < comentariiPending.Count
                && EsteBaraDeLinie(text)
                && !EsteBaraDeLinie(comentariiPending[i + 1].Value)
                && !string.IsNullOrWhiteSpace(comentariiPending[i + 1].Value)
                && EsteBaraDeLinie(comentariiPending[i + 2].Value))
            {
                string titlu = comentariiPending[i + 1].Value.Trim();
                noduri.Add(new NodRegula(TipNodRegula.Sectiune)
                {
                    Text = titlu,
                    TitluSectiuneOriginal = titlu,
                    ComentariiSectiune = new List<string>
                    {
                        text, comentariiPending[i + 1].Value, comentariiPending[i + 2].Value
                    }
                });
                i += 3;
                continue;
            }

            string? titluDoarBara = TitluDoarBara(text);
            if (titluDoarBara != null)
            {
                noduri.Add(new NodRegula(TipNodRegula.Sectiune)
                {
                    Text = titluDoarBara,
                    TitluSectiuneOriginal = titluDoarBara,
                    ComentariiSectiune = new List<string> { text }
                });
                i++;
                continue;
            }

            // Ultimul comentariu dinaintea unui element devine descrierea lui, daca nu e o bara
            // decorativa si nu e gol.
            if (i == comentariiPending.Count - 1 && element != null
                && !EsteBaraDeLinie(text) && !string.IsNullOrWhiteSpace(text))
            {
                element.Descriere = text.Trim();
            }
            else
            {
                noduri.Add(NodRegula.Comentariu(text.Trim()));
            }
            i++;
        }
        comentariiPending.Clear();
    }

    /// <summary>Un comentariu de cel putin trei caractere, facut numai din caractere de bara si
    /// spatii, e o bara decorativa de sectiune.</summary>
    private static bool EsteBaraDeLinie(string text)
    {
        string t = text.Trim();
        // Example: "---" and "~ ~" pass, while "ab" and "--" fail because of their characters or
        // length.
        return t.Length >= 3 && t.All(c => CaractereLinie.Contains(c) || c == ' ');
    }

    /// <summary>Un comentariu cu titlul incadrat, pe acelasi rand, de cel putin trei caractere de bara
    /// de fiecare parte. Intoarce titlul sau null.</summary>
    private static string? TitluDoarBara(string text)
    {
        string t = text.Trim();
        int inceput = 0, sfarsit = t.Length;
        // Spaces are not bar characters, so a spaced-out bar such as "= = = X = = =" is not a
        // title.
        while (inceput < sfarsit && CaractereLinie.Contains(t[inceput]))
            inceput++;
        while (sfarsit > inceput && CaractereLinie.Contains(t[sfarsit - 1]))
            sfarsit--;
        // Example: "=== Titlu ===" stops at 3 on each side and returns "Titlu", "==Titlu==" has
        // only 2 and returns null, and an all-bar text leaves nothing after the left scan and
        // returns null.
        if (inceput < 3 || t.Length - sfarsit < 3)
            return null;
        string titlu = t[inceput..sfarsit].Trim();
        // A title needs at least one letter, so a bar with digits or symbols in the middle is not
        // a section.
        return titlu.Any(char.IsLetter) ? titlu : null;
    }

    private static NodRegula CitesteElement(XElement element)
    {
        // The tag is lowercased so that matching is case-insensitive, but only tags without a
        // namespace are mapped.
        string tagDistinctiv = element.Name.LocalName.ToLowerInvariant();
        TipNodRegula? tip = element.Name.Namespace == XNamespace.None ? tagDistinctiv switch
        {
            XmlConstante.TagDacaLC => TipNodRegula.Daca,
            XmlConstante.TagPentruFiecareLC => TipNodRegula.PentruFiecare,
            XmlConstante.TagSeteazaLC => TipNodRegula.Seteaza,
            XmlConstante.TagApeleazaLC => TipNodRegula.Apeleaza,
            XmlConstante.TagMesajLC => TipNodRegula.Mesaj,
            _ => null
        } : null;

        // Any child element, comment or non-blank text counts as content.
        bool areContinut = element.Nodes().Any(n => n is not XText t || !string.IsNullOrWhiteSpace(t.Value));
        // Unrecognised tags, and action elements that have content, are kept as unknown nodes so
        // that the content is written back unchanged instead of being dropped.
        if (!tip.HasValue
            || ((tip.Value is TipNodRegula.Seteaza or TipNodRegula.Apeleaza or TipNodRegula.Mesaj) && areContinut))
            return FaNecunoscut(element);

        var nod = new NodRegula(tip.Value);
        foreach (XAttribute atr in element.Attributes())
        {
            // Namespaced attributes and attributes the node type does not know are kept as
            // detached copies and written back after the known ones.
            if (atr.Name.Namespace != XNamespace.None || !AplicaAtribut(nod, atr.Name.LocalName, atr.Value))
                nod.AlteAtribute.Add(new XAttribute(atr));
        }

        // Only block nodes read their children; the content check above has already sent
        // content-bearing actions to FaNecunoscut.
        if (nod.EsteBloc)
            nod.Copii.AddRange(CitesteCopii(element));

        return nod;
    }

    private static bool AplicaAtribut(NodRegula nod, string nume, string valoare)
    {
        // Attribute names are matched exactly, with case, unlike tag names.
        switch (nume)
        {
            case XmlAtributeUniversale.Activ:
                // Atributul activ e comun tuturor tipurilor; o valoare care nu e bool ramane in AlteAtribute.
                return bool.TryParse(valoare.Trim(), out bool activ) && (nod.Activ = activ, true).Item2;
        }

        switch (nod.Tip)
        {
            case TipNodRegula.Daca when nume == XmlAtributeCunoscute.Conditie:
                nod.Conditie = valoare; return true;
            case TipNodRegula.PentruFiecare when nume == XmlAtributeCunoscute.Colectie:
                nod.Colectie = valoare; return true;
            case TipNodRegula.Seteaza when nume == XmlAtributeCunoscute.Tinta:
                nod.Tinta = valoare; return true;
            case TipNodRegula.Seteaza when nume == XmlAtributeCunoscute.Valoare:
                nod.Valoare = valoare; return true;
            case TipNodRegula.Apeleaza when nume == XmlAtributeCunoscute.Functie:
                nod.Functie = valoare; return true;
            case TipNodRegula.Apeleaza when nume == XmlAtributeCunoscute.Argumente:
                nod.Argumente = valoare; return true;
            case TipNodRegula.Mesaj when nume == XmlAtributeCunoscute.Text:
                nod.Text = valoare; return true;
            case TipNodRegula.Mesaj when nume == XmlAtributeCunoscute.Severitate:
                nod.Severitate = valoare; return true;
        }
        return false;
    }

    /// <summary>
    /// The string round trip with LoadOptions.None makes a copy that is detached from the source
    /// and has no whitespace-only text, so ToString later indents it afresh.
    /// </summary>
    private static NodRegula FaNecunoscut(XElement element)
    {
        var copie = XElement.Parse(
            element.ToString(SaveOptions.DisableFormatting), LoadOptions.None);
        var nod = new NodRegula(TipNodRegula.Necunoscut)
        {
            Xml = copie
        };

        // Atributul activ trece din copia XML in nod, ca la celelalte tipuri.
        XAttribute? atrActiv = copie.Attribute(XmlAtributeUniversale.Activ);
        // An activ value that does not parse stays on the copied XML and is written back as it
        // was.
        if (atrActiv != null && bool.TryParse(atrActiv.Value.Trim(), out bool activ))
        {
            nod.Activ = activ;
            // Removed so the XML copy does not keep the flag; CloneazaElement and ScrieNod add it
            // back only when Activ is false.
            atrActiv.Remove();
        }
        return nod;
    }

    // ----- Scriere -----

    /// <summary>Serializeaza fisierul ca text XML: declaratia, radacina cu atributele ei si nodurile,
    /// cu linii goale in jurul sectiunilor, comentariilor si elementelor cu descriere.</summary>
    public string CatreText()
    {
        var sb = new StringBuilder();

        sb.Append(XmlConstante.DeclaratieXml).Append(Rand);
        sb.Append('<').Append(NumeRadacina);
        foreach (XAttribute atr in GhiceazaAtributeRadacina())
            sb.Append(' ').Append(atr.ToString());

        if (Noduri.Count == 0)
        {
            // A file with no nodes is written as a self-closing root element.
            sb.Append(XmlConstante.InchidereAutonomaTag).Append(Rand);
            return sb.ToString();
        }

        sb.Append('>').Append(Rand);
        // Indent level 1 puts top-level rules two spaces in from the root.
        ScrieNoduri(sb, Noduri, indent: 1);
        sb.Append(XmlConstante.InchidereTag).Append(NumeRadacina).Append('>').Append(Rand);

        return sb.ToString();
    }

    /// <summary>Serializeaza regulile fara element radacina, in forma pe care
    /// <see cref="DinFragment"/> o accepta.</summary>
    public static string CatreFragment(IEnumerable<NodRegula> noduri)
    {
        var sb = new StringBuilder();
        ScrieNoduri(sb, noduri.ToList(), indent: 0);
        // TrimEnd removes the trailing CRLF that ScrieNod writes after the last node.
        return sb.ToString().TrimEnd();
    }

    /// <summary>Documentul <see cref="XDocument"/> echivalent cu <see cref="CatreText"/>, fara
    /// comentarii si sectiuni.</summary>
    public XDocument CatreDocument()
    {
        var radacina = new XElement(NumeRadacina,
            GhiceazaAtributeRadacina());
        // Sections and comments are skipped, and element descriptions are not carried into the
        // document.
        foreach (NodRegula nod in Noduri.Where(n => n.EsteElement))
            radacina.Add(CloneazaElement(nod));

        return new XDocument(radacina);
    }

    /// <summary>Salveaza intai intr-un fisier temporar din acelasi director, apoi il muta peste
    /// <paramref name="cale"/>, ca fisierul final sa nu ramana scris pe jumatate.</summary>
    public void Salveaza(string cale)
    {
        string calePlina = Path.GetFullPath(cale);
        // The temporary file sits next to the target, so the move stays in the same directory and
        // replaces the target in one step.
        string fisierTemporar = calePlina + ".tmp";
        // UTF-8 is written with a byte order mark.
        File.WriteAllText(fisierTemporar, CatreText(),
            new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        File.Move(fisierTemporar, calePlina, overwrite: true);
    }

    private IEnumerable<XAttribute> GhiceazaAtributeRadacina()
    {
        // Blank values are omitted and the rest are trimmed, so whitespace around these values is
        // not kept on a round trip.
        if (!string.IsNullOrWhiteSpace(Descriere))
            yield return new XAttribute(XmlAtributeUniversale.Descriere, Descriere.Trim());

        if (!string.IsNullOrWhiteSpace(CopieDupa))
            yield return new XAttribute(XmlAtributeUniversale.CopieDupa, CopieDupa.Trim());

        if (!string.IsNullOrWhiteSpace(AmprentaSursa))
            yield return new XAttribute(XmlAtributeUniversale.AmprentaSursa, AmprentaSursa.Trim());

        if (CopiatLa is DateTime copiat)
            yield return new XAttribute(XmlAtributeUniversale.CopiatLa,
                copiat.ToString(XmlConstante.FormatDateTimeIso, CultureInfo.InvariantCulture));

        foreach (XAttribute atr in AlteAtributeRadacina)
            yield return new XAttribute(atr);
    }

    private static XElement CloneazaElement(NodRegula nod)
    {
        XElement copie;
        if (nod.Tip == TipNodRegula.Necunoscut)
        {
            // An unknown node without XML falls back to an empty element named by TagRadacinaLC.
            copie = nod.Xml != null
                ? new XElement(nod.Xml)
                : new XElement(XmlConstante.TagRadacinaLC);

            if (!nod.Activ)
            {
                copie.SetAttributeValue(XmlAtributeUniversale.Activ,
                    XmlConstante.ValoareActivFalse);
            }
        }
        else
        {
            copie = new XElement(nod.NumeElement, GhiceazaAtribute(nod));

            if (nod.EsteBloc)
            {
                foreach (NodRegula copil in nod.Copii.Where(n => n.EsteElement))
                    copie.Add(CloneazaElement(copil));
            }
        }

        // The annotation lets a caller holding an element of the document get back the NodRegula
        // it came from.
        copie.AddAnnotation(nod);
        return copie;
    }

    private static IEnumerable<XAttribute> GhiceazaAtribute(NodRegula nod)
    {
        switch (nod.Tip)
        {
            // A blank condition or collection matches no case, so the element is written without
            // that attribute.
            case TipNodRegula.Daca when !string.IsNullOrWhiteSpace(nod.Conditie):
                yield return new XAttribute(XmlAtributeCunoscute.Conditie, nod.Conditie.Trim());
                break;
            case TipNodRegula.PentruFiecare when !string.IsNullOrWhiteSpace(nod.Colectie):
                yield return new XAttribute(XmlAtributeCunoscute.Colectie, nod.Colectie.Trim());
                break;
            case TipNodRegula.Seteaza:
                if (!string.IsNullOrWhiteSpace(nod.Tinta))
                    yield return new XAttribute(XmlAtributeCunoscute.Tinta, nod.Tinta.Trim());
                if (!string.IsNullOrWhiteSpace(nod.Valoare))
                    yield return new XAttribute(XmlAtributeCunoscute.Valoare, nod.Valoare.Trim());
                break;
            case TipNodRegula.Apeleaza:
                if (!string.IsNullOrWhiteSpace(nod.Functie))
                    yield return new XAttribute(XmlAtributeCunoscute.Functie, nod.Functie.Trim());
                if (!string.IsNullOrWhiteSpace(nod.Argumente))
                    yield return new XAttribute(XmlAtributeCunoscute.Argumente, nod.Argumente.Trim());
                break;
            case TipNodRegula.Mesaj:
                // Unlike the other values, the message text is written untrimmed and omitted only
                // when empty, so whitespace-only text survives.
                if (!string.IsNullOrEmpty(nod.Text))
                    yield return new XAttribute(XmlAtributeCunoscute.Text, nod.Text);
                // Severity is always written, with SeveritateDefault standing in when the node has
                // none.
                yield return new XAttribute(XmlAtributeCunoscute.Severitate,
                    !string.IsNullOrWhiteSpace(nod.Severitate) ? nod.Severitate.Trim() : XmlConstante.SeveritateDefault);
                break;
        }

        // Activ is written only when false, so an active node carries no flag.
        if (!nod.Activ)
        {
            yield return new XAttribute(XmlAtributeUniversale.Activ,
                XmlConstante.ValoareActivFalse);
        }
        foreach (XAttribute atr in nod.AlteAtribute)
            yield return new XAttribute(atr);
    }

    private static void ScrieNoduri(StringBuilder sb, IReadOnlyList<NodRegula> noduri, int indent)
    {
        for (int i = 0; i < noduri.Count; i++)
        {
            NodRegula nod = noduri[i];
            // Example: for a comment, another comment and a SETEAZA, no blank line goes before the
            // second comment, but one goes before SETEAZA; on reading, that blank line keeps the
            // comment from becoming SETEAZA's description.
            if (i > 0 && (nod.Tip == TipNodRegula.Sectiune
                || noduri[i - 1].Tip == TipNodRegula.Sectiune
                || (nod.EsteElement && !string.IsNullOrWhiteSpace(nod.Descriere))
                || (nod.EsteElement && noduri[i - 1].Tip == TipNodRegula.Comentariu)
                || (nod.Tip == TipNodRegula.Comentariu && noduri[i - 1].Tip != TipNodRegula.Comentariu)))
            {
                sb.Append(Rand);
            }
            ScrieNod(sb, nod, indent);
        }
    }

    private static void ScrieNod(StringBuilder sb, NodRegula nod, int indent)
    {
        // Each indent level is two spaces.
        string tab = new string(' ', indent * 2);

        switch (nod.Tip)
        {
            case TipNodRegula.Sectiune:
                foreach (string linie in RandeazaSectiune(nod))
                    sb.Append(tab).Append(XmlConstante.DeschidereComentariuSectiune).Append(linie).Append(XmlConstante.InchidereComentariuSectiune).Append(Rand);
                break;

            case TipNodRegula.Comentariu:
                sb.Append(tab).Append(RandeazaComentariu(nod.Text)).Append(Rand);
                break;

            default:
                // The description is written as a comment directly above the element with no blank
                // line, which CitesteCopii reads back as the description.
                if (!string.IsNullOrWhiteSpace(nod.Descriere))
                    sb.Append(tab).Append(RandeazaComentariu(nod.Descriere)).Append(Rand);

                if (nod.Tip == TipNodRegula.Necunoscut)
                {
                    var copie = nod.Xml != null
                        ? new XElement(nod.Xml)
                        : new XElement(XmlConstante.TagRadacinaLC);

                    if (!nod.Activ)
                    {
                        copie.SetAttributeValue(XmlAtributeUniversale.Activ,
                            XmlConstante.ValoareActivFalse);
                    }

                    // XElement.ToString indents nested lines itself; splitting and prefixing each
                    // line with the tab shifts the whole block to this depth, and TrimEnd drops
                    // any carriage return before CRLF is added.
                    foreach (string linie in copie.ToString().Split('\n'))
                        sb.Append(tab).Append(linie.TrimEnd('\r')).Append(Rand);
                    return;
                }

                sb.Append(tab).Append('<').Append(nod.NumeElement);
                foreach (XAttribute atr in GhiceazaAtribute(nod))
                    sb.Append(' ').Append(atr.ToString());

                // A block with no children is written self-closing and reads back as a block with
                // an empty child list.
                if (nod.EsteBloc && nod.Copii.Count > 0)
                {
                    sb.Append('>').Append(Rand);
                    ScrieNoduri(sb, nod.Copii, indent + 1);
                    sb.Append(tab).Append(XmlConstante.InchidereTag).Append(nod.NumeElement).Append('>').Append(Rand);
                }
                else
                {
                    sb.Append(XmlConstante.InchidereAutonomaTag).Append(Rand);
                }
                break;
        }
    }

    private static IEnumerable<string> RandeazaSectiune(NodRegula nod)
    {
        // Daca titlul nu s-a schimbat, se scriu comentariile originale ale sectiunii; altfel se
        // construieste o caseta noua: bara, titlu, bara.
        if (nod.ComentariiSectiune != null && nod.TitluSectiuneOriginal == nod.Text)
            return nod.ComentariiSectiune.Select(CurataLiniaDecorativa);

        string linieBara = XmlConstante.MargineComentariu + new string('\u2550', LatimeCaseta) + XmlConstante.MargineComentariu;
        // PadRight pads the title to 66 characters but does not shorten a longer title, which
        // makes that line wider than the bars.
        string titlu = XmlConstante.MargineComentariu + CurataLiniaDecorativa((nod.Text ?? "").Trim()).PadRight(LatimeCaseta) + XmlConstante.MargineComentariu;
        return new[] { linieBara, titlu, linieBara };
    }

    private static string RandeazaComentariu(string? text)
        => XmlConstante.DeschidereComentariu + CurataLiniaDecorativa((text ?? "").Trim()) + XmlConstante.InchidereComentariu;

    private static string CurataLiniaDecorativa(string text)
    {
        // Replace is repeated until no occurrence remains, which covers any occurrence that a
        // single pass leaves or forms.
        while (text.Contains(XmlConstante.MarcajINEmbedded))
            text = text.Replace(XmlConstante.MarcajINEmbedded, XmlConstante.SeparatorGoalVizibil);
        // A text ending in '-' gets MargineComentariu appended after it, so it does not end
        // directly on that character.
        if (text.EndsWith('-'))
            text += XmlConstante.MargineComentariu;
        return text;
    }
}
