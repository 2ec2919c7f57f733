using System;
using System.Xml.Linq;

namespace RuleEngine;

/// <summary>Un set de reguli: de la server (in memorie) sau un fisier .rulexml al sectorului.</summary>
public sealed class SetReguli
{
    public SursaSetReguli Sursa { get; init; }

    public string Nume { get; init; } = "";

    /// <summary>Fisierul de pe sector; null pentru seturile de la server.</summary>
    public string? Cale { get; init; }

    /// <summary>Continutul citit; null daca fisierul nu s-a putut citi (vezi <see cref="EroareCitire"/>).</summary>
    public XDocument? Continut { get; init; }

    public string? EroareCitire { get; init; }

    /// <summary>Starea setului cand sectorul nu are o preferinta salvata.</summary>
    public bool ActivImplicit { get; init; }

    public bool Activ { get; set; }

    public string? Descriere { get; init; }

    /// <summary>Setul de la server din care a fost copiat; null daca nu e o copie.</summary>
    public string? CopieDupa { get; init; }

    /// <summary>Amprenta continutului de la server, luata la copiere.</summary>
    public string? AmprentaSursa { get; init; }

    public DateTime? CopiatLa { get; init; }

    /// <summary>Setul de la server din care s-a copiat exista inca.</summary>
    public bool OriginalExista { get; init; }

    /// <summary>Setul de la server s-a schimbat de la copiere.</summary>
    public bool OriginalSchimbat { get; init; }

    public int NumarReguli { get; init; }

    /// <summary>Setul e o copie de pe sector a unui set de la server.</summary>
    public bool EsteCopie => Sursa == SursaSetReguli.Sector && !string.IsNullOrEmpty(CopieDupa);

    /// <summary>Cheia setului in setari-reguli.xml: numele, pentru server; numele fisierului, pentru sector.</summary>
    public static string Cheie(SursaSetReguli sursa, string nume) => nume;

    /// <summary>Cheia acestui set in setari-reguli.xml.</summary>
    public string Cheie() => Cheie(Sursa, Sursa == SursaSetReguli.Sector && Cale != null ? System.IO.Path.GetFileName(Cale) : Nume);
}
