/*
 * Gathers six name-keyed lookup tables (counties, communes, localities and three string-to-string
 * maps) into one immutable record, built from a DataLoader.
 */
using System.Collections.Generic;
using ConfigLoader;

namespace VelviLin;

public sealed record NomenclatoareOcr(
    IReadOnlyDictionary<string, DataLoader.Judet> Judete,
    IReadOnlyDictionary<string, DataLoader.Comuna> Comune,
    IReadOnlyDictionary<string, DataLoader.Localitate> Localitati,
    IReadOnlyDictionary<string, string> TipuriAct,
    IReadOnlyDictionary<string, string> TipuriArtera,
    IReadOnlyDictionary<string, string> CoduriPostale
)
{
    /// <summary>Codul SIRUTA pus localităților care nu au unul în registru.</summary>
    public const string SirutaInexistent = "0";

    /// <summary>
    /// Order matters: the arguments are positional, so IdCardType, StreetType and ZipCodes land in
    /// TipuriAct, TipuriArtera and CoduriPostale respectively.
    /// </summary>
    public static NomenclatoareOcr DinDataLoader(DataLoader d) =>
        new(d.Judete, d.Comune, d.Localitati, d.IdCardType, d.StreetType, d.ZipCodes);
}
