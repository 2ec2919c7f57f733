using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.TarlaBalancer
{
    /// <summary>Clasifică parcelele selectate în primare (Ie) și secundare, pe baza datelor din fișierele CG conectate.</summary>
    public static class ParcelClassifier
    {
        /// <summary>Leagă fiecare parcelă selectată de CGXmlDoc-ul ei, calculează ariile și o clasifică primară/secundară.</summary>
        public static List<TarlaParcel> Classify(List<Polyline2D> selectedParcels, DxfEditorViewModel vm)
        {
            var result = new List<TarlaParcel>();

            for (int i = 0; i < selectedParcels.Count; i++)
            {
                var poly = selectedParcels[i];
                // A parcel with no linked document is labelled by its position in the selection,
                // starting at P1.
                var cgDoc = vm.FindLinkedDoc(poly);

                var parcel = new TarlaParcel
                {
                    Poly = poly,
                    CurrentArea = ComputeArea(poly),
                    OriginalArea = ComputeArea(poly),
                    LinkedDoc = cgDoc,
                    Label = cgDoc != null ? $"#{cgDoc.ID}" : $"P{i + 1}",
                    LabelPoint = poly.CalculeazaVarf()
                };

                // Classification runs before AplicaPartile; only parcels left with a positive
                // target join the group sharing.
                ClassifyPrimaryOrSecondary(parcel, cgDoc);
                AplicaPartile(parcel); // dacă doc-ul e o parte a unui comasat/partaj (DocumentManager) — după clasificare

                result.Add(parcel);
            }

            // Group sharing needs the whole selection at once, so it runs after every parcel is
            // built.
            NormalizeazaPartile(result, vm);
            return result;
        }

        /// <summary>Dacă parcela e o parte a unui grup împărțit, primește cheia și descrierea grupului.</summary>
        private static void AplicaPartile(TarlaParcel parcel)
        {
            if (parcel.LinkedDoc == null || !DocumentManager.CGDocManager.IsInitialized) return;
            var grup = DocumentManager.CGDocManager.Instance.GrupPentru(parcel.LinkedDoc);
            if (grup == null || !grup.EsteImpartit) return;

            parcel.GroupKey = $"{grup.Tip}:{grup.Cheie}";
            parcel.GroupLabel = grup.Descriere;
        }

        /// <summary>Aria parcelei în metri pătrați, rotunjită la unități.</summary>
        public static int ComputeAreaRounded(Polyline2D poly) => (int)Math.Round(ComputeArea(poly));

        /// <summary>Aria în metri pătrați, din coordonatele vîrfurilor; sub trei vîrfuri, zero.</summary>
        public static double ComputeArea(Polyline2D poly)
        {
            // Fewer than three vertexes enclose no area, so a degenerate polyline gets zero.
            if (poly.Vertexes.Count < 3) return 0;

            var pct = poly.Vertexes.Select(v => (v.Position.X, v.Position.Y)).ToList();
            return GeometriePoligon.Arie(pct);
        }

        /// <summary>
        /// Clasifică o parcelă drept primară dacă documentul are IEArea ori dosarul are ArieLegala;
        /// ținta este IEArea, altfel aria de posesie a dosarului, dacă există, ori aria legală. Restul sînt secundare.
        /// </summary>
        private static void ClassifyPrimaryOrSecondary(TarlaParcel parcel, DocumentManager.CGXmlDoc cgDoc)
        {
            // Everything starts as secondary with zero target, so any early return leaves a
            // consistent secondary parcel.
            parcel.Type = ParcelType.Secondary;
            parcel.TargetArea = 0;
            if (cgDoc == null) return;

            if (TryArie(cgDoc.IEArea, out var ie))
            {
                parcel.Type = ParcelType.Primary;
                parcel.TargetArea = ie;
                return;
            }

            var dosar = cgDoc.dosar;
            if (dosar == null) return;

            bool areMiezPoligon = TryArie(dosar.AriePosesie, out var miezPoligon);
            if (TryArie(dosar.ArieLegala, out var ieDosar))
            {
                parcel.Type = ParcelType.Primary;
                // The file's possession area wins over the legal area as target, but only the
                // legal area makes the parcel primary.
                parcel.TargetArea = areMiezPoligon ? miezPoligon : ieDosar;
            }
            else if (areMiezPoligon)
            {
                // With possession area only, the parcel stays secondary yet gets a target.
                parcel.TargetArea = miezPoligon;
            }
        }

        /// <summary>Un text ca arie în mp — gol, ori nerecunoscut drept număr, nu-i arie.</summary>
        private static bool TryArie(string t, out double val)
        {
            val = 0;
            if (string.IsNullOrWhiteSpace(t)) return false;
            // A comma decimal is accepted as a dot, e.g. "12,5" gives 12.5; zero or negative
            // values count as no area.
            return double.TryParse(t.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out val) && val > 0;
        }

        /// <summary>
        /// Pentru parcelele selectate care sînt părți ale aceluiași grup împărțit, ținta grupului — minus aria părților lui neselectate —
        /// se împarte între ele proporțional cu aria curentă, ori în părți egale dacă aria lor totală e zero.
        /// </summary>
        private static void NormalizeazaPartile(List<TarlaParcel> parcele, DxfEditorViewModel vm)
        {
            if (!DocumentManager.CGDocManager.IsInitialized) return;

            var selectate = new HashSet<Polyline2D>(parcele.Select(p => p.Poly));

            foreach (var grup in parcele
                .Where(p => p.LinkedDoc != null && p.TargetArea > 0)
                .Select(p => (parcel: p, grup: DocumentManager.CGDocManager.Instance.GrupPentru(p.LinkedDoc)))
                .Where(x => x.grup is { EsteImpartit: true })
                .GroupBy(x => (x.grup.Tip, x.grup.Cheie)))
            {
                var parti = grup.Select(x => x.parcel).ToList();
                // Target and parts are taken from the first selected parcel of the group; all of
                // them share one group document.
                var toate = grup.First().grup.Parti;
                var ids = toate.Select(d => d.ID).ToHashSet();

                // aria părților grupului legate în desen, dar neselectate, se scade din țintă
                var dejaPeAltele = vm.ParcelDocLinks.Where(kv => ids.Contains(kv.Value.ID) && !selectate.Contains(kv.Key))
                                       .Sum(kv => (int)Math.Round(DxfEditorViewModel.AriaPolilinie(kv.Key)));
                // Example: target 1000, unselected linked parts 300, so 700 m² remain to share.
                var remaining = (int)Math.Round(parti[0].TargetArea) - dejaPeAltele;

                var nota = $"partaj {grup.Key.Cheie}: {parti[0].TargetArea:0.##} mp în doc, {dejaPeAltele} rămași pe parcelele scoase în CG2007";

                // If unselected parts already cover the target, every selected part gets zero and
                // the loop moves on.
                if (remaining <= 0) { foreach (var p in parti) { p.TargetArea = 0; p.Note = nota + " — nimic de împărțit"; } continue; }

                // proporțional cu aria curentă, ori în părți egale cînd aria totală e zero
                double suma = parti.Sum(p => p.CurrentArea);
                // Example: 700 over areas 100 and 200 gives 233.33 and 466.67.
                var parte = parti.Select(p => suma > 0 ? remaining * p.CurrentArea / suma : (double)remaining / parti.Count).ToList();
                var rotunjit = parte.Select(p => (int)Math.Floor(p)).ToList();
                // Floors give 233 and 466, leaving 1 m²; it goes to the part with the larger
                // fraction (466 becomes 467), so the shares add up exactly to remaining.
                int ramase = remaining - rotunjit.Sum();

                // metrii rămași după rotunjire, cîte unul la părțile cu cele mai mari zecimale
                foreach (int idx in Enumerable.Range(0, parti.Count).OrderByDescending(i => parte[i] - rotunjit[i]).Take(ramase))
                    rotunjit[idx]++;

                for (int k = 0; k < parti.Count; k++)
                {
                    parti[k].TargetArea = rotunjit[k];
                    parti[k].Note = nota + $" → {rotunjit[k]} mp pe parcela aceasta";
                }
            }
        }
    }
}
