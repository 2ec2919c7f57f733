using System;

namespace VelviLin.Core.Verificare;

/// <summary>
/// Context raportare, fără rezultatul eşantionului.
/// </summary>
public sealed record AntetRaportVerificare(
    string       Uat,
    string       Sector,
    ModEsantion  Mod,
    double       Valoare,
    int          Populatie,
    int          MarimeCeruta,
    DateTime     Data,
    bool         FaraDosarIe = false);
