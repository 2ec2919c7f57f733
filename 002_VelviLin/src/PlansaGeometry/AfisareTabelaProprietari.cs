/*
 * Immutable records describe an owner, a land property with its building rows and owners, and row
 * counts for a table layout, where BoundaryMetrics caps requested rows at the owner row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlansaGeometry
{
    internal sealed record class Owner(string Nume, string IdentificationCode, string Act );

    internal sealed record class Property(
        string AdminUnit,
        string Sector,
        int Id,
        string County,
        string Suprafata,
        string LandBookNumber,
        string Imprejmuit,
        string Enclosure,

        IReadOnlyList<string[]> Cladiri,

        IReadOnlyList<Owner> Proprietari
    );

    internal sealed record class BoundaryMetrics(
        int RanduriTeren,
        int RanduriCladiri,
        double InaltimeRandCladire,
        int RanduriProprietari
    ) { 
         /// <summary>
         /// Returns the smaller value, so a request of 5 with RanduriProprietari 3 gives 3, while
         /// smaller requests pass through unchanged.
         /// </summary>
         public int ClampToOwnerBorders(int requestedRows) {
            return Math.Min(requestedRows, RanduriProprietari);
        }
    }

}
