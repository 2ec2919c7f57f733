using VelviLin.CitireActe.Contracte.ModA;
using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Descrie rezultatul verificării unei reguli de validare.
/// </summary>
/// <param name="Campuri">Câmpurile documentului vizate.</param>
/// <param name="Regula">Nume regulă.</param>
/// <param name="Rezultat">Rezultatul validării.</param>
/// <param name="Mesaj">Mesaj de eroare (opțional).</param>
public sealed record VerificareRegula(
    string Regula,
    RezultatValidare Rezultat,
    IReadOnlyList<string> Campuri,
    string Mesaj
);
