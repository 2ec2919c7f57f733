using System.Runtime.CompilerServices;

namespace RuleEngine;

// Compara doua structuri de <regula> si colecteaza, in ordine, numai diferentele:
// fragmentul introdus, varianta inlocuita sau fragmentul sters.

public sealed class DiferentaReguli
{
    /// <summary>
    /// The kind of difference decides which node properties are set and how Aplica handles the
    /// entry.
    /// </summary>
    public required TipDiferentaReguli Tip { get; init; }

    // Calea semantica a nodului (sectiuni si blocuri).
    public required string Locatie { get; init; }

    // Nodul din varianta de pe server; null pentru TipDiferentaReguli.DoarInCopie.
    public NodRegula? NodServer { get; init; }

    // Nodul din varianta actuala (copia); null pentru TipDiferentaReguli.DoarPeServer.
    public NodRegula? NodCopie { get; init; }

    // Contextul in care se afla acest nod.
    public required ContextRegula Context { get; init; }

    // Nodul-predecesor (al copiei) dupa care lipsea acest nod - folosit la inserare.
    internal NodRegula? DupaNodCopie { get; set; }

    // Lista in care se gaseste nodul-copie (locul unde se aplica o modificare).
    internal List<NodRegula> ListaCopie { get; init; } = new();
}

public static class ComparatieReguli
{
    /// <summary>
    /// Compara recursiv nodurile celor doua fisiere de reguli. Returneaza in ordine
    /// ce s-a introdus, ce s-a inlocuit si ce s-a sters.
    /// </summary>
    public static List<DiferentaReguli> Compara(FisierReguli copie, FisierReguli original)
    {
        List<DiferentaReguli> rezultat = new();
        Compara(copie.Noduri, original.Noduri, papr.acd(), ContextRegula.Document, rezultat);
        return rezultat;
    }

    private static void Compara(List<NodRegula> copii,
                                List<NodRegula> originale,
                                string locatieParinte,
                                ContextRegula context,
                                List<DiferentaReguli> rezultat)
    {
        var perechi = AlinierePesteSecventa(copii, originale);
        var locatie = locatieParinte;
        NodRegula? dupaNodCopie = null;
        var curentCopii = 0;
        var curentOriginale = 0;
        // The trailing (Count, Count) pair acts as an end marker. It makes the two loops below
        // report the unmatched nodes left after the last real match.
        foreach (var potrivire in perechi.Append((Copii: copii.Count, Originale: originale.Count)))
        {
            // Elemente doar in varianta actuala - inainte de aceasta potrivire:
            while (curentCopii < potrivire.Copii)
            {
                var nodInPlus = copii[curentCopii];
                // A section in the copy also sets the location reported for the nodes that follow
                // it.
                if (nodInPlus.Tip == TipNodRegula.Sectiune) locatie = Alatura(locatieParinte, nodInPlus.Text);
                rezultat.Add(new DiferentaReguli
                {
                    Tip = TipDiferentaReguli.DoarInCopie,
                    Locatie = locatie,
                    NodCopie = nodInPlus, Context = context, ListaCopie = copii,
                });
                curentCopii++;
            }

            // Elemente doar in varianta recomandata:
            while (curentOriginale < potrivire.Originale)
            {
                var nodOriginal = originale[curentOriginale];
                rezultat.Add(new DiferentaReguli
                {
                    Tip = TipDiferentaReguli.DoarPeServer,
                    Locatie = locatie, NodServer = nodOriginal, Context = context,
                    ListaCopie = copii, DupaNodCopie = dupaNodCopie,
                });
                curentOriginale++;
            }

            // Only the end marker reaches this index. Every real match has indices inside both
            // lists.
            if (potrivire.Copii >= copii.Count) break;   // nu mai exista potrivire reala
            if (potrivire.Originale >= originale.Count)
            {
                return;
            }

            var nodCopie = copii[potrivire.Copii];
            var nodOrig = originale[potrivire.Originale];

            if (nodCopie.Tip == TipNodRegula.Sectiune)
                locatie = Alatura(locatieParinte, nodCopie.Text);

            if (!ArataEchivalent(nodCopie, nodOrig))
            {
                // The comparison descends only when the two blocks match with their children
                // ignored and at least one side has nested structure. Otherwise the whole node is
                // reported as changed.
                if (nodCopie.EsteBloc && PermitCoborarea(nodCopie, nodOrig) &&
                    (Clasificat(nodCopie) || Clasificat(nodOrig)))
                {
                        // Only a for-each block changes the context for its children. Other blocks
                        // pass the current context through.
                        var contextInterior = nodCopie.Tip == TipNodRegula.PentruFiecare
                            ? CatalogReguli.ContextInterior(nodCopie.Colectie, context)
                            : context;
                        Compara(nodCopie.Copii, nodOrig.Copii,
                                Alatura(locatie, MarcajNod(nodCopie, context)), contextInterior, rezultat);
                }
                else
                {
                    rezultat.Add(new DiferentaReguli
                    {
                        Tip = TipDiferentaReguli.Diferita,
                        Locatie = locatie,
                        NodCopie = nodCopie, NodServer = nodOrig, Context = context,
                        ListaCopie = copii,
                    });
                }
            }

            // Later server-only nodes in this list record this matched copy node as the node they
            // go after.
            dupaNodCopie = nodCopie;
            curentCopii = potrivire.Copii + 1;
            curentOriginale = potrivire.Originale + 1;
        }
    }

    private static bool Clasificat(NodRegula nod)
        => nod.Copii.Any(copil => copil.EsteBloc ||
                                   (copil.EsteElement && !string.IsNullOrWhiteSpace(copil.Descriere)));

    private static string Alatura(string? stanga, string dreapta)
        => string.IsNullOrWhiteSpace(stanga) ? dreapta.Trim() : stanga + papr.acf() + dreapta.Trim();

    private static string MarcajNod(NodRegula nod, ContextRegula context)
        => string.IsNullOrWhiteSpace(nod.Descriere)
            ? DescriereRegula.Rezumat(nod, context)
            : nod.Descriere.Trim();

    /// <summary>
    /// Alineaza doua secvente de noduri prin LCS. Returneaza perechile de
    /// indici coincidente, in ordine.
    /// </summary>
    private static List<(int Copii, int Originale)> AlinierePesteSecventa(List<NodRegula> copii, List<NodRegula> originale)
    {
        string[] cheiCopii = copii.Select(CheieAliniere).ToArray();
        string[] cheiOriginale = originale.Select(CheieAliniere).ToArray();

        var lcs = new int[cheiCopii.Length + 1, cheiOriginale.Length + 1];
        // The table is filled from the end. lcs[i, j] is the length of the longest common
        // subsequence of the key suffixes starting at i and j. For keys A,B,C and A,C, lcs[0, 0]
        // is 2.
        for (var i = cheiCopii.Length - 1; i >= 0; i--)
            for (var j = cheiOriginale.Length - 1; j >= 0; j--)
                lcs[i, j] = cheiCopii[i] == cheiOriginale[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

        var rezultat = new List<(int Copii, int Originale)>();
        int i2 = 0, j2 = 0;
        while (i2 < cheiCopii.Length && j2 < cheiOriginale.Length)
        {
            if (cheiCopii[i2] == cheiOriginale[j2])
            {
                rezultat.Add((i2, j2));
                i2++;
                j2++;
            }
            else if (lcs[i2 + 1, j2] >= lcs[i2, j2 + 1]) i2++;
            else j2++;
        }
        return rezultat;
    }

    /// <summary>
    /// Elements with a description are keyed by type plus description. A described element whose
    /// body changed still pairs up and is reported as changed, not as one removal plus one
    /// insertion.
    /// </summary>
    private static string CheieAliniere(NodRegula nod)
    {
        if (nod.EsteElement && !string.IsNullOrWhiteSpace(nod.Descriere))
            return $"{nod.Tip}{papr.acz()}{Norm(nod.Descriere)}";
        return nod.Tip switch
        {
            TipNodRegula.Daca => $"{nod.Tip}{papr.abn()}{Norm(nod.Conditie)}",
            TipNodRegula.PentruFiecare => $"{nod.Tip}{papr.abn()}{Norm(nod.Colectie)}",
            TipNodRegula.Seteaza => $"{nod.Tip}{papr.abn()}{Norm(nod.Tinta)}",
            TipNodRegula.Apeleaza => $"{nod.Tip}{papr.abn()}{Norm(nod.Functie)}",
            TipNodRegula.Mesaj => $"{nod.Tip}{papr.abn()}{Norm(nod.Text)}",
            TipNodRegula.Necunoscut => $"{nod.Tip}{papr.abn()}{Norm(nod.Xml?.ToString())}",
            _ => $"{nod.Tip}{papr.abn()}{Norm(nod.Text)}"
        };
    }

    /// <summary>
    /// Whitespace runs collapse to one space and the text is upper-cased. "  set   x " and "SET X"
    /// therefore give the same key.
    /// </summary>
    private static string Norm(string? text)
        => string.Join(' ', (text ?? papr.acd()).Split(default(char[]), StringSplitOptions.RemoveEmptyEntries))
                 .ToUpperInvariant();

    private static bool ArataEchivalent(NodRegula copie, NodRegula original)
        => FisierReguli.CatreFragment(new[] { copie }) == FisierReguli.CatreFragment(new[] { original });

    /// <summary>
    /// Doua blocuri permit coborarea in interior daca sunt echivalente atunci cand
    /// se ignora copiii lor.
    /// </summary>
    private static bool PermitCoborarea(NodRegula copie, NodRegula original)
    {
        // The nodes are cloned, so clearing their children leaves the compared trees intact.
        NodRegula copieFaraCopii = copie.Cloneaza();
        NodRegula originalFaraCopii = original.Cloneaza();
        copieFaraCopii.Copii.Clear();
        originalFaraCopii.Copii.Clear();
        return ArataEchivalent(copieFaraCopii, originalFaraCopii);
    }

    #region Aplicare

    /// <summary>
    /// Aplica diferentele: nodurile care difera local se preiau, nodurile lipsa se
    /// insereaza, cele de prisos se sterg, fara schimbarea ordinii copiilor pastrati.
    /// </summary>
    public static void Aplica(IEnumerable<DiferentaReguli> diferente)
    {
        List<DiferentaReguli> toate = diferente.ToList();
        // Changed nodes take the server content in place. Their identity stays the same, so they
        // can still be found as predecessors during insertion.
        foreach (DiferentaReguli diferenta in toate.Where(d => d.Tip == TipDiferentaReguli.Diferita))
            diferenta.NodCopie!.PreiaDe(diferenta.NodServer!);

        // Fiecare nod lipsa se insereaza imediat dupa predecesorul comun; pentru mai multe
        // noduri lipsa consecutive, al doilea si urmatoarele se insereaza dupa cel inserat
        // imediat anterior (urmareste ultima pozitie cunoscuta).
        var inseratDupa = new Dictionary<ContextInserare, NodRegula>();
        foreach (DiferentaReguli diferenta in toate.Where(d => d.Tip == TipDiferentaReguli.DoarPeServer))
        {
            var cheie = new ContextInserare(diferenta.ListaCopie, diferenta.DupaNodCopie);
            // Consecutive missing nodes share the same key. After the first insert, the next one
            // goes after the node just inserted. For example, missing X,Y after P are placed as
            // P,X,Y, not P,Y,X.
            NodRegula? inUrmaCunoscut = inseratDupa.TryGetValue(cheie, out NodRegula? valoare) ? valoare : diferenta.DupaNodCopie;

            // A missing predecessor means the node was missing at the start of the list, so it
            // goes first.
            var pozitie = inUrmaCunoscut is null
                ? 0
                : diferenta.ListaCopie.IndexOf(inUrmaCunoscut) + 1;
            // IndexOf returns -1 when the predecessor is absent, which gives 0 here. In that case
            // the node is appended instead of being put first.
            if (inUrmaCunoscut is not null && pozitie == 0)
                pozitie = diferenta.ListaCopie.Count;   // predecesorul nu e in lista: plasare la final

            // A clone is inserted, so the copy never shares nodes with the server tree.
            NodRegula copie = diferenta.NodServer!.Cloneaza();
            diferenta.ListaCopie.Insert(pozitie, copie);
            inseratDupa[cheie] = copie;
        }

        // Removal is by reference. Matched nodes that serve as predecessors are never among the
        // removed ones.
        foreach (DiferentaReguli diferenta in toate.Where(d => d.Tip == TipDiferentaReguli.DoarInCopie))
            diferenta.ListaCopie.Remove(diferenta.NodCopie!);
    }

    /// <summary>
    /// Keys compare by identity. RuntimeHelpers.GetHashCode ignores any Equals or GetHashCode
    /// override on the list or the node.
    /// </summary>
    private readonly record struct ContextInserare(List<NodRegula> Lista, NodRegula? Dupa)
    {
        public bool Equals(ContextInserare alta)
            => ReferenceEquals(Lista, alta.Lista) && ReferenceEquals(Dupa, alta.Dupa);

        public override int GetHashCode()
            => HashCode.Combine(RuntimeHelpers.GetHashCode(Lista),
                                Dupa is null ? 0 : RuntimeHelpers.GetHashCode(Dupa));
    }

    #endregion
}
