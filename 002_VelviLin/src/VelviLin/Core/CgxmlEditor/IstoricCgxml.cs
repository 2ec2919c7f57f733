using System.Collections;

namespace VelviLin.Core.CgxmlEditor;

/// <summary>
/// Istoricul de anulare și refacere al unui document. Un pas cuprinde tot ce s-a schimbat între
/// <see cref="IncepeGrup"/> și <see cref="IncheieGrup"/>: un câmp și ce a schimbat el mai departe,
/// o mutare de contur, o entitate adăugată sau ștearsă.
/// </summary>
public sealed class IstoricCgxml
{
    private abstract record Intrare(EntitateVM Entitate, string Descriere)
    {
        public abstract void Aplica(bool inapoi);
        public virtual EntitateVM Tinta(bool inapoi) => Entitate;
    }

    private sealed record IntrareCamp(Camp Camp, object Inainte, object Dupa)
        : Intrare(Camp.Entitate, Camp.Eticheta)
    {
        public override void Aplica(bool inapoi) => Camp.AplicaStarea(inapoi ? Inainte : Dupa);
    }

    private sealed record IntrareContur(ConturVM Contur, IReadOnlyList<PunctPlan> Inainte, IReadOnlyList<PunctPlan> Dupa, string Eticheta)
        : Intrare(Contur.Entitate, Eticheta)
    {
        public override void Aplica(bool inapoi) => Contur.SeteazaProvizoriu(inapoi ? Inainte : Dupa);
    }

    private sealed record IntrareColectie(IList Colectie, EntitateVM Element, int Pozitie, bool Adaugat, EntitateVM Parinte,
        string Eticheta, DocumentCgxmlVM Document) : Intrare(Element, Eticheta)
    {
        public override void Aplica(bool inapoi)
        {
            // Anularea unei adăugări scoate elementul; a unei ștergeri îl pune la loc, pe poziția lui.
            if (Adaugat == inapoi) Colectie.Remove(Element);
            else Colectie.Insert(Math.Min(Pozitie, Colectie.Count), Element);
            Document.Adnoteaza(Parinte);
        }

        public override EntitateVM Tinta(bool inapoi) => Adaugat == inapoi ? Parinte : Element;
    }

    private readonly DocumentCgxmlVM _document;
    private readonly Stack<List<Intrare>> _anulare = new();
    private readonly Stack<List<Intrare>> _refacere = new();
    private List<Intrare> _grup;
    private int _adancime;

    public IstoricCgxml(DocumentCgxmlVM document) => _document = document;

    /// <summary>Înregistrează numai cât e activ: construcția documentului nu intră în istoric.</summary>
    public bool Activ { get; set; }

    /// <summary>True cât se aplică un pas anulat sau refăcut.</summary>
    public bool SeAplica { get; private set; }

    public bool PoateAnula => _anulare.Count > 0;
    public bool PoateReface => _refacere.Count > 0;
    public string DescriereAnulare => PoateAnula ? _anulare.Peek()[0].Descriere : null;
    public string DescriereRefacere => PoateReface ? _refacere.Peek()[0].Descriere : null;

    public event Action Schimbat;

    public void IncepeGrup()
    {
        if (_adancime++ == 0) _grup = new List<Intrare>();
    }

    public void IncheieGrup()
    {
        if (_adancime == 0 || --_adancime > 0) return;
        List<Intrare> grup = _grup;
        _grup = null;
        if (grup.Count == 0) return;
        _anulare.Push(grup);
        _refacere.Clear();
        Schimbat?.Invoke();
    }

    public void Inregistreaza(Camp camp, object inainte, object dupa) => Adauga(new IntrareCamp(camp, inainte, dupa));

    public void Inregistreaza(ConturVM contur, IReadOnlyList<PunctPlan> inainte, IReadOnlyList<PunctPlan> dupa, string eticheta)
        => Adauga(new IntrareContur(contur, inainte, dupa, eticheta));

    public void Inregistreaza(IList colectie, EntitateVM element, int pozitie, bool adaugat, EntitateVM parinte, string eticheta)
        => Adauga(new IntrareColectie(colectie, element, pozitie, adaugat, parinte, eticheta, _document));

    private void Adauga(Intrare intrare)
    {
        if (!Activ || SeAplica) return;
        IncepeGrup();
        _grup.Add(intrare);
        IncheieGrup();
    }

    /// <summary>Anulează ultimul pas; întoarce entitatea atinsă și descrierea pasului.</summary>
    public (EntitateVM, string)? Anuleaza() => Muta(_anulare, _refacere, true);

    public (EntitateVM, string)? Reface() => Muta(_refacere, _anulare, false);

    private (EntitateVM, string)? Muta(Stack<List<Intrare>> din, Stack<List<Intrare>> spre, bool inapoi)
    {
        if (din.Count == 0 || _adancime > 0) return null;
        List<Intrare> pas = din.Pop();
        SeAplica = true;
        try
        {
            // Înapoi în ordine inversă, ca fiecare intrare să găsească starea de după ea.
            foreach (Intrare intrare in inapoi ? Enumerable.Reverse(pas) : pas) intrare.Aplica(inapoi);
        }
        finally
        {
            SeAplica = false;
        }
        spre.Push(pas);
        Schimbat?.Invoke();
        return (pas[0].Tinta(inapoi) ?? _document, pas[0].Descriere);
    }
}
