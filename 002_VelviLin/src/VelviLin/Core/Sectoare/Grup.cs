using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.Sectoare;

/// <summary>Conținutul fișierului unui grup de proiecte</summary>
public sealed class FisierGrup
{
    public required Guid Grup { get; init; }
    public required int Versiune { get; init; }
    public required List<string> Membri { get; init; }
    public required Dictionary<string, string> Etichete { get; init; }

    /// <summary>Verifică dacă folderul face parte din grup</summary>
    public bool Contine(string folder) => Membri.Any(a => InfoSector.AcelasiFolder(a, folder));
}

/// <summary>Rezultatul unei operații pe grup</summary>
public sealed class RezultatGrup
{
    /// <summary>
    /// The lists start empty and are never replaced; callers add items to them.
    /// </summary>
    public List<string> Membri { get; } = new();
    public List<string> Mesaje { get; } = new();
    public List<string> Erori  { get; } = new();
}
