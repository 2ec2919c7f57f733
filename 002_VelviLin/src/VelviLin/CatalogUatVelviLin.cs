/*
 * Exposes the county, UAT and locality hierarchy from the nomenclature as catalog records. The
 * county list is built once in the constructor. Uaturi and Localitati look up a parent by id and
 * resolve its child ids through the nomenclature dictionaries. An unknown parent id yields an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Adrese;
using static ConfigLoader.DataLoader;

namespace VelviLin;

/// <summary>
/// Implementarea catalogului de ierarhie administrativă peste nomenclatorul VelviLin.
/// Localitățile-substitut sunt excluse.
/// </summary>
public sealed class CatalogUatVelviLin : ICatalogUat
{
    private readonly NomenclatoareOcr n;

    public CatalogUatVelviLin(NomenclatoareOcr n)
    {
        this.n = n;
        // ToList copies the counties at construction, so later changes to n.Judete do not show up
        // here.
        Judete = n.Judete.Values
            .Select(d => new JudetCatalog(d.Id, d.Cod, d.Nume, d.Siruta))
            .ToList();
    }

    public IReadOnlyList<JudetCatalog> Judete { get; }

    public IReadOnlyList<UatCatalog> Uaturi(string idJudet)
    {
        if (!n.Judete.TryGetValue(idJudet, out Judet d))
            return new List<UatCatalog>();
        // OfType drops the nulls that Comuna returns for commune ids missing from n.Comune.
        return d.Comune.Select(Comuna).OfType<Comuna>()
            .Select(c => new UatCatalog(c.UAT, c.Nume, c.JudetId, c.Siruta))
            .ToList();
    }

    public IReadOnlyList<LocalitateCatalog> Localitati(string idUat)
    {
        if (!n.Comune.TryGetValue(idUat, out Comuna c))
            return new List<LocalitateCatalog>();
        // Unresolved ids and substitute localities are skipped, and a missing Siruta becomes
        // NomenclatoareOcr.SirutaInexistent.
        return c.Localitati
            .Select(l => Localitate(l))
            .OfType<Localitate>()
            .Where(l => !EsteSubstitut(l))
            .Select(l => new LocalitateCatalog(l.Id, l.Nume, l.UAT,
                                               l.Siruta ?? NomenclatoareOcr.SirutaInexistent))
            .ToList();
    }

    /// <summary>True pentru o localitate-substitut, recunoscută după începutul denumirii.</summary>
    public static bool EsteSubstitut(Localitate l) =>
        l.Nume.StartsWith("viitor", StringComparison.OrdinalIgnoreCase);

    private Comuna? Comuna(string d) => n.Comune.GetValueOrDefault(d);
    private Localitate? Localitate(string d) => n.Localitati.GetValueOrDefault(d);
}
