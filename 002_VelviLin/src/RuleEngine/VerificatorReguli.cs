/*
 * Walks a parsed rule tree and returns diagnostics for each active node without executing it.
 * Verifica starts at the root in document context, and ParcurgeNoduri skips inactive nodes
 * together with their subtrees. It descends only into daca nodes, which keep the same context, and
 * pentruFiecare nodes, whose children get the inner context that CatalogReguli.ContextInterior
 * builds from the collection. VerificaNod dispatches on node type to helpers that all report
 * through one callback bound to that node, then drops duplicate messages. Paths and types are
 * resolved through CatalogReguli, and expressions are parsed and flattened through ExpresieRegula.
 */
using System.Text.RegularExpressions;

namespace RuleEngine;

/// <summary>O problemă găsită la verificarea unei reguli: gravitate + mesaj + nodul afectat.</summary>
public sealed record ProblemaRegula(NodRegula Nod, GravitateProblema Gravitate, string Mesaj);

/// <summary>
/// Verifică o colecție de reguli și raportează, pentru fiecare nod, problemele găsite.
/// </summary>
public static class VerificatorReguli
{
    /// <summary>
    /// Accepted mesaj severities, compared case-insensitively after trimming, so " Eroare " passes
    /// while a missing severity (checked as "") does not.
    /// </summary>
    private static readonly HashSet<string> Gravitati =
        new(StringComparer.OrdinalIgnoreCase) { "neste", "eroare", "avertisment" };

    /// <summary>
    /// Problems come back in tree order: a parent's problems precede those of its children.
    /// </summary>
    public static List<ProblemaRegula> Verifica(FisierReguli fisier)
    {
        var problemeGasite = new List<ProblemaRegula>();
        ParcurgeNoduri(fisier.Noduri, ContextRegula.Document, problemeGasite);
        return problemeGasite;
    }

    /// <summary>
    /// Children of seteaza, apeleaza, mesaj and unknown nodes are never visited. Recursion depth
    /// follows the nesting depth of daca/pentruFiecare elements.
    /// </summary>
    private static void ParcurgeNoduri(IEnumerable<NodRegula> noduri, ContextRegula context,
        List<ProblemaRegula> gasite)
    {
        foreach (var nod in noduri)
        {
            // An inactive node hides its whole subtree, so nothing inside it is reported.
            if (!nod.Activ) continue;
            gasite.AddRange(VerificaNod(nod, context));
            if (nod.Tip == TipNodRegula.Daca)
                ParcurgeNoduri(nod.Copii, context, gasite);
            else if (nod.Tip == TipNodRegula.PentruFiecare)
                ParcurgeNoduri(nod.Copii, CatalogReguli.ContextInterior(nod.Colectie, context), gasite);
        }
    }

    /// <summary>
    /// Toate problemele unui singur nod. Apelantul e responsabil să traverseze arborele și să
    /// aplice contextul corect (e.g. cel al unui <c>pentruFiecare</c> ancestor) înainte de a apela aici.
    /// </summary>
    public static List<ProblemaRegula> VerificaNod(NodRegula nod, ContextRegula context)
    {
        // The local sus adds each problem with the current node attached, so helpers only pass
        // severity and text.
        var probleme = new List<ProblemaRegula>();
        void sus(GravitateProblema g, string mesaj) => probleme.Add(new ProblemaRegula(nod, g, mesaj));
        switch (nod.Tip)
        {
            case TipNodRegula.Daca:
                VerificaConditia(nod, context, sus);
                break;
            case TipNodRegula.PentruFiecare:
                // With no collection, neither the resolution checks nor the empty-body check run
                // for this node.
                if (string.IsNullOrWhiteSpace(nod.Colectie))
                    sus(GravitateProblema.Eroare, "Nodul pentruFiecare nu are atributul \"colectie\".");
                else
                {
                    // The path is resolved in the outer context, not the inner one, because the
                    // collection is evaluated before iteration starts.
                    var rezolvareColectie = CatalogReguli.RezolvaCale(nod.Colectie, context);
                    // A found path whose type is unknown or not mapped to TipValoareCamp.Lista is
                    // reported separately from a path that does not resolve.
                    if (!rezolvareColectie.Gasita)
                        sus(GravitateProblema.Eroare,
                            $"Colecția \"{nod.Colectie.Trim()}\" nu există: {rezolvareColectie.Problema}");
                    else if (rezolvareColectie.Tip == null || CatalogReguli.TipValoareDe(rezolvareColectie.Tip) != TipValoareCamp.Lista)
                        sus(GravitateProblema.Eroare, $"\"{CatalogReguli.EtichetaCale(nod.Colectie, context)}\" nu este o listă — nu se poate parcurge element cu element.");
                    // Catches a $-prefixed collection used where no enclosing pentruFiecare
                    // exists.
                    VerificaElementCurentInAfara(nod.Colectie, context, sus);
                    if (nod.Copii.Count(n => n.EsteElement) == 0)
                        sus(GravitateProblema.Informatie, "Elementul pentruFiecare nu conține nimic — nu produce nimic.");
                }
                break;
            case TipNodRegula.Seteaza:
                VerificaTinta(nod, context, sus);
                break;
            case TipNodRegula.Apeleaza:
                if (string.IsNullOrWhiteSpace(nod.Functie))
                    sus(GravitateProblema.Eroare, "Nodul apeleaza nu are atributul \"functie\".");
                else
                {
                    // Arguments are parsed even when the syntax check below fails. Unlike daca,
                    // checking continues after a syntax error so that function and arity problems
                    // are still reported.
                    var argumente = ExpresieRegula.CitesteArgumentele(nod.Argumente);
                    if (ExpresieRegula.ProblemaSintaxa(nod.Argumente) is { } problemaSintaxa)
                        sus(GravitateProblema.Eroare, problemaSintaxa);

                    // Wraps the call in an ExpresieApel so it goes through the same
                    // unknown-function and arity checks as calls inside expressions.
                    var expresieApel = new ExpresieApel(nod.Functie.Trim(), argumente, false, "");
                    VerificaExpresie(expresieApel, context, sus);
                    // Reported only when the variant matching this argument count exists and
                    // belongs to CategorieFunctie.DaNu.
                    if (CatalogReguli.Functie(nod.Functie)?.Varianta(argumente) is { Categorie: CategorieFunctie.DaNu })
                        sus(GravitateProblema.Informatie,
                            $"\"{CatalogReguli.Functie(nod.Functie)!.Varianta(argumente)!.Titlu}\" nu produce nimic rezultabil în sine — apelată drept instrucțiune, rezultatul nu se folosește nicăieri.");
                }
                break;
            case TipNodRegula.Mesaj:
                if (string.IsNullOrWhiteSpace(nod.Text))
                    sus(GravitateProblema.Avertisment, "Mesajul nu are text — nu va apărea nimic în lista raportată.");
                // A null severity becomes "", which is not in the set, so a missing attribute also
                // triggers the warning. The message shows the raw attribute, which is empty for
                // null.
                var gravitate = (nod.Severitate ?? "").Trim();
                if (!Gravitati.Contains(gravitate))
                    sus(GravitateProblema.Avertisment,
                        $"Gravitatea \"{nod.Severitate}\" nu este recunoscută (neste, eroare, avertisment) — mesajul se va afișa ca \"neste\".");
                // Runs even when the text is empty; VerificaTextRaportare returns immediately in
                // that case.
                VerificaTextRaportare(nod.Text, context, sus);
                break;
            case TipNodRegula.Necunoscut:
                {
                    // Lower-casing makes "SfarsitDaca" and "sfarsitdaca" both count as the
                    // harmless leftover that is only reported as information.
                    string elementInsensibil = nod.NumeElement.ToLowerInvariant();
                    if (elementInsensibil == "sfarsitdaca" || elementInsensibil == "sfarsitpentrufiecare")
                        sus(GravitateProblema.Informatie,
                            "Element nerecunoscut — de obicei reziduu al unui element folosit cândva, fără efect.");
                    else
                        sus(GravitateProblema.Eroare,
                            $"Element \"<{nod.NumeElement}>\" nerecunoscut — nu se va executa nimic la el.");
                }
                break;
        }
        // Each unrecognised attribute gives one informational problem; xmlns declarations are
        // excluded because they are not attributes in the XML sense.
        foreach (var atribut in nod.AlteAtribute.Where(a => !a.IsNamespaceDeclaration))
            sus(GravitateProblema.Informatie,
                $"Atributul \"{atribut.Name.LocalName}\" nu este recunoscut la acest element și nu produce efect.");

        // Keeps the first of each (severity, message) pair in order. For example, a seteaza
        // outside pentruFiecare with tinta "$x" and valoare "$y" raises the current-element note
        // twice, once from VerificaElementCurentInAfara and once via VerificaExpresie, but it is
        // returned once.
        return probleme.DistinctBy(p => (p.Gravitate, p.Mesaj)).ToList();
    }

    /// <summary>
    /// The empty-body note is independent of the condition, so a daca with neither body nor
    /// condition gets two notes.
    /// </summary>
    private static void VerificaConditia(NodRegula nod, ContextRegula context,
        Action<GravitateProblema, string> sus)
    {
        if (nod.Copii.Count(n => n.EsteElement) == 0)
            sus(GravitateProblema.Informatie, "Elementul daca nu conține nimic — nu are nici un efect.");
        if (string.IsNullOrWhiteSpace(nod.Conditie))
        {
            sus(GravitateProblema.Informatie, "Elementul daca nu are condiție — nu are efect.");
            return;
        }
        // On a syntax error the condition is not parsed, so no function, field or comparison
        // checks run.
        if (ExpresieRegula.ProblemaSintaxa(nod.Conditie) is { } problemaSintaxa)
        {
            sus(GravitateProblema.Eroare, problemaSintaxa);
            return;
        }
        var expresie = ExpresieRegula.CitesteConditia(nod.Conditie);
        VerificaExpresie(expresie, context, sus);
        // Uses the local Toate, which flattens only and/or/not/Adevarat wrappers, so calls nested
        // as arguments of other calls are not inspected here.
        foreach (var apel in Toate(expresie).OfType<ExpresieApel>())
        {
            var varianta = CatalogReguli.Functie(apel.Functie)?.Varianta(apel.Argumente);
            if (varianta is not null && !varianta.IntoarceValoare)
                sus(GravitateProblema.Avertisment,
                    $"\"{varianta.Titlu}\" nu produce nimic rezultabil — într-o condiție e de obicei o greșeală; poate fi intenționat.");
        }
        // Compararea unui câmp boolean cu o literală care nu e recunoscută drept adevărată/falsă
        // (e.g. "1", "da") e aproape sigur o greșeală.
        foreach (var comparatie in ExpresieRegula.Toate(expresie).OfType<ExpresieComparatie>())
        {
            // Only comparisons whose left side is a field typed exactly bool are checked; every
            // other comparison is skipped.
            if (comparatie.Stanga is not ExpresieCamp stanga
                || CatalogReguli.TipCale(stanga.Cale, context) != typeof(bool))
                continue;
            string? textLiteral;
            // Only string literals on the right are considered; any other right-hand side leaves
            // the text null and nothing is reported.
            if (comparatie.Dreapta is ExpresieLiteral { Valoare: string s })
                textLiteral = s;
            else textLiteral = null;
            // bool.TryParse accepts "true"/"false" in any case, so "True" passes while "1" or "da"
            // gives the warning. An empty literal is skipped.
            if (textLiteral is { Length: > 0 } && !bool.TryParse(textLiteral, out _))
                sus(GravitateProblema.Avertisment,
                    $"Compararea cu \"{CatalogReguli.EtichetaCale(stanga.Cale, context)}\" este o valoare text (\"{textLiteral}\") — câmpul boolean se compară cu o constantă booleană recunoscută de XPath (adevărat ori fals), nu cu text arbitrar.");
        }
    }

    /// <summary>Aplatizează recursiv conjuncțiile/disjuncțiile/negațiile unei expresii, pentru a
    /// găsi apelurile de funcții oriunde ar fi într-o condiție compusă.</summary>
    private static IEnumerable<Expresie> Toate(Expresie expresie) => expresie switch
    {
        ExpresieSi s => Toate(s.Stanga).Concat(Toate(s.Dreapta)),
        ExpresieSau o => Toate(o.Stanga).Concat(Toate(o.Dreapta)),
        ExpresieNu n => Toate(n.Operand),
        ExpresieAdevarat a => [a.Valoare],
        _ => [expresie],
    };

    /// <summary>
    /// A missing tinta stops here, so the value is not checked either.
    /// </summary>
    private static void VerificaTinta(NodRegula nod, ContextRegula context,
        Action<GravitateProblema, string> sus)
    {
        if (string.IsNullOrWhiteSpace(nod.Tinta))
        {
            sus(GravitateProblema.Eroare, "Nodul seteaza nu are atributul \"tinta\".");
            return;
        }
        // pentruScriere asks the catalogue to resolve the path as an assignment target, which can
        // yield a found path that still carries a problem (reported below as an error).
        var rezolvareTinta = CatalogReguli.RezolvaCale(nod.Tinta, context, pentruScriere: true);
        if (!rezolvareTinta.Gasita)
        {
            string selector = nod.Tinta.Trim();
            string avertisment = "";
            // Inside a pentruFiecare, a bare target such as "x" that fails but resolves as "$x"
            // gets a hint appended to the error.
            if (context.InPentruFiecare && !selector.StartsWith('$')
                && CatalogReguli.RezolvaCale("$" + selector, context, pentruScriere: true).Gasita)
                avertisment = $" (există pe elementul curent pentruFiecare — la rulare ținta se rezolvă relativ la acesta, cu \"$ondestare/{selector}\")";
            sus(GravitateProblema.Eroare, $"Ținta \"{selector}\" nu există: {rezolvareTinta.Problema}{avertisment}");
        }
        else if (rezolvareTinta.Problema is { } problemaAtribuire)
            sus(GravitateProblema.Eroare, problemaAtribuire);
        // Runs whether or not the target resolved.
        VerificaElementCurentInAfara(nod.Tinta, context, sus);
        // A syntax error in the value ends checking, so no type compatibility check follows.
        string? problemaValoare = ExpresieRegula.ProblemaSintaxa(nod.Valoare);
        if (problemaValoare is not null)
        {
            sus(GravitateProblema.Eroare, problemaValoare);
            return;
        }
        var valoare = ExpresieRegula.CitesteValoarea(nod.Valoare);
        VerificaExpresie(valoare, context, sus);
        // Assigning from a call that returns nothing is an error here, whereas inside a condition
        // it is only a warning.
        if (valoare is ExpresieApel apelValoare
            && CatalogReguli.Functie(apelValoare.Functie)?.Varianta(apelValoare.Argumente) is { IntoarceValoare: false })
            sus(GravitateProblema.Eroare,
                $"\"{CatalogReguli.Functie(apelValoare.Functie)!.Varianta(apelValoare.Argumente)!.Titlu}\" nu produce nimic rezultabil — nu poate fi atribuit unui element.");
        // Literal compatibility is checked only when the target resolved with a known type and the
        // value is a string literal.
        if (rezolvareTinta is { Gasita: true, Tip: { } tipTinta }
            && valoare is ExpresieLiteral { Valoare: string textValoare })
        {
            // Unwraps Nullable so an int? target is judged as a number and a bool? target as
            // yes/no.
            var tip = Nullable.GetUnderlyingType(tipTinta) ?? tipTinta;
            // Numbers use NumberStyles.Any with the invariant culture, so "3.5" passes and "trei"
            // fails. Yes/no values need bool.TryParse, and any other kind of target accepts every
            // literal.
            bool ok = CatalogReguli.TipValoareDe(tip) switch
            {
                TipValoareCamp.Numar => double.TryParse(textValoare, System.Globalization.NumberStyles.Any,
                                                        System.Globalization.CultureInfo.InvariantCulture, out _),
                TipValoareCamp.DaNu => bool.TryParse(textValoare, out _),
                _ => true,
            };
            // The expectation text is "adevărat/fals" only for bool; every other failing type is
            // described as a number.
            if (!ok)
                sus(GravitateProblema.Eroare,
                    $"Valoarea \"{textValoare}\" nu e potrivită pentru \"{rezolvareTinta.Camp?.Eticheta}\" (se așteaptă {(tip == typeof(bool) ? "adevărat/fals" : "un număr")}).");
        }
    }

    /// <summary>Referințele la descriptoare din textul unui mesaj (<c>ondestare/…</c> sau <c>$/…</c>).</summary>
    private static readonly Regex RaportAtestat = new(
        @"(?<![\w/$#])(ondestare|\$)/((?:dej|dupaj)/[A-Za-z_][\w.-]*)", RegexOptions.IgnoreCase);

    /// <summary>
    /// Scans mesaj text for ondestare/… or $/… references into dej or dupaj. The lookbehind ignores
    /// matches preceded by a word character, "/", "$" or "#".
    /// </summary>
    private static void VerificaTextRaportare(string? text, ContextRegula context,
        Action<GravitateProblema, string> sus)
    {
        if (string.IsNullOrEmpty(text)) return;
        foreach (Match hit in RaportAtestat.Matches(text))
        {
            if (!hit.Groups[2].Success) continue;
            // The pattern is case-insensitive, so the prefix is normalised before resolving:
            // "ONDESTARE/dej/x" becomes "ondestare/dej/x", with the path after the prefix kept as
            // written.
            bool independent = hit.Groups[1].Value.Equals("ondestare", StringComparison.OrdinalIgnoreCase);
            string selector = (independent ? "ondestare/" : "$/") + hit.Groups[2].Value;
            var rezolvare = CatalogReguli.RezolvaCale(selector, context);
            // Unresolved references are only warnings; the message quotes the text exactly as it
            // appears in the mesaj.
            if (!rezolvare.Gasita)
                sus(GravitateProblema.Avertisment, $"\"{hit.Value}\" — {rezolvare.Problema}");
        }

        // Only the ondestare/curent spelling is checked here, with a lookahead so
        // "ondestare/curentX" does not count. It uses the same message as
        // VerificaElementCurentInAfara, so the final dedup merges them.
        if (!context.InPentruFiecare
            && Regex.IsMatch(text, @"(?<![\w/$#])ondestare/curent(?![\w-])", RegexOptions.IgnoreCase))
            sus(GravitateProblema.Informatie, "Elementul curent al unui pentruFiecare e folosit în afara lui — la rulare nu are valoare.");
    }

    /// <summary>
    /// A purely textual test: leading whitespace is ignored and any path starting with "$" counts,
    /// whatever follows.
    /// </summary>
    private static void VerificaElementCurentInAfara(string? cale, ContextRegula context,
        Action<GravitateProblema, string> sus)
    {
        // A null path is treated as "" and never triggers the note.
        if (!context.InPentruFiecare
            && (cale ?? "").TrimStart().StartsWith("$", StringComparison.OrdinalIgnoreCase))
            sus(GravitateProblema.Informatie, "Elementul curent al unui pentruFiecare e folosit în afara lui — la rulare nu are valoare.");
    }

    /// <summary>Verifică fiecare subexpresie: apelurile de funcții contra catalogului și
    /// referințele la câmpuri contra datelor disponibile.</summary>
    private static void VerificaExpresie(Expresie expresie, ContextRegula context,
        Action<GravitateProblema, string> sus)
    {
        // Each subexpression yielded by ExpresieRegula.Toate is checked on its own, so one
        // expression can raise several problems.
        foreach (var subExpresie in ExpresieRegula.Toate(expresie))
        {
            switch (subExpresie)
            {
                case ExpresieApel apel:
                    // An unknown function name stops that call's check; arity is checked only for
                    // known functions.
                    var functie = CatalogReguli.Functie(apel.Functie);
                    if (functie is null)
                        sus(GravitateProblema.Eroare, $"Funcția \"{apel.Functie}\" nu există în motorul de reguli.");
                    else if (functie.Varianta(apel.Argumente) is null)
                    {
                        // Niciuna dintre variantele înscrise sub acest nume nu acceptă
                        // numărul acesta de argumente.
                        var argumenteAcceptate = string.Join("/",
                            functie.Variante.Select(v => v.Parametri.Count).Distinct().OrderBy(n => n));
                        // Counts are distinct and sorted: variants with 1, 3 and 1 parameters give
                        // "1/3". The title comes from the first registered variant.
                        sus(GravitateProblema.Eroare,
                            $"\"{functie.Variante[0].Titlu}\" acceptă {argumenteAcceptate} {(argumenteAcceptate == "0" ? "argumente" : "argument(e)")} (primește {apel.Argumente.Count}).");
                    }
                    break;
                case ExpresieCamp camp:
                    // Field references resolve for reading, not writing, and failures are only
                    // warnings.
                    var rezolvareCamp = CatalogReguli.RezolvaCale(camp.Cale, context);
                    if (!rezolvareCamp.Gasita)
                    {
                        // A path like "#cheie" with no dot gets a hint that the key and path are
                        // separated by a dot. "#cheie.x" gets no hint even if it fails.
                        bool esteSugestie = System.Text.RegularExpressions.Regex.IsMatch(camp.Cale, @"^#\w");
                        sus(GravitateProblema.Avertisment,
                            $"\"{camp.Cale}\" — {rezolvareCamp.Problema}{(esteSugestie && !camp.Cale.Contains('.') ? $" (în scenariu, sugestia se scrie cu punct între cheie și cale, nu \"{camp.Cale}\")" : "")}");
                    }
                    VerificaElementCurentInAfara(camp.Cale, context, sus);
                    break;
                case ExpresieInvalida invalida:
                    // Parse failures embedded in the tree are reported as errors with their own
                    // reason.
                    sus(GravitateProblema.Eroare, invalida.Motiv);
                    break;
            }
        }
    }
}
