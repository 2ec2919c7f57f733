using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>
/// Aspectul vizual general al unei fețe.
/// </summary>
public sealed record AspectFata
{
    /// <summary>
    /// Culorile de fundal care se regăsesc pe față.
    /// </summary>
    public IReadOnlyList<string> Fundal { get; init; } = [];

    /// <summary>
    /// Modelul feței, dacă se precizează.
    /// </summary>
    public string? Model { get; init; }

    /// <summary>
    /// Ghiloșele de siguranță, dacă se precizează.
    /// </summary>
    public string? Ghilose { get; init; }

    /// <summary>
    /// Cerneala cu care e redactat textul principal.
    /// </summary>
    public string? Cerneala { get; init; }

    /// <summary>
    /// Eticheta feței.
    /// </summary>
    public string? Eticheta { get; init; }
}

/// <summary>
/// Detaliile uneia din fețele unei variante de tip de act.
/// </summary>
public sealed record FataTipAct
{
    /// <summary>
    /// Aspectul vizual general.
    /// </summary>
    public AspectFata? Aspect { get; init; }

    /// <summary>
    /// Elementele tipărite pe față.
    /// </summary>
    public required IReadOnlyList<ElementTiparit> Elemente { get; init; }
}

/// <summary>
/// Un element tipărit: text, valoare ori grafică.
/// </summary>
public sealed record ElementTiparit
{
    /// <summary>
    /// Tipul elementului: <see cref="TipElement.Text"/>, <see cref="TipElement.Valoare"/> ori
    /// <see cref="TipElement.Grafica"/>.
    /// </summary>
    public required TipElement Tip { get; init; }

    /// <summary>
    /// Identificatorul elementului, dacă e dat explicit.
    /// </summary>
    public string? Id { get; init; }

    /// <summary>
    /// Chenarul elementului pe pagină, în milimetri.
    /// </summary>
    public required RegiuneMm Regiune { get; init; }

    /// <summary>
    /// Textul static — pentru <see cref="TipElement.Text"/>.
    /// </summary>
    public string? Text { get; init; }

    /// <summary>
    /// Schița valorii — pentru <see cref="TipElement.Valoare"/>.
    /// </summary>
    public string? Sablon { get; init; }

    /// <summary>
    /// Tipul graficii — pentru elementele <see cref="TipElement.Grafica"/>.
    /// </summary>
    public TipGrafica? Grafica { get; init; }

    /// <summary>
    /// Modelul elementului, dacă se precizează.
    /// </summary>
    public string? Model { get; init; }

    /// <summary>
    /// Rolul fontului elementului.
    /// </summary>
    public RolFont? Font { get; init; }

    /// <summary>
    /// Ajustările de stil ale textului.
    /// </summary>
    public IReadOnlyList<string> Stil { get; init; } = [];

    /// <summary>
    /// Culoarea elementului.
    /// </summary>
    public string? Culoare { get; init; }

    /// <summary>
    /// Alinierea textului.
    /// </summary>
    public Aliniere Aliniere { get; init; }

    /// <summary>
    /// Numărul de rânduri ale elementului; implicit unul.
    /// </summary>
    public int Randuri { get; init; } = 1;

    /// <summary>
    /// Rotirea elementului, în grade.
    /// </summary>
    public int RotireGrade { get; init; }

    /// <summary>
    /// Așezarea adresei, pentru elementele ce o conțin.
    /// </summary>
    public AsezareAdresa? Adresa { get; init; }

    /// <summary>
    /// Indicația de opționalitate a elementului.
    /// </summary>
    public double? Optional { get; init; }

    /// <summary>
    /// Grupul din care face parte elementul.
    /// </summary>
    public string? Grup { get; init; }

    /// <summary>
    /// Schița <see cref="Sablon"/> descompusă; nu se serializează.
    /// </summary>
    [JsonIgnore]
    public SablonValoare? SablonDescompus { get; init; }

    /// <summary>
    /// Câmpurile referite de schița descompusă.
    /// </summary>
    public IReadOnlyList<string> Campuri => SablonDescompus?.Campuri ?? Array.Empty<string>();

    /// <summary>
    /// Identificatorul elementului: <see cref="Id"/> ori, în lipsă, câmpurile unite prin „_”.
    /// </summary>
    public string? IdEfectiv => Id ?? (Campuri.Count > 0 ? string.Join("_", Campuri) : null);

    /// <summary>
    /// Descrierea scurtă a elementului.
    /// </summary>
    public string Descriere => Tip switch
    {
        TipElement.Text => "textul „" + Text?.Replace('\n', ' ') + "”",
        TipElement.Valoare => "valoarea „" + Sablon + "”",
        _ => $"grafica „{Grafica}”",
    };

    /// <summary>
    /// Without SetsRequiredMembers, Tip and Regiune stay compulsory both in initializers and for
    /// System.Text.Json, while every other member keeps its default: Randuri is 1, RotireGrade is
    /// 0, Stil is empty, and Aliniere is the enum's zero value. SablonDescompus is JsonIgnore, so
    /// it is null after deserialization until code sets it explicitly. While it is null, Campuri is
    /// empty and IdEfectiv falls back to Id alone, possibly null. Once it is set, IdEfectiv still
    /// prefers Id when one is given. Otherwise the fields are joined, so fields ["nume", "prenume"]
    /// give "nume_prenume". Descriere treats every Tip other than Text and Valoare as graphics. For
    /// Text it replaces line breaks with spaces, so a two-line label reads on one line. A null Text
    /// or Sablon yields empty quotes rather than an exception.
    /// </summary>
    public ElementTiparit() { }
}
