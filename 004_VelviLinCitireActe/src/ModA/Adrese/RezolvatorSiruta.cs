using System.Collections.Generic;
using System.Linq;

namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>Un candidat din catalog pentru o componentă deja identificată în text, cu scorul
/// său de potrivire.</summary>
public sealed record CandidatSiruta(string Id, string Nume, string Siruta, double Scor);

/// <summary>Rezultatul rezolvării în cod SIRUTA: judet/uat/localitate determinate (pot fi
/// <c>null</c> dacă textul nu-i menționa), candidații cu scorul lor, și <see cref="Motiv"/> —
/// `null` dacă rezolvarea nu a cerut departajare, altfel descrierea ei scurtă.</summary>
public sealed record RezolvareSiruta(
    JudetCatalog? Judet,
    UatCatalog? Uat,
    LocalitateCatalog? Localitate,
    IReadOnlyList<CandidatSiruta> CandidatiUat,
    IReadOnlyList<CandidatSiruta> CandidatiLocalitate,
    string? Motiv);

/// <summary>O adresă din text, împărțită în componente și rezolvată în cod SIRUTA.</summary>
public sealed record AdresaCitita(
    IReadOnlyDictionary<string, string> Componente,
    IReadOnlyList<string> Probleme,
    RezolvareSiruta? Siruta)
{
    /// <summary>Problemele segmentării urmate de motivul departajării, dacă există — o singură
    /// listă agregată.</summary>
    public IEnumerable<string> Motive => Probleme.Concat(Siruta?.Motiv is { } m ? [m] : []);
}
