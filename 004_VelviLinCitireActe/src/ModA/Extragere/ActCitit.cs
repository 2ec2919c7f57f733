using System.Collections.Generic;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Rezultatul complet al citirii unui act de identitate (paritate cu `ActCitit`
/// din Python).
/// `Atribuire` (bind-back + drawer): traseul de atribuire per candidat
/// (acceptat/respins + motive) plus regiunile non-MRZ nereclamate — informatie,
/// NU drept de vot; nu schimba comportamentul tintelor instalate.
/// `Detalii`: exteriorizare super-OCR — voting-baza per motor
/// + traseul per camp — informatie, NU drept de vot.
/// </summary>
public sealed record ActCitit(
    string Tip,
    string Varianta,
    string Fata,
    double IncredereClasa,
    int OrientareGrade,
    IReadOnlyDictionary<string, CampCitit> Campuri,
    IReadOnlyList<string> Mrz,
    int RanduriDetectate,
    IReadOnlyDictionary<string, double> TimpiMs)
{
    /// <summary>
    /// Declared outside the positional parameters, so it is absent from the constructor and
    /// Deconstruct, stays null unless set in an initializer, but still counts in record equality
    /// and is copied by with-expressions.
    /// </summary>
    public RezultatAtribuire? Atribuire { get; init; }

    /// <summary>
    /// Null unless set by an initializer.
    /// </summary>
    public DetaliiCitire? Detalii { get; init; }
}
