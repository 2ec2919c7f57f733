using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RuleEngine;

    #region Condiție simplă (pentru cine știe să configureze fără condițional separat)

    /// <summary>
    /// O condiție împărțită pe rânduri, legate toate cu ŞI sau toate cu SAU.
    /// Un lanț de ŞI (fără alte ŞI înăuntru) sau un lanț de SAU (fără ŞI ori SAU
    /// înăuntru) se desface câte un rând pe termen. Orice altă combinație de ŞI
    /// cu SAU rămâne un singur rând cu expresia scrisă întreagă; o condiție fără
    /// ŞI/SAU la vârf devine un singur rând citit ca atare.
    /// </summary>
    public sealed class ConditieSimpla
    {
        /// <summary>
        /// Citeşte condiția. <paramref name="tipCamp"/> dă tipul câmpului de la o
        /// cale, folosit la citirea fiecărui rând.
        /// </summary>
        public static ConditieSimpla Din(string conditie, Func<string, Type?>? tipCamp = null)
        {
            var rezultat = new ConditieSimpla();
            Expresie? arbore = ExpresieRegula.CitesteConditia(conditie);
            if (arbore == null)
                return rezultat;

            // Lanț de ŞI fără alte ŞI înăuntru: câte un rând pe termen.
            if (arbore is ExpresieSi)
            {
                // The AND chain is flattened left to right, so the rows keep the written order of
                // the terms; for a AND (b AND c) the terms are a, b, c.
                var termeni = Fil<ExpresieSi>(arbore, f => (f.Stanga, f.Dreapta));
                // One row per term is used only if no term still holds an AND, for example one
                // nested under an OR; otherwise the whole condition falls through to a single row.
                if (termeni.All(t => !Contine<ExpresieSi>(t)))
                {
                    rezultat.Toate = true;
                    rezultat.Randuri.AddRange(termeni.Select(t => RandConditie.Din(t, tipCamp)));
                    return rezultat;
                }
            }
            // Lanț de SAU fără ŞI ori SAU înăuntru: câte un rând pe termen.
            else if (arbore is ExpresieSau)
            {
                var termeni = Fil<ExpresieSau>(arbore, f => (f.Stanga, f.Dreapta));
                // An OR chain is split only if no term holds an AND or an OR, so rows joined by OR
                // never hide a mixed group.
                if (termeni.All(t => !Contine<ExpresieSi>(t) && !Contine<ExpresieSau>(t)))
                {
                    rezultat.Toate = false;
                    rezultat.Randuri.AddRange(termeni.Select(t => RandConditie.Din(t, tipCamp)));
                    return rezultat;
                }
            }

            // Altfel un singur rând: expresia scrisă întreagă când e un amestec
            // de ŞI/SAU, ori condiția citită ca atare.
            rezultat.Randuri.Add(arbore is ExpresieSi or ExpresieSau
                ? new RandConditie { Tip = TipRandConditie.Expresie, Text = ExpresieRegula.Scrie(arbore) }
                : RandConditie.Din(arbore, tipCamp));
            return rezultat;
        }

        /// <summary>Desface recursiv nodurile de tip T în lista termenilor lor.</summary>
        private static List<Expresie> Fil<T>(Expresie e, Func<T, (Expresie, Expresie)> parti) where T : Expresie
        {
            // Any node that is not a T ends the descent and becomes one term, even if a node of
            // another type below it contains T.
            if (!(e is T t))
                return [e];
            var (s, d) = parti(t);
            var lista = Fil(s, parti);
            lista.AddRange(Fil(d, parti));
            return lista;
        }

        /// <summary>
        /// Scrie condiția din rândurile complete, legate cu ŞI sau cu SAU după
        /// <see cref="Toate"/>.
        /// </summary>
        public string CatreText()
        {
            // Incomplete rows are left out without error, so a half-filled row never reaches the
            // written condition.
            var expr = Randuri.Where(r => r.EsteComplet).Select(r => r.CatreExpresie()).ToList();
            // With no complete rows the result is the value of baa.cal.v(), not an expression.
            if (expr.Count == 0)
                return baa.cal.v();
            Expresie arbore = expr[0];
            // The tree is built left-deep, so rows r1, r2, r3 give ((r1 op r2) op r3), the same
            // shape that Fil flattens back into r1, r2, r3.
            for (int i = 1; i < expr.Count; i++)
                arbore = Toate ? (Expresie)new ExpresieSi(arbore, expr[i]) : new ExpresieSau(arbore, expr[i]);
            return ExpresieRegula.Scrie(arbore);
        }

        /// <summary><c>true</c> = rândurile legate cu ŞI; <c>false</c> = legate cu SAU.</summary>
        public bool Toate { get; set; } = true;

        public List<RandConditie> Randuri { get; } = new();

        /// <summary>Spune dacă arborele lui <paramref name="d"/> conține un nod de tip T.</summary>
        private static bool Contine<T>(Expresie d) where T : Expresie { return ExpresieRegula.Toate(d).Any(e => e is T); }
    }

    #endregion

    #region Valoare a unui rând (literal tastat, sau un instrucțiuni ajungând-o)

    /// <summary>
    /// O valoare dintr-o regulă: gol, text, număr, DA/NU, câmp, apel de funcție
    /// sau expresie liberă, păstrată ca text.
    /// </summary>
    public sealed class ValoareRegula
    {
        /// <summary>
        /// Citește o valoare scrisă. Un literal dă gol, DA/NU, text sau număr;
        /// un câmp dă calea lui; un apel obișnuit dă funcția cu argumentele ei;
        /// orice altceva rămâne expresie, cu textul scris.
        /// </summary>
        public static ValoareRegula Din(string expresie)
        {
            if (string.IsNullOrWhiteSpace(expresie))
                return new() { Tip = TipValoare.Gol };
            switch (ExpresieRegula.CitesteValoarea(expresie))
            {
                // A literal whose source starts with the text from baa.cal.dV(), compared without
                // case, skips this branch and is kept as a free expression with its text.
                case ExpresieLiteral lit when !lit.Sursa.StartsWith(baa.cal.dV(), StringComparison.OrdinalIgnoreCase):
                    switch (lit.Valoare)
                    {
                        case null: return new() { Tip = TipValoare.Gol };
                        case bool b: return new() { Tip = TipValoare.DaNu, DaNu = b };
                        case string s: return new() { Tip = TipValoare.Text, Text = s };
                        // Numbers are formatted with the invariant culture, so 1.5 is always
                        // written with a dot whatever the machine locale.
                        case IFormattable n: return new() { Tip = TipValoare.Numar, Text = n.ToString(null, System.Globalization.CultureInfo.InvariantCulture) };
                    }
                    // A literal of any other value type falls through here and is kept as a free
                    // expression.
                    break;
                case ExpresieCamp { Cale: var cale }:
                    return new() { Tip = TipValoare.Camp, Cale = cale };
                // Only calls with Dyn false become a Functie value; the others stay free
                // expressions, so their text is not rebuilt from parts.
                case ExpresieApel { Dyn: false } dn:
                    return new() { Tip = TipValoare.Functie, Functie = dn.Functie, Argumente = dn.Argumente.Select(ExpresieRegula.Scrie).ToList() };
            }
            // The trimmed source text is kept, not a rewritten form, so the user's spelling
            // survives a round trip.
            return new() { Tip = TipValoare.Expresie, Text = expresie.Trim() };
        }

        /// <summary>Formula de model — literal, cale, sau expresie.</summary>
        public string CatreExpresie() => Tip switch
        {
            TipValoare.Text => ExpresieRegula.Text(Text ?? baa.cal.v()),
            TipValoare.Numar => NumarCurat(Text),
            TipValoare.DaNu => DaNu ? baa.cal.dy() : baa.cal.dZ(),
            TipValoare.Gol => baa.cal.dY(),
            TipValoare.Camp => (Cale ?? baa.cal.v()).Trim(),
            TipValoare.Functie => (Functie ?? baa.cal.v()).Trim() + baa.cal.ap() + string.Join(baa.cal.aQ(), Argumente.Select(a => a.Trim())) + baa.cal.aq(),
            _ => (Text ?? baa.cal.v()).Trim(),
        };

        /// <summary>
        /// Numărul scris cu punct zecimal (virgula devine punct); dacă nu e număr,
        /// textul e scris ca literal text.
        /// </summary>
        public static string NumarCurat(string? text)
        {
            // A comma becomes a dot before parsing, so "2,5" is written as 2.5; text that still
            // fails to parse, such as "abc", is written as a quoted text literal built from the
            // original untrimmed text.
            string t = (text ?? baa.cal.v()).Trim().Replace(',', '.');
            return double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) ? t : ExpresieRegula.Text(text ?? baa.cal.v());
        }

        public TipValoare Tip { get; set; }

        /// <summary>Textul valorii (pentru Text, Numar și Expresie).</summary>
        public string Text { get; set; } = baa.cal.v();

        /// <summary>Valoarea pentru DaNu.</summary>
        public bool DaNu { get; set; }

        /// <summary>Calea câmpului — pentru Camp.</summary>
        public string Cale { get; set; } = baa.cal.v();

        /// <summary>Numele funcției — pentru Functie.</summary>
        public string Functie { get; set; } = baa.cal.v();

        /// <summary>
        /// Each argument is kept as written text and is trimmed only when the call is written out.
        /// </summary>
        public List<string> Argumente { get; set; } = new();
    }

    #endregion

    #region Nodul
    public sealed class NodRegula
    {
        public NodRegula(TipNodRegula tip) => Tip = tip;

        public TipNodRegula Tip { get; }

        public bool Activ { get; set; } = true;

        /// <summary>Condiția unui nod Daca.</summary>
        public string Conditie { get; set; } = baa.cal.v();

        /// <summary>Colecția parcursă de un nod PentruFiecare.</summary>
        public string Colectie { get; set; } = baa.cal.v();

        /// <summary>Ținta unui nod Seteaza.</summary>
        public string Tinta { get; set; } = baa.cal.v();

        /// <summary>Valoarea unui nod Seteaza — expresie ori literal.</summary>
        public string Valoare { get; set; } = baa.cal.v();

        /// <summary>Funcția unui nod Apeleaza.</summary>
        public string Functie { get; set; } = baa.cal.v();

        /// <summary>Argumentele unui nod Apeleaza, ca text.</summary>
        public string Argumente { get; set; } = baa.cal.v();

        /// <summary>Textul unui Mesaj, titlul unei Sectiune sau textul unui Comentariu.</summary>
        public string Text { get; set; } = baa.cal.v();

        /// <summary>Severitatea unui Mesaj.</summary>
        public string Severitate { get; set; } = baa.cal.EF();

        /// <summary>Atributele XML pe care editorul nu le cunoaște, păstrate neschimbate.</summary>
        public List<XAttribute> AlteAtribute { get; } = new();

        /// <summary>
        /// Only Daca and PentruFiecare nodes are blocks; the code here does not stop other node
        /// types from getting children.
        /// </summary>
        public List<NodRegula> Copii { get; } = new();

        public string? Descriere { get; set; }

        /// <summary>Elementul XML din care a fost citit nodul.</summary>
        public XElement? Xml { get; set; }

        /// <summary>Comentariile XML dinaintea acestei secțiuni; null dacă nu există.</summary>
        internal List<string>? ComentariiSectiune { get; set; }

        /// <summary>Titlul cu care a fost citită secțiunea; null la o secțiune nouă.</summary>
        internal string? TitluSectiuneOriginal { get; set; }

        /// <summary>Spune dacă nodul are copii (e Daca sau PentruFiecare).</summary>
        public bool EsteBloc => Tip is TipNodRegula.Daca or TipNodRegula.PentruFiecare;

        /// <summary>Spune dacă nodul se scrie ca element XML (nu e Sectiune sau Comentariu).</summary>
        public bool EsteElement => Tip is not (TipNodRegula.Sectiune or TipNodRegula.Comentariu);

        public string NumeElement => Tip switch
        {
            TipNodRegula.Daca => XmlConstante.TagDacaLC,
            TipNodRegula.PentruFiecare => XmlConstante.TagPentruFiecareLC,
            TipNodRegula.Seteaza => XmlConstante.TagSeteazaLC,
            TipNodRegula.Apeleaza => XmlConstante.TagApeleazaLC,
            TipNodRegula.Mesaj => XmlConstante.TagMesajLC,
            TipNodRegula.Necunoscut => Xml?.Name.LocalName ?? baa.cal.EI(),
            _ => baa.cal.v(),
        };

        /// <summary>Clona nodul (copii și toate).</summary>
        public NodRegula Cloneaza()
        {
            var copie = new NodRegula(Tip);
            copie.PreiaDe(this);
            return copie;
        }

        /// <summary>
        /// Înlocuiește conținutul acestui nod cu o copie a conținutului lui
        /// <paramref name="altul"/>. Nodurile trebuie să aibă același <see cref="Tip"/>.
        /// </summary>
        public void PreiaDe(NodRegula altul)
        {
            // Tip is read-only and fixed at construction, so copying across types is refused
            // instead of leaving fields that make no sense for this node type.
            if (altul.Tip != Tip)
                throw new System.InvalidOperationException(baa.cal.Ei() + altul.Tip + baa.cal.EJ() + Tip + baa.cal.az());
            // Copying a node onto itself returns early; without this the Clear calls below would
            // empty the lists before they are copied.
            if (ReferenceEquals(altul, this))
                return;
            Descriere = altul.Descriere;
            Activ = altul.Activ;
            Conditie = altul.Conditie;
            Colectie = altul.Colectie;
            Tinta = altul.Tinta;
            Valoare = altul.Valoare;
            Functie = altul.Functie;
            Argumente = altul.Argumente;
            Text = altul.Text;
            Severitate = altul.Severitate;
            AlteAtribute.Clear();
            // Attributes, children and the XML element are deep-copied, so editing the copy never
            // changes the source node or its XML.
            AlteAtribute.AddRange(altul.AlteAtribute.Select(a => new XAttribute(a)));
            Copii.Clear();
            Copii.AddRange(altul.Copii.Select(c => c.Cloneaza()));
            Xml = altul.Xml != null ? new XElement(altul.Xml) : null;
            ComentariiSectiune = altul.ComentariiSectiune?.ToList();
            TitluSectiuneOriginal = altul.TitluSectiuneOriginal;
        }

        /// <summary>Parcurge nodul și descendenții, în ordine DFS.</summary>
        public IEnumerable<NodRegula> CuDescendenti()
        {
            // Pre-order traversal: a parent is yielded before its children, and children keep
            // their list order.
            yield return this;
            foreach (var c in Copii)
                foreach (var x in c.CuDescendenti())
                    yield return x;
        }

        public static NodRegula Daca(string conditie) => new(TipNodRegula.Daca) { Conditie = conditie };

        public static NodRegula PentruFiecare(string colectie) => new(TipNodRegula.PentruFiecare) { Colectie = colectie };

        public static NodRegula Seteaza(string tinta, string valoare) => new(TipNodRegula.Seteaza) { Tinta = tinta, Valoare = valoare };

        public static NodRegula Apeleaza(string functie, string argumente = "") =>
            new(TipNodRegula.Apeleaza) { Functie = functie, Argumente = argumente };

        public static NodRegula Mesaj(string text, string severitate = "Info") =>
            new(TipNodRegula.Mesaj) { Text = text, Severitate = severitate };

        public static NodRegula Sectiune(string titlu) => new(TipNodRegula.Sectiune) { Text = titlu };

        /// <summary>Nod de comentariu cu textul dat în <see cref="Text"/>.</summary>
        public static NodRegula Comentariu(string text) => new(TipNodRegula.Comentariu) { Text = text };
    }

    #endregion
