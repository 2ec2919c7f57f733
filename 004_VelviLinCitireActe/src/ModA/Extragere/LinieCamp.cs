using VelviLin.CitireActe.Contracte;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// O linie dintr-un câmp: textul, încrederea, <see cref="Poligoane"/>, <see cref="Fanta"/>
/// și, opțional, <see cref="Bucati"/> — pentru fiecare bucată, indicele <c>Rand</c> de
/// proveniență și intervalul <c>[Start, Sfarsit)</c>.
/// </summary>
public sealed record LinieCamp(string Text, double Incredere,
                               IReadOnlyList<IReadOnlyList<Punct>> Poligoane, int Fanta,
                               IReadOnlyList<(int Rand, int Start, int Sfarsit)>? Bucati = null);
