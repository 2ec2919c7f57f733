namespace VelviLin;

using System.Collections.Generic;
using System.Linq;
using VelviLin.CitireActe.Contracte.ModA;

/// <summary>
/// Un act gata pentru „Verificare extracție”: câmpurile cu
/// stare și provenință + documentele decupate.
/// </summary>
public sealed class ActVerificare
{
    /// <summary>Fețele documentelor de identitate decupate.</summary>
    public required IReadOnlyList<DocumentIdentitate> Fete { get; init; }
    /// <summary>
    /// Kind of deed, as text; not checked against any list here.
    /// </summary>
    public required string TipAct { get; init; }

    /// <summary>Persoana extrasă din act.</summary>
    public required DxfClasses.Person Persoana { get; init; }

    /// <summary>Câmpurile de editat, pe cheie.</summary>
    public required IReadOnlyDictionary<string, CampVerificare> Campuri { get; init; }

    /// <summary>Persoana din listă pentru acest rol, dacă e cazul.</summary>
    public DxfClasses.Person? PersoanaDinLista { get; init; }

    /// <summary>True dacă lista s-a găsit după CNP.</summary>
    public bool ListaDupaCnp { get; init; }

    /// <summary>True dacă actul are câmpuri care mai cer verificare.</summary>
    public bool DeVerificat => Campuri.Values.Any(c => !c.Final);
}
