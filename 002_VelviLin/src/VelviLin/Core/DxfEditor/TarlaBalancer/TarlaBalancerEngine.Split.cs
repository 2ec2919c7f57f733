/*
 * Rebuilds the parcel boundaries of a tarla by cutting each MAL strip into one band per parcel,
 * writes the new polylines into the DXF document, and returns a report together with the corrected
 * parcels. Parcels and dividers are first converted to NTS polygons and checked for coverage, and
 * the dividers become MAL strips. Each parcel then gets an entry with a position across the
 * boundaries; auxiliary parcels are absorbed or added, and the target areas are scaled to the MAL
 * area. Interval layout and MAL rebalancing run in rounds that share a frozen set, and bands built
 * from the final layout clip every MAL. Every error exits through the local Fail, which ends the
 * shared report.
 */
using VelviLin.Core.DxfEditor;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelviLin.Core.DxfEditor.TarlaBalancer;

public static partial class TarlaBalancerEngine
{
    // =========================================================
    // Reimpartire: construirea efectiva a noilor limite de parcele
    // si scrierea in document.
    //
    // Parcelele sunt ordonate pe pozitia lor dupa directia normalizata,
    // se construiesc benzi intre limitele consecutive, si fiecare MAL
    // primeste intersectia sa cu fiecare banda — o intersectie pe banda
    // si mal trebuind sa fie un singur poligon, fara goluri.
    // =========================================================

    public static TarlaBalancerResult RunSplit(
        List<TarlaParcel> parcels,
        IReadOnlyList<Polyline2D> dividers,
        Vector2 boundaryDirection,
        DxfDocument document,
        TarlaBalancerOptions options)
    {
        var result = new TarlaBalancerResult();
        var report = new StringBuilder();

        // Every early exit runs through here, so the report keeps all lines written so far. The
        // same result object is returned, with warnings already added and with Applied left at its
        // initial value.
        TarlaBalancerResult Fail(string message)
        {
            report.AppendLine("EROARE: " + message);
            result.Success = false;
            result.Report = report.ToString();
            return result;
        }

        AppendHeader(report, "REIMPARTIRE TARLA", parcels, options);
        report.AppendLine($"Linii de separare selectate: {dividers.Count}");

        // Preconditions checked before any geometry work: at least two parcels, at least one
        // divider, and a polyline on every parcel.
        if (parcels.Count < 2)
            return Fail("Sunt necesare cel putin doua parcele.");
        if (dividers.Count == 0)
            return Fail("Nu a fost selectata nicio linie de separare.");
        if (parcels.Any(p => p.Poly == null))
            return Fail("Exista parcele fara polilinie.");

        // Normalising the direction lets later projections be read as distances. For a direction
        // of (3,4), the length is 5, dirNorm is (0.6,0.8) and perp is (-0.8,0.6), which is the
        // direction rotated 90 degrees counterclockwise.
        double length = Math.Sqrt(boundaryDirection.X * boundaryDirection.X + boundaryDirection.Y * boundaryDirection.Y);
        if (length < 1e-10)
            return Fail("Directia limitei este nula.");

        var dirNorm = new Vector2(boundaryDirection.X / length, boundaryDirection.Y / length);
        var perp = new Vector2(-dirNorm.Y, dirNorm.X);
        report.AppendLine(FormattableString.Invariant($"Directia limitei: {DirectionDegrees(dirNorm):F2} grade"));
        report.AppendLine();

        // Poligoanele parcelelor
        var parcelPolygons = new Dictionary<TarlaParcel, Polygon>();
        // Keyed by parcel reference, so each parcel must convert and be valid; the first one that
        // fails stops the whole run.
        foreach (var parcel in parcels)
        {
            Polygon polygon = PolylineUtils.ToPolygon(parcel.Poly);
            if (polygon == null)
                return Fail("Parcela " + parcel.Label + ": conversia in poligon a esuat.");
            if (!polygon.IsValid)
                return Fail("Parcela " + parcel.Label + ": geometrie invalida.");
            parcelPolygons[parcel] = polygon;
        }

        // Poligoanele liniilor de separare
        var dividerPolygons = new List<Polygon>(dividers.Count);
        // Dividers must close into valid polygons, because they are checked for coverage and built
        // into MALs the same way parcels are; the reported index is 1-based.
        for (int i = 0; i < dividers.Count; i++)
        {
            Polygon polygon = PolylineUtils.ToPolygon(dividers[i]);
            if (polygon == null || !polygon.IsValid)
                return Fail($"Linia de separare {i + 1} nu formeaza un poligon valid.");
            dividerPolygons.Add(polygon);
        }

        report.AppendLine("Verificare acoperire si suprapuneri...");
        // Coverage is checked on parcels and dividers together, and any warnings it raises go
        // straight into the result.
        string coverageError = ValidateCoverage(
            parcelPolygons.Values.Concat(dividerPolygons).ToList(),
            report, out _, true, result.Warnings);
        if (coverageError != null)
            return Fail(coverageError);

        // BuildMals yields the MAL strips and malOf, which maps each parcel to a MAL index; that
        // mapping is what the per-MAL counts below tally.
        string malError = BuildMals(dividerPolygons, parcelPolygons, dirNorm, perp, report,
            out List<MalStrip> mals, out Dictionary<TarlaParcel, int> malOf);
        if (malError != null)
            return Fail(malError);

        double totalMalArea = mals.Sum(m => m.Area);
        report.AppendLine(FormattableString.Invariant($"Suprafata totala MAL: {totalMalArea:F2} mp in {mals.Count} MAL-uri"));
        for (int m = 0; m < mals.Count; m++)
        {
            report.AppendLine(FormattableString.Invariant(
                $"  MAL {mals[m].Number}: {mals[m].Area:F2} mp, {malOf.Count(kv => kv.Value == m)} parcele"));
        }
        if (mals.Count == 1)
            report.AppendLine("Un singur MAL.");

        // Each entry carries a position across the boundaries, the MAL indices it touches and, for
        // linked entries, one part per MAL.
        string entryError = BuildEntries(parcels, parcelPolygons, malOf, perp, out List<LinkedAccount> entries);
        if (entryError != null)
            return Fail(entryError);

        var linked = entries.Where(e => e.IsLinked).ToList();
        report.AppendLine($"Parcele care traverseaza liniile de separare: {linked.Count}");
        foreach (var entry in linked)
        {
            report.AppendLine($"  {entry.Account.Label}: MAL {string.Join(", ", entry.Mals.Select(index => mals[index].Number))}");
        }
        report.AppendLine("----------------------------------------");
        report.AppendLine();

        // ToDictionary throws on duplicate keys, so each account must appear in only one entry.
        var entryByParcel = entries.ToDictionary(e => e.Account);
        var position = entries.ToDictionary(e => e.Account, e => e.Position);
        // Parcels with no recorded position, such as auxiliaries created later, get max + 1, so
        // they sort after every known parcel.
        double endPosition = position.Values.Max() + 1;

        double PositionOf(TarlaParcel parcel) =>
            position.TryGetValue(parcel, out double value) ? value : endPosition;

        var ordered = entries.Select(e => e.Account).OrderBy(PositionOf).ToList();
        AppendOrder(report, ordered);

        report.AppendLine("Parcele auxiliare:");
        // Returns new auxiliary parcels together with the set of parcels absorbed into neighbours.
        var (auxiliaries, absorbed) = SplitAuxiliaries(ordered, PositionOf, options, result, report);
        report.AppendLine("----------------------------------------");
        report.AppendLine();

        // Absorbed parcels leave the active set, and each auxiliary is added as an entry built
        // from its origin's entry and numbered from 1.
        var active = entries.Where(e => !absorbed.Contains(e.Account)).ToList();
        for (int i = 0; i < auxiliaries.Count; i++)
        {
            active.Add(CreateAuxiliaryEntry(auxiliaries[i], entryByParcel[auxiliaries[i].Origin], i + 1));
        }

        // A MAL left with no active entry would have no band owner, so the run stops before any
        // layout.
        for (int m = 0; m < mals.Count; m++)
        {
            if (!active.Any(e => e.Mals.Contains(m)))
                return Fail($"MAL {mals[m].Number} nu mai contine nicio parcela activa dupa absorbirea parcelelor auxiliare.");
        }

        report.AppendLine("Ajustare suprafete tinta:");
        var targets = active.Select(e => e.Account).ToList();
        double totalTarget = targets.Sum(p => p.TargetArea);
        // If the MAL area differs from the summed targets by more than AreaEpsilon, that
        // difference is spread over the active targets. For example, a MAL total of 10050 against
        // targets of 10000 spreads 50 mp.
        double difference = totalMalArea - totalTarget;
        if (Math.Abs(difference) > AreaEpsilon)
        {
            report.AppendLine(FormattableString.Invariant($"  Diferenta de distribuit: {difference:F2} mp"));
            DistributeDifference(targets, difference, result, report);
        }

        totalTarget = targets.Sum(p => p.TargetArea);
        if (totalTarget <= 0)
            return Fail("Suprafata tinta totala este zero.");

        // The scale makes the scaled targets add up to the MAL area; with 10050 and 10000, each
        // target is multiplied by 1.005.
        double scale = totalMalArea / totalTarget;

        // One list per MAL of its active entries, ordered by position; a linked entry appears in
        // the list of every MAL it touches.
        var malEntries = Enumerable.Range(0, mals.Count)
            .Select(index => active.Where(e => e.Mals.Contains(index)).OrderBy(e => PositionOf(e.Account)).ToList())
            .ToList();
        // The minimum gap is never below 1 mp, even when MinAuxiliaryArea is smaller.
        double minGap = Math.Max(options.MinAuxiliaryArea, 1);
        // The frozen set carries state between LayoutMals and RebalanceMals across rounds, so it
        // must outlive the loop.
        var frozen = new HashSet<(LinkedAccount, int, bool)>();
        // Numbering for auxiliaries created during rebalancing continues after the ones already
        // made.
        int auxCounter = auxiliaries.Count + 1;

        AlignmentState layout;
        int round = 0;
        // Layout runs first and rebalancing second; the loop stops when the round limit is reached
        // or rebalancing returns false. Layout therefore runs at most MaxMalBalanceRounds + 1
        // times, and the layout from the last pass is the one used below.
        while (true)
        {
            string layoutError = LayoutMals(mals, malEntries, perp, e => e.Account.TargetArea * scale, FixedMal, frozen, minGap, out layout);
            if (layoutError != null)
                return Fail(layoutError);
            if (round >= MaxMalBalanceRounds
                || !RebalanceMals(mals, malEntries, active, perp, scale, options, layout, frozen, report, ref auxCounter))
                break;
            round++;
        }

        foreach (var (malIndex, malList) in malEntries.Select((entriesInMal, i) => (i, entriesInMal)))
        {
            report.AppendLine($"MAL {mals[malIndex].Number}: {malList.Count} parcele");
            foreach (var entry in malList)
            {
                report.AppendLine($"    [{TypeLabel(entry.Account.Type)}] {entry.Account.Label}{(entry.IsLinked ? " (legata)" : "")}");
            }
        }

        foreach (var gap in layout.Gaps)
        {
            // Gap width is the difference between the distances at T1 and T0 inside that MAL.
            double width = mals[gap.Mal].DistanceAt(perp, gap.T1) - mals[gap.Mal].DistanceAt(perp, gap.T0);
            string side = gap.AtEnd ? "la sfarsit" : "la inceput";
            report.AppendLine(gap.BySecondary
                ? FormattableString.Invariant($"  Gol preluat de {gap.Anchor.Account.Label} in MAL {mals[gap.Mal].Number} ({side}): {width:F2} m")
                : FormattableString.Invariant($"  Gol langa {gap.Anchor.Account.Label} in MAL {mals[gap.Mal].Number}: {width:F2} m ({side})"));
        }

        // Golurile ramase devin suprafete auxiliare
        var gapAuxiliaries = new List<LinkedAccount>();
        // Only gaps not taken over by a neighbouring parcel become auxiliary entries. Each one is
        // limited to one MAL, with its interval set directly, and borrows the anchor's polyline
        // until a piece replaces it.
        foreach (var gap in layout.Gaps.Where(g => !g.BySecondary))
        {
            var entry = new LinkedAccount
            {
                Account = new TarlaParcel
                {
                    Type = ParcelType.Auxiliary,
                    Label = "AUX",
                    Note = $"Gol langa {gap.Anchor.Account.Label} in MAL {mals[gap.Mal].Number}",
                    Origin = gap.Anchor.Account,
                    Poly = gap.Anchor.Account.Poly,
                },
                Mals = new List<int> { gap.Mal },
            };
            entry.Interval[gap.Mal] = (gap.T0, gap.T1);
            gapAuxiliaries.Add(entry);
        }

        var corners = mals.SelectMany(m => m.Shape.Coordinates.Select(c => (c.X, c.Y))).ToList();
        // The bands cover the projections of all MAL corners onto perp, padded by 1 on each side,
        // so every band reaches past every MAL vertex.
        double bandStart = corners.Min(c => c.X * perp.X + c.Y * perp.Y) - 1;
        double bandEnd = corners.Max(c => c.X * perp.X + c.Y * perp.Y) + 1;

        // Decuparea fiecarui MAL cu benzile parcelelor
        var pieces = new List<(TarlaParcel Parcel, Polygon Shape)>();
        var pieceOwners = new List<LinkedAccount>();
        // Gap auxiliaries are merged into each MAL's list, and the list is sorted by interval
        // start and then end, so k follows the order across the MAL.
        for (int mal = 0; mal < mals.Count; mal++)
        {
            var malList = malEntries[mal]
                .Concat(gapAuxiliaries.Where(e => e.Mals.Contains(mal)))
                .OrderBy(e => e.Interval[mal].T0)
                .ThenBy(e => e.Interval[mal].T1)
                .ToList();

            for (int k = 0; k < malList.Count; k++)
            {
                var entry = malList[k];
                var (start, end) = entry.Interval[mal];
                // The first and last bands are stretched past the MAL's MinProj and MaxProj, so
                // the ends of the MAL are always covered whatever the interval values.
                Polygon band = BuildBand(dirNorm, perp, bandStart, bandEnd,
                    k == 0 ? mals[mal].MinProj - 1 : start,
                    k == malList.Count - 1 ? mals[mal].MaxProj + 1 : end);

                // For a linked entry, the part for this MAL receives the piece and gives the
                // label; otherwise the account itself does.
                entry.Parts.TryGetValue(mal, out TarlaParcel part);
                string label = part?.Label ?? entry.Account.Label;

                List<Polygon> clipped;
                try
                {
                    // Pieces below AreaEpsilon are dropped, and an overlay exception becomes a
                    // failure that names the parcel and the MAL.
                    clipped = ExtractPolygons(OverlayNGRobust.Overlay(mals[mal].Shape, band, SpatialFunction.Intersection))
                        .Where(p => p.Area > AreaEpsilon)
                        .ToList();
                }
                catch (Exception ex)
                {
                    return Fail($"Decuparea pentru {label} in MAL {mals[mal].Number} a esuat: {ex.Message}");
                }

                // An empty clip is tolerated only when there is no part for this MAL; a missing
                // part then simply gets no piece.
                if (clipped.Count == 0)
                {
                    if (part != null)
                    {
                        return Fail(!entry.IsLinked
                            ? $"Parcela {label} nu mai are suprafata in MAL {mals[mal].Number}."
                            : $"{label} nu mai are suprafata in MAL {mals[mal].Number} (parte a parcelei legate {entry.Account.Label}).");
                    }
                }
                else
                {
                    // Each band must yield exactly one polygon with no holes, since a piece
                    // becomes a single closed polyline.
                    if (clipped.Count > 1)
                        return Fail($"Decuparea pentru {label} in MAL {mals[mal].Number} produce {clipped.Count} bucati separate; verificati liniile de separare.");
                    if (clipped[0].NumInteriorRings > 0)
                        return Fail($"Decuparea pentru {label} in MAL {mals[mal].Number} produce un poligon cu goluri.");

                    // pieces and pieceOwners are parallel lists; the same index links a geometry,
                    // the parcel it is written to, and the entry that owns it.
                    pieces.Add((part ?? entry.Account, clipped[0]));
                    pieceOwners.Add(entry);
                }
            }
        }

        // The polylines come back in the same order as the pieces, which the index-based updates
        // below depend on.
        var newPolylines = ToPolylines(
            pieces.Select(p => p.Shape).ToList(),
            parcels.Select(p => p.Poly).Concat(dividers),
            parcels[0].Poly.Layer);

        // Parts of absorbed entries are passed on as parcels to remove.
        var removed = entries
            .Where(e => absorbed.Contains(e.Account))
            .SelectMany(e => e.Parts.Values)
            .ToList();

        string writeError = ApplyToDocument(document, parcels, pieces, newPolylines, removed, options, result, report);
        if (writeError != null)
            return Fail(writeError);

        // Areas are measured from the written polylines, not from the NTS pieces. Only
        // non-auxiliary pieces update their parcel's polyline and area.
        var piecesOf = active.Concat(gapAuxiliaries).ToDictionary(e => e, e => new List<(int Index, double Area)>());
        for (int i = 0; i < pieces.Count; i++)
        {
            double area = ParcelClassifier.ComputeArea(newPolylines[i]);
            piecesOf[pieceOwners[i]].Add((i, area));
            if (pieces[i].Parcel.Type != ParcelType.Auxiliary)
            {
                pieces[i].Parcel.Poly = newPolylines[i];
                pieces[i].Parcel.CurrentArea = area;
            }
        }

        var corrected = new List<LinkedAccount>();
        // Entries that received no piece are left out. An entry's polyline becomes its first
        // piece, and its area is the sum over all its pieces, so a linked account totals its MALs.
        foreach (var entry in active.Concat(gapAuxiliaries))
        {
            var owned = piecesOf[entry];
            if (owned.Count == 0)
                continue;
            entry.Account.Poly = newPolylines[owned[0].Index];
            entry.Account.CurrentArea = owned.Sum(p => p.Area);
            corrected.Add(entry);
        }
        // Results are listed by position, and entries with equal positions by their first MAL.
        corrected = corrected.OrderBy(e => e.Position).ThenBy(e => e.Mals[0]).ToList();

        report.AppendLine("----------------------------------------");
        report.AppendLine();
        report.AppendLine("REZULTAT:");

        bool allOnTarget = true;
        int linkedCount = 0;
        int alignedCount = 0;
        foreach (var entry in corrected)
        {
            TarlaParcel account = entry.Account;
            string status = "  ";
            string targetText = account.Type == ParcelType.Auxiliary ? "" : "(fara tinta)";
            if (account.TargetArea > 0)
            {
                // A multi-part entry passes when its rounded part areas add up to the rounded
                // target and Delta is under 1; a single piece needs Delta under 0.5. For example,
                // parts of 1200.4 and 800.4 round to 2000, while a target of 2000.6 rounds to
                // 2001, so the entry fails.
                bool onTarget = entry.Parts.Count > 1
                    ? entry.Parts.Values.Sum(p => (int)Math.Round(p.CurrentArea)) == (int)Math.Round(account.TargetArea)
                      && Math.Abs(account.Delta) < 1
                    : Math.Abs(account.Delta) < 0.5;
                // Only primary parcels can turn the overall result into CU ABATERI.
                if (account.Type == ParcelType.Primary && !onTarget)
                    allOnTarget = false;
                status = onTarget ? "OK" : "!!";
                targetText = FormattableString.Invariant($"tinta {account.TargetArea:F2} mp, diferenta {account.Delta:F2} mp");
            }

            report.AppendLine(FormattableString.Invariant(
                $"{status} [{TypeLabel(account.Type)}] {account.Label}: {account.CurrentArea:F2} mp {targetText}"));

            if (!string.IsNullOrEmpty(account.Note) && account.Type == ParcelType.Auxiliary)
                report.AppendLine($"      - {account.Note}");

            if (entry.IsLinked)
            {
                foreach (int mal in entry.Mals)
                {
                    if (entry.Parts.TryGetValue(mal, out TarlaParcel part))
                    {
                        report.AppendLine(FormattableString.Invariant(
                            $"      MAL {mals[mal].Number}: {part.Label} = {part.CurrentArea:F2} mp"));
                    }
                }

                linkedCount++;
                // A linked entry counts as aligned when the layout recorded no misaligned boundary
                // for it in any MAL.
                var misaligned = layout.Misaligned.Where(t => t.Item1 == entry).ToList();
                if (misaligned.Count == 0)
                    alignedCount++;

                foreach (var item in misaligned)
                {
                    int mal = item.Item2;
                    bool atStart = item.Item3;
                    string kindText = item.Item4 == MisalignmentKind.Gap ? "gol" : "suprapunere";
                    report.AppendLine($"      - {(atStart ? "limita de inceput" : "limita de sfarsit")} in MAL {mals[mal].Number} nealiniata: {kindText}");
                }
            }
        }

        foreach (var parcel in absorbed)
        {
            report.AppendLine($"   Parcela {parcel.Label} a fost absorbita.");
        }

        if (linkedCount > 0)
            report.AppendLine($"Parcele legate cu limite aliniate intre MAL-uri: {alignedCount} din {linkedCount}");

        report.AppendLine(FormattableString.Invariant($"Suprafata totala rezultata: {corrected.Sum(e => e.Account.CurrentArea):F2} mp"));
        report.AppendLine($"Rezultat: {(allOnTarget ? "CORECT" : "CU ABATERI")}");
        report.AppendLine("----------------------------------------");

        if (!allOnTarget)
            result.Warnings.Add("Unele parcele nu au atins suprafata tinta.");

        // Each linked entry is counted once, however many of its boundaries are misaligned.
        int misalignedCount = layout.Misaligned
            .Where(t => t.Item1.IsLinked)
            .Select(t => t.Item1)
            .Distinct()
            .Count();
        if (misalignedCount > 0)
            result.Warnings.Add($"{misalignedCount} parcele legate au limite nealiniate intre MAL-uri; verificati raportul.");

        // The document has already been written at this point, so Applied is true even when
        // Success is false because some primary parcel missed its target.
        result.Applied = true;
        result.Success = allOnTarget;
        result.CorrectedParcels = corrected.Select(e => e.Account).ToList();
        result.AbsorbedParcels = absorbed;
        result.Report = report.ToString();
        return result;
    }
}
