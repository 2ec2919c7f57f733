/*
 * Holds the input, option and result types for a distribution run. Sources carry a budget, a
 * reserve and a must-use flag, and targets carry a demand. Pairs link one source with one target
 * and carry an overlap and a distance. Results keep the contributions each target received, plus
 * counters and reserve totals for the whole run.
 */
namespace VelviLin.Core.Repartitie;

// ─────────────────────────────────────────────────────────────────────
// Date
// ─────────────────────────────────────────────────────────────────────

/// <summary>O sursă de retras, cu bugetul și rezerva ei.</summary>
public sealed class Sursa
{
    public string Id { get; init; } = "";

    public double Buget { get; init; }
    public double Rezerva { get; init; }

    public bool TrebuieFolosita { get; init; }
}

public sealed class Tinta
{
    public string Id { get; init; } = "";

    public double Cerere { get; init; }
}

/// <summary>Suprapunerea unei surse cu o tintă.</summary>
public sealed class Pereche
{
    /// <summary>
    /// Pairs refer to a source and a target through int values, not through the string Id that
    /// Sursa and Tinta carry.
    /// </summary>
    public int Sursa { get; init; }
    public int Tinta { get; init; }

    public double Suprapunere { get; init; }
    public double Distanta { get; init; }
}

// ─────────────────────────────────────────────────────────────────────
// Opțiuni
// ─────────────────────────────────────────────────────────────────────

public sealed class Optiuni
{
    /// <summary>Câte surse strânge maximum o tintă.</summary>
    public int MaximSurse { get; set; } = 5;

    public int MaximSurseLaNevoie { get; set; } = 6;

    public double PragListare { get; set; } = 0.05;

    public double PragSuprapunereReala { get; set; } = 0.05;
}

// ─────────────────────────────────────────────────────────────────────
// Rezultat
// ─────────────────────────────────────────────────────────────────────

public sealed class Contributie
{
    /// <summary>
    /// Refers to the source as an int, like Pereche does. Cantitate is settable, so a contribution
    /// can still be changed after it is added.
    /// </summary>
    public int Sursa { get; init; }
    public double Cantitate { get; set; }
}

public sealed class RezultatTinta
{
    public int Tinta { get; init; }
    public double Cerere { get; init; }
    public List<Contributie> Contributii { get; } = new();

    /// <summary>
    /// The sum is recomputed on every read, and an empty contribution list gives 0.
    /// </summary>
    public double Acoperit => Contributii.Sum(c => c.Cantitate);

    /// <summary>
    /// A demand of zero or less gives 0, which avoids dividing by zero. Otherwise the fraction is
    /// capped at 1: demand 10 with 4 covered gives 0.4, and with 15 covered gives 1.
    /// </summary>
    public double Fractie => Cerere <= 0 ? 0 : Math.Min(1, Acoperit / Cerere);
}

public sealed class Rezultat
{
    public List<RezultatTinta> Tinte { get; } = new();

    public int Schimburi { get; set; }
    public int TinteLargite { get; set; }

    public int ContributiiSubPrag { get; set; }
    public int ContributiiComasate { get; set; }

    public double RezervaTotala { get; set; }
    public double RezervaFolosita { get; set; }

    public List<int> SurseOrfane { get; } = new();
}
