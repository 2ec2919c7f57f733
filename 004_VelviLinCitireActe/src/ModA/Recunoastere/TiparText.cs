using System.Collections.Generic;
using System.Linq;

namespace VelviLin.CitireActe.ModA.Recunoastere;

/// <summary>Tiparul lung al textului recunoscut.</summary>
public sealed record TiparText(IReadOnlyList<PozitieTipar> Pozitii)
{
    /// <summary>Alfabet sortat alfabetic din toate pozitiile.</summary>
    public string Alfabet =>
        string.Concat(Pozitii.SelectMany(p => p.Caractere).Distinct().Order());
}
