using System.Collections.Generic;
using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Un rand detectat pe act: poligon, campul (eticheta/cheia tiparului) care l-a
/// revendicat — null daca nu e revendicat — si textul citit (paritate cu
/// `RandCitit` din Python / `Act_TrasaturiMRZ.rows`: campul+textul sunt punctul de intrare al traseului per rand).
/// </summary>
public sealed record RandCitit(
    IReadOnlyList<Punct> Poligon,
    string? Camp,
    string Text,
    double? Incredere);
