/*
 * Turns string reason codes into a typed `CodMotiv` paired with a Romanian message for people,
 * using one static lookup table. `Motiv` resolves a single code and falls back to a generic
 * validation failure when the code is unknown. `Motive` drops repeated codes and then resolves
 * each remaining one through `Motiv`. `Cunoscut` checks whether a code is in the table, so callers
 * can tell a real code from one that only got the fallback.
 */
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Mesajele pentru coduri (SPEC0004 §14, rânduri SPEC0006 §14).
///
/// Codurile circulă în jurnal și diagnostic; mesajele sunt pentru oameni. Două locuri le
/// afișează: macheta de verificare umană, pe câmp, și cererea de recitire, pe câmp — amândouă
/// în română, fără cifre de linie sau de coloană (SPEC0004 §6, SPEC0006 §14). O prefață sau un
/// sufix dintr-o bibliotecă (OperationFailure, ArgumentException și celelalte) nu intră niciodată
/// într-un astfel de mesaj.
/// </summary>
public static class CoduriMotive
{
    /// <summary>
    /// Keys are matched by the default string comparison, which is ordinal and case-sensitive, so
    /// "tip_incert" is not found. The initializer uses indexer assignment, so a repeated key would
    /// silently overwrite the earlier row instead of throwing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (CodMotiv Cod, string Mesaj)> Tabel =
        new Dictionary<string, (CodMotiv, string)>
        {
            // Each key is the enum member's name in upper snake case, for example
            // CNP_CIFRA_CONTROL to CnpCifraControl. A `CodMotiv` member without a row here can
            // only appear through the fallback in `Motiv`.
            ["CALITATE_INSUFICIENTA"]        = (CodMotiv.CalitateInsuficienta,          "calitatea imaginii actului e prea slabă pentru o citire sigură"),
            ["INCREDERE_SUB_PRAG"]           = (CodMotiv.IncredereSubPrag,              "încrederea citirii e sub pragul câmpului"),
            ["DEZACORD_MOTOARE"]             = (CodMotiv.DezacordMotoare,               "citirile repetate ale câmpului nu se potrivesc"),
            ["VALIDARE_ESUATA"]              = (CodMotiv.ValidareEsuata,                "valoarea nu trece validarea"),
            ["MRZ_DISCORDANT"]               = (CodMotiv.MrzDiscordant,                 "valoarea nu corespunde zonei MRZ"),
            ["MRZ_CIFRA_CONTROL"]            = (CodMotiv.MrzCifraControl,               "o cifră de control din MRZ nu se potrivește"),
            ["CNP_CIFRA_CONTROL"]            = (CodMotiv.CnpCifraControl,               "cifra de control a CNP-ului nu se potrivește"),
            ["CNP_DISCORDANT_DATA_NASTERII"] = (CodMotiv.CnpDiscordantDataNasterii,     "data nașterii nu corespunde CNP-ului"),
            ["CNP_DISCORDANT_SEX"]           = (CodMotiv.CnpDiscordantSex,              "sexul nu corespunde CNP-ului"),
            ["DATE_INCOERENTE"]              = (CodMotiv.DateIncoerente,                "datele actului nu se potrivesc între ele (ordinea sau valabilitatea după vârstă)"),
            ["FATA_VERSO_DISCORDANT"]        = (CodMotiv.FataVersoDiscordant,           "fața și verso-ul actului nu se potrivesc"),
            ["UAT_NEREZOLVAT"]               = (CodMotiv.UatNerezolvat,                 "localitatea nu a fost găsită exact în nomenclator"),
            ["UAT_AMBIGUU"]                  = (CodMotiv.UatAmbiguu,                    "localitatea se potrivește cu mai multe din nomenclator"),
            ["TIP_INCERT"]                   = (CodMotiv.TipIncert,                     "tipul actului e nesigur"),
            ["BUGET_TIMP_DEPASIT"]           = (CodMotiv.BugetTimpDepasit,              "bugetul de timp a fost depășit"),
            ["PAGINA_NEPROCESATA"]           = (CodMotiv.PaginaNeprocesata,             "pagina nu a putut fi procesată"),

            // Câmpul nu a fost citit pe poziție (SPEC0006 §11) — mesajele stau pe câmp.
            ["ANCORE_PUTINE"]                = (CodMotiv.AncorePutine,                  "prea puține etichete recunoscute: câmpurile au fost așezate după marginile actului"),
            ["ATRIBUIRE_AMBIGUA"]            = (CodMotiv.AtribuireAmbigua,              "rândul se potrivește la fel de bine cu alt câmp"),
            ["RAND_COMUN"]                   = (CodMotiv.RandComun,                     "rândul acoperă două câmpuri și nu a putut fi despărțit sigur"),
            ["RANDURI_SUPRAPUSE"]            = (CodMotiv.RanduriSuprapuse,              "în câmp s-au citit rânduri suprapuse"),
            ["VARIANTA_AMBIGUA"]             = (CodMotiv.VariantaAmbigua,               "câmpul diferă între două variante ale actului la fel de probabile"),
            ["RAND_DEPASESTE_REGIUNEA"]      = (CodMotiv.RandDepasesteRegiunea,         "rândul iese din regiunea câmpului"),
            ["RAND_LIPSA"]                   = (CodMotiv.RandLipsa,                     "lipsește un rând al câmpului"),
            ["POZITIE_NEASTEPTATA"]          = (CodMotiv.PozitieNeasteptata,            "textul nu începe unde începe valoarea pe act"),
            ["RANDURI_DISTANTATE"]           = (CodMotiv.RanduriDistantate,             "în câmp e un text despărțit de valoare"),
            ["TEXT_NECITIT"]                 = (CodMotiv.TextNecitit,                   "în regiunea câmpului a rămas text necitit"),

            // Forma (SPEC0006 §19): formatul însuși respins de câmp, fără MRZ și fără
            // cifra de control — acelea au coduri proprii mai sus.
            ["FORMAT_INVALID"]               = (CodMotiv.FormatInvalid,                 "valoarea nu are forma câmpului"),
            ["ADRESA_NECONFORMA"]            = (CodMotiv.AdresaNeconforma,              "o parte a adresei are o formă imposibilă"),
            ["ADRESA_INCOMPLETA"]            = (CodMotiv.AdresaIncompleta,              "adresei îi lipsește o parte"),
        };

    /// <summary>
    /// Builds a new `Motiv` on every call rather than reusing shared instances. A null code makes
    /// the underlying `Dictionary` lookup throw `ArgumentNullException`.
    /// </summary>
    public static Motiv Motiv(string cod)
    {
        if (Tabel.TryGetValue(cod, out var intrare))
            return new Contracte.ModA.Motiv(intrare.Cod, intrare.Mesaj);

        // Any unlisted code, such as "XYZ", gets `ValidareEsuata` with the generic text
        // "verificare nereușită" instead of the table's `VALIDARE_ESUATA` message. This means the
        // two cases share a `Cod` and differ only in their message text.
        return new Contracte.ModA.Motiv(CodMotiv.ValidareEsuata, "verificare nereușită");
    }

    /// <summary>
    /// `Distinct` runs on the raw strings before lookup and keeps the order of first appearance. As
    /// a result, different unknown codes each still yield a fallback entry. For example,
    /// ["TIP_INCERT", "TIP_INCERT", "A", "B"] gives three entries: `TipIncert`, then two identical
    /// fallback entries.
    /// </summary>
    public static IReadOnlyList<Motiv> Motive(IEnumerable<string> coduri)
        => coduri.Distinct().Select(Motiv).ToList();

    /// <summary>
    /// Only reports table membership and never falls back. Use it before `Motiv` when an unknown
    /// code must be detected rather than reported as a failed validation.
    /// </summary>
    public static bool Cunoscut(string cod) => Tabel.ContainsKey(cod);
}
