using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Extragere;
using VelviLin.CitireActe.ModA.Tipuri;
using VelviLin.CitireActe.ModA.Validare;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Gruparea multi-fetă. Lipeşte faţa unui document de cel mai apropiat
/// spate de acelaşi tip. Dacă spatele poartă MRZ-ul, acesta e comparat cu câmpurile
/// feţei. Fragmentele care poartă acelaşi CNP valid sunt grupate împreună.
/// </summary>
public static class GrupareFete
{
    /// <summary>Regula de cross-check al dublurilor fată–verso.</summary>
    public const string RegulaFataVerso = "fata~verso";

    /// <summary>
    /// Returns every fragment, with fronts whose fields were checked against a back's MRZ replaced,
    /// plus the front–back and same-CNP groups.
    /// </summary>
    public static (IReadOnlyList<ActPePagina> Acte, IReadOnlyList<GrupDocumente> Grupuri)
        Grupeaza(IReadOnlyList<ActPePagina> acte, CatalogTipuriActe catalog, DateOnly? azi)
    {
        // Works on a copy so that replacing checked fronts leaves the caller's list untouched.
        var acteFinale = acte.ToList();
        var grupuri = new List<GrupDocumente>();
        var folosite = new HashSet<string>();

        // Fragments with an unknown type or no variant are never paired, but can still be grouped
        // by CNP.
        var eligibile = acte.Where(a => a.Act.Tip is { } t && catalog.Tipuri.ContainsKey(t)
                                        && a.Act.Varianta is not null).ToList();
        // Fronts go in page order, so an earlier front claims a shared back first.
        foreach (var fata in eligibile.Where(a => a.Act.Fata == "fata").OrderBy(a => a.Pagina))
        {
            // Picks the nearest unused back; on a tie the later page wins, so a front on page 3
            // with backs on 2 and 4 takes 4.
            var verso = eligibile
                .Where(a => a.Act.Fata == "verso" && a.Act.Tip == fata.Act.Tip
                            && !folosite.Contains(a.Id))
                .OrderBy(a => Math.Abs(a.Pagina - fata.Pagina))
                .ThenBy(a => a.Pagina < fata.Pagina ? 1 : 0)
                .FirstOrDefault();
            if (verso is null) continue;

            folosite.Add(fata.Id); folosite.Add(verso.Id);
            grupuri.Add(new GrupDocumente([fata.Id, verso.Id], MotivGrup.FataVerso));

            var tip = catalog.Tipuri[fata.Act.Tip!];
            if (verso.Act.Mrz is { } mrzVerso
                && tip.Variante.GetValueOrDefault(verso.Act.Varianta!)?.Mrz is { } def && def.Fata == "verso")
            {
                // The MRZ comparison writes into this copy of the fields, never into the front's
                // own fields.
                var campuri = fata.Act.Campuri.ToDictionary(kv => kv.Key, kv => kv.Value);
                ExtragereValori.ComparaMrz(campuri, mrzVerso, def, azi,
                    RegulaFataVerso, "FATA_VERSO_DISCORDANT");
                var idx = acteFinale.FindIndex(a => a.Id == fata.Id);
                acteFinale[idx] = fata with { Act = fata.Act with { Campuri = campuri } };
            }
        }

        // Fragmentele care poartă acelaşi CNP şi nu sunt deja toate într-un grup
        // faţă–verso se grupează prin CNP.
        var dupaCnp = acteFinale.Select(a => (a.Id, Cnp: a.Act.Campuri.GetValueOrDefault("cnp")?.Valoare))
            .Where(x => x.Cnp is { } c && Cnp.EsteValid(c))
            .GroupBy(x => x.Cnp!);
        // A CNP group is dropped only when all its members already lie in one front–back group.
        foreach (var g in dupaCnp.Where(g => g.Count() >= 2 && !grupuri.Any(gr =>
                     gr.Motiv == MotivGrup.FataVerso && g.All(x => gr.Documente.Contains(x.Id)))))
            grupuri.Add(new GrupDocumente(g.Select(x => x.Id).ToList(), MotivGrup.CnpIdentic));

        return (acteFinale, grupuri);
    }
}
