using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DocumentManager;

namespace RuleEngine;

/// <summary>
/// Motorul de reguli: executa elementele unui fisier de reguli (daca, pentruFiecare, seteaza,
/// apeleaza, mesaj) peste un document CGXML. Campurile se gasesc dupa nume, prin
/// <see cref="CatalogReguli"/>; functiile sunt cele din <see cref="RuleHelpers"/>.
/// </summary>
public sealed class RuleEngineCompiled
{
    private readonly CGXmlDoc _doc;
    private readonly List<MesajRegula> _rezultate = new();

    /// <summary>Expresiile deja citite, dupa text: o regula din pentruFiecare se citeste o singura data.</summary>
    private readonly Dictionary<string, Expresie?> _conditii = new();
    private readonly Dictionary<string, Expresie> _valori = new();

    public RuleEngineCompiled(CGXmlDoc doc)
    {
        _doc = doc;
    }

    /// <summary>Mesajele regulilor (si erorile la executie) merg si in bara de mesaje a ferestrei.</summary>
    public bool TrimiteInBaraDeMesaje { get; set; } = true;

    /// <summary>Mesajele produse, in ordinea executiei; Sursa e elementul mesaj care le-a produs.</summary>
    public IEnumerable<MesajRegula> Rezultate => _rezultate;

    /// <summary>Elementul curent al unui pentruFiecare (null in afara lui) si contextul lui.</summary>
    private readonly record struct Cadru(ContextRegula Context, object? Element);

    public void ExecuteRulesFromXDocument(XDocument document)
    {
        if (document?.Root == null) return;
        Executa(document.Root.Elements(), new Cadru(ContextRegula.Document, null));
    }

    private void Executa(IEnumerable<XElement> elemente, Cadru cadru)
    {
        foreach (XElement element in elemente)
        {
            // activ="false" opreste elementul cu tot ce contine.
            if (bool.TryParse(((string?)element.Attribute(XmlAtributeUniversale.Activ))?.Trim(), out bool activ) && !activ)
                continue;
            // Elementele cu spatiu de nume nu sunt reguli, ca la citirea fisierului.
            if (element.Name.Namespace != XNamespace.None)
                continue;
            try
            {
                ExecutaElement(element, cadru);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException { InnerException: { } interior }) ex = interior;
                RuleHelpers.Noteaza($"<{element.Name.LocalName}{Atribute(element)}>: {ex.Message}", TrimiteInBaraDeMesaje);
            }
        }
    }

    private void ExecutaElement(XElement element, Cadru cadru)
    {
        switch (element.Name.LocalName.ToLowerInvariant())
        {
            case XmlConstante.TagDacaLC:
                // Un daca fara conditie nu are efect (asa il raporteaza si verificatorul).
                Expresie? conditie = Conditie(Atribut(element, XmlAtributeCunoscute.Conditie));
                if (conditie != null && EsteAdevarat(Evalueaza(conditie, cadru)))
                    Executa(element.Elements(), cadru);
                break;

            case XmlConstante.TagPentruFiecareLC:
            {
                string colectie = Atribut(element, XmlAtributeCunoscute.Colectie);
                object? lista = Citeste(colectie, cadru);
                if (lista is not IEnumerable elementeLista || lista is string) break;
                ContextRegula interior = CatalogReguli.ContextInterior(colectie, cadru.Context);
                // Se parcurge o copie: regulile pot schimba lista.
                foreach (object? item in elementeLista.Cast<object?>().ToList())
                    if (item != null)
                        Executa(element.Elements(), new Cadru(interior, item));
                break;
            }

            case XmlConstante.TagSeteazaLC:
                Seteaza(Atribut(element, XmlAtributeCunoscute.Tinta),
                    Evalueaza(Valoare(Atribut(element, XmlAtributeCunoscute.Valoare)), cadru), cadru);
                break;

            case XmlConstante.TagApeleazaLC:
                Apeleaza(Atribut(element, XmlAtributeCunoscute.Functie).Trim(),
                    ExpresieRegula.CitesteArgumentele(Atribut(element, XmlAtributeCunoscute.Argumente)), cadru);
                break;

            case XmlConstante.TagMesajLC:
            {
                string severitate = Atribut(element, XmlAtributeCunoscute.Severitate).Trim();
                if (severitate.Length == 0) severitate = XmlConstante.SeveritateDefault;
                var mesaj = new MesajRegula(Atribut(element, XmlAtributeCunoscute.Text), severitate, element, cadru.Element ?? _doc);
                _rezultate.Add(mesaj);
                if (TrimiteInBaraDeMesaje)
                    RuleHelpers.InBara(mesaj.Text, mesaj.Severitate);
                break;
            }

            // regula / reguli sunt doar invelisuri: li se executa continutul.
            case XmlConstante.TagRegulaLC:
            case XmlConstante.TagReguliLC:
                Executa(element.Elements(), cadru);
                break;

            // sfarsitdaca, altfel si orice alt element necunoscut nu fac nimic.
        }
    }

    private static string Atribut(XElement element, string nume) => (string?)element.Attribute(nume) ?? "";

    private static string Atribute(XElement element) =>
        string.Concat(element.Attributes().Select(a => " " + a));

    private Expresie? Conditie(string text)
    {
        if (!_conditii.TryGetValue(text, out Expresie? expresie))
            _conditii[text] = expresie = ExpresieRegula.CitesteConditia(text);
        return expresie;
    }

    private Expresie Valoare(string text)
    {
        if (!_valori.TryGetValue(text, out Expresie? expresie))
            _valori[text] = expresie = ExpresieRegula.CitesteValoarea(text);
        return expresie;
    }

    #region Evaluare

    private object? Evalueaza(Expresie expresie, Cadru cadru) => expresie switch
    {
        ExpresieSi si => EsteAdevarat(Evalueaza(si.Stanga, cadru)) && EsteAdevarat(Evalueaza(si.Dreapta, cadru)),
        ExpresieSau sau => EsteAdevarat(Evalueaza(sau.Stanga, cadru)) || EsteAdevarat(Evalueaza(sau.Dreapta, cadru)),
        ExpresieNu nu => !EsteAdevarat(Evalueaza(nu.Operand, cadru)),
        ExpresieComparatie comp => Compara(Evalueaza(comp.Stanga, cadru), comp.Operator, Evalueaza(comp.Dreapta, cadru)),
        ExpresieAdevarat adev => EsteAdevarat(Evalueaza(adev.Valoare, cadru)),
        ExpresieLiteral lit => lit.Valoare,
        ExpresieCamp camp => Citeste(camp.Cale, cadru),
        ExpresieApel apel => Apeleaza(apel.Functie, apel.Argumente, cadru),
        ExpresieInvalida inv => throw new InvalidOperationException(inv.Motiv),
        _ => null
    };

    /// <summary>Valoarea de la capatul caii: din elementul curent sau din document.</summary>
    private object? Citeste(string cale, Cadru cadru)
    {
        RezolvareCale rezolvare = CatalogReguli.RezolvaCale(cale, cadru.Context);
        if (!rezolvare.Gasita)
            throw new InvalidOperationException(rezolvare.Problema);
        object? obiect = rezolvare.DinElement ? cadru.Element : _doc;
        foreach (CampModel segment in rezolvare.Segmente)
        {
            if (obiect == null) return null;
            obiect = CitesteMembru(obiect, segment.Nume);
        }
        return obiect;
    }

    private void Seteaza(string tinta, object? valoare, Cadru cadru)
    {
        RezolvareCale rezolvare = CatalogReguli.RezolvaCale(tinta, cadru.Context, pentruScriere: true);
        if (!rezolvare.Gasita || rezolvare.Problema != null)
            throw new InvalidOperationException(rezolvare.Problema);
        object? obiect = rezolvare.DinElement ? cadru.Element : _doc;
        for (int i = 0; i < rezolvare.Segmente.Count - 1; i++)
        {
            // Un obiect intermediar lipsa (o adresa nula) nu are unde primi valoarea.
            if (obiect == null) return;
            obiect = CitesteMembru(obiect, rezolvare.Segmente[i].Nume);
        }
        if (obiect == null) return;
        string nume = rezolvare.Segmente[^1].Nume;
        Type tip = obiect.GetType();
        if (tip.GetProperty(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) is { } proprietate)
            proprietate.SetValue(obiect, Converteste(valoare, proprietate.PropertyType));
        else if (tip.GetField(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) is { } camp)
            camp.SetValue(obiect, Converteste(valoare, camp.FieldType));
    }

    private static object? CitesteMembru(object obiect, string nume)
    {
        Type tip = obiect.GetType();
        if (tip.GetProperty(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) is { } proprietate
            && proprietate.GetIndexParameters().Length == 0)
            return proprietate.GetValue(obiect);
        return tip.GetField(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(obiect);
    }

    /// <summary>
    /// Apelul unei functii din catalog. Primul parametru care primeste documentul nu apare in
    /// regula: il da motorul.
    /// </summary>
    private object? Apeleaza(string functie, IReadOnlyList<Expresie> argumente, Cadru cadru)
    {
        FunctieRegula f = CatalogReguli.Functie(functie)
            ?? throw new InvalidOperationException($"Funcția \"{functie}\" nu există în motorul de reguli.");
        VariantaFunctie varianta = f.Varianta(argumente)
            ?? throw new InvalidOperationException($"\"{functie}\" nu primește {argumente.Count} argument(e).");
        ParameterInfo[] parametri = varianta.Metoda.GetParameters();
        int cuDocument = parametri.Length - varianta.Parametri.Count;
        object?[] valori = new object?[parametri.Length];
        if (cuDocument == 1) valori[0] = _doc;
        for (int i = 0; i < argumente.Count; i++)
            valori[i + cuDocument] = Converteste(Evalueaza(argumente[i], cadru), parametri[i + cuDocument].ParameterType);
        return varianta.Metoda.Invoke(null, valori);
    }

    /// <summary>Adevarul unei valori: da/nu, un text completat, un numar nenul, o lista cu elemente.</summary>
    private static bool EsteAdevarat(object? valoare) => valoare switch
    {
        null => false,
        bool b => b,
        string s => !string.IsNullOrWhiteSpace(s),
        IEnumerable lista => lista.Cast<object?>().Any(),
        IConvertible c when Numar(c, out double n) => n != 0,
        _ => true
    };

    private static bool Compara(object? stanga, string op, object? dreapta)
    {
        if (op is "===" or "<>")
            return Egale(stanga, dreapta) == (op == "===");
        int? ordine = Numar(stanga, out double a) && Numar(dreapta, out double b) ? a.CompareTo(b)
            : stanga == null || dreapta == null ? null
            : string.Compare(Text(stanga), Text(dreapta), StringComparison.OrdinalIgnoreCase);
        return ordine switch
        {
            null => false,
            int o => op switch { ">" => o > 0, "<" => o < 0, ">=" => o >= 0, _ => o <= 0 }
        };
    }

    /// <summary>Egalitatea a doua valori: un camp necompletat e egal cu textul gol; numerele si
    /// da/nu se compara ca valori, textul fara a tine seama de majuscule.</summary>
    private static bool Egale(object? a, object? b)
    {
        bool golA = a == null || a is string sa && sa.Trim().Length == 0;
        bool golB = b == null || b is string sb && sb.Trim().Length == 0;
        if (golA || golB) return golA == golB;
        if (a is bool || b is bool)
            return Text(a is string ta ? Tipizeaza(ta) : a) == Text(b is string tb ? Tipizeaza(tb) : b);
        if ((a is not string || b is not string) && Numar(a, out double na) && Numar(b, out double nb))
            return na == nb;
        return string.Equals(Text(a).Trim(), Text(b).Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static bool Numar(object? valoare, out double numar)
    {
        numar = 0;
        switch (valoare)
        {
            case null or bool or char: return false;
            case string s:
                return double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out numar);
            case IConvertible c when valoare.GetType().IsPrimitive || valoare is decimal:
                numar = c.ToDouble(CultureInfo.InvariantCulture);
                return true;
            default: return false;
        }
    }

    private static string Text(object? valoare) => valoare switch
    {
        null => "",
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => valoare.ToString() ?? ""
    };

    /// <summary>Valoarea adusa la tipul campului sau al parametrului.</summary>
    private static object? Converteste(object? valoare, Type tip)
    {
        Type baza = Nullable.GetUnderlyingType(tip) ?? tip;
        if (valoare != null && baza.IsInstanceOfType(valoare)) return valoare;
        if (baza == typeof(string)) return valoare == null ? null : Text(valoare);
        if (valoare == null || valoare is string gol && gol.Trim().Length == 0)
            return tip.IsValueType && Nullable.GetUnderlyingType(tip) == null ? Activator.CreateInstance(tip) : null;
        if (baza == typeof(object)) return valoare;
        if (valoare is string text)
            valoare = Tipizeaza(text) ?? throw new InvalidOperationException($"\"{text}\" nu se poate scrie ca {baza.Name}.");
        if (baza == typeof(bool))
            return valoare is bool b ? b : Numar(valoare, out double n) ? n != 0
                : throw new InvalidOperationException($"\"{valoare}\" nu este da/nu.");
        if (baza.IsEnum)
            return Enum.Parse(baza, Text(valoare), ignoreCase: true);
        if (Numar(valoare, out double numar) && (baza.IsPrimitive || baza == typeof(decimal)))
            return Convert.ChangeType(numar, baza, CultureInfo.InvariantCulture);
        throw new InvalidOperationException($"\"{Text(valoare)}\" nu se poate scrie ca {baza.Name}.");
    }

    #endregion

    #region Citirea textului

    /// <summary>
    /// Pozitia primei aparitii a lui <paramref name="separator"/> la nivelul de sus al textului:
    /// nu in ghilimele, nu in apostroafe si nu in paranteze; -1 daca nu apare.
    /// </summary>
    public static int CatLaCandVine(string text, string separator)
    {
        foreach (var (i, c, adancime) in InAfaraGhilimelelor(text, 0))
            if (adancime == 0 && c is not ('(' or ')') && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                return i;
        return -1;
    }

    /// <summary>Pozitia parantezei care o inchide pe cea de la <paramref name="deschisa"/>; -1 daca nu se inchide.</summary>
    public static int CatLaParantezaInchisa(string text, int deschisa)
    {
        foreach (var (i, c, adancime) in InAfaraGhilimelelor(text, deschisa))
            if (c == ')' && adancime == 0) return i;
        return -1;
    }

    /// <summary>
    /// Caracterele textului de la <paramref name="start"/> aflate in afara ghilimelelor si apostroafelor,
    /// fiecare cu adancimea parantezelor de dupa el.
    /// </summary>
    private static IEnumerable<(int i, char c, int adancime)> InAfaraGhilimelelor(string text, int start)
    {
        int adancime = 0;
        char ghilimea = '\0';
        for (int i = start; i < text.Length; i++)
        {
            char c = text[i];
            if (ghilimea != '\0')
            {
                if (c == ghilimea) ghilimea = '\0';
                continue;
            }
            if (c is '\'' or '"')
            {
                ghilimea = c;
                continue;
            }
            if (c == '(') adancime++;
            else if (c == ')') adancime--;
            yield return (i, c, adancime);
        }
    }

    /// <summary>Pozitia operatorului de comparare la nivelul de sus al textului; -1 daca nu apare.</summary>
    public static int CatLaCandApare(string text, string op) => CatLaCandVine(text, op);

    /// <summary>
    /// Argumentele unui apel, ca text: despartite de ';' (sau '|', cum le scrie editorul) aflat
    /// la nivelul de sus, nu in ghilimele si nu in paranteze. Un text gol nu are argumente.
    /// </summary>
    public static IEnumerable<string> CitesteArgumentelePeByte(string text)
    {
        var argumente = new List<string>();
        if (string.IsNullOrWhiteSpace(text)) return argumente;
        int inceput = 0;
        foreach (var (i, c, adancime) in InAfaraGhilimelelor(text, 0))
            if (adancime == 0 && c is ';' or '|')
            {
                argumente.Add(text[inceput..i]);
                inceput = i + 1;
            }
        argumente.Add(text[inceput..]);
        return argumente;
    }

    /// <summary>
    /// Valoarea scrisa in text, cu tipul ei: nimic pentru un text gol, textul dintre ghilimele,
    /// da/nu (true/false), intreg, numar cu punct; altfel textul insusi.
    /// </summary>
    public static object? Tipizeaza(string text)
    {
        string t = (text ?? "").Trim();
        if (t.Length == 0) return null;
        if (t.Length >= 2 && (t[0] == '\'' && t[^1] == '\'' || t[0] == '"' && t[^1] == '"')) return t[1..^1];
        if (bool.TryParse(t, out bool adevar)) return adevar;
        if (t.Equals("da", StringComparison.OrdinalIgnoreCase)) return true;
        if (t.Equals("nu", StringComparison.OrdinalIgnoreCase)) return false;
        if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intreg)) return intreg;
        if (double.TryParse(t.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double real)) return real;
        return t;
    }

    #endregion
}
