namespace VelviLin.CitireActe.ModA.Extragere;

using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Tipuri;

/// <summary>Un element tipărit regăsit în textul detectat, cu poziția lui în mm și în pixeli.</summary>
/// <param name="Rand">Indexul randului detectat.</param>
public sealed record Ancora(
    int IndexElement,
    string Text,
    int Rand,
    int Start,
    int Sfarsit,
    Punct Mm,
    Punct Px,
    double Similaritate,
    bool Acceptata,
    bool Sigura = false);

/// <summary>Un câmp al blancului cu valoarea lui ca text.</summary>
/// <param name="IndexElement">Indexul elementului.</param>
/// <param name="Element">Elementul tipărit (etichetă/chenar).</param>
/// <param name="Linii">Liniile valorii, în ordinea de citire.</param>
public sealed record CampAtribuit(
    int IndexElement,
    ElementTiparit Element,
    IReadOnlyList<LinieCamp> Linii,
    IReadOnlyList<string> Motive)
{
    /// <summary>Textul valorii (linii unite cu spațiu/⏎).</summary>
    public string Text => string.Join(Element.Adresa.HasValue ? "\n" : " ", Linii.Select(l => l.Text));

    /// <summary>Minimul încrederii liniilor (0 dacă nu are linii).</summary>
    public double Incredere => Linii.Count == 0 ? 0.0 : Linii.Min(l => l.Incredere);
}

/// <summary>Rezultatul atribuirii unui brut la un spațiu reper.</summary>
public sealed record RezultatAtribuire(
    string Fata,
    TransformareAfina Transformare,
    IReadOnlyList<Ancora> Ancore,
    double ReziduMm,
    bool AsezareDinDecupaj,
    IReadOnlyDictionary<int, CampAtribuit> Campuri,
    IReadOnlyList<RandDetectat> Mrz,
    IReadOnlyList<RandDetectat> Neatribuite)
{
    /// <summary>Câte ancore au fost acceptate.</summary>
    public int AncoreConfirmate => Ancore.Count(a => a.Acceptata);
}
