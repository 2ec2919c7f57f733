/*
 * Reshapes a list of land parcels so their intravilan flags and their areas match target totals.
 * AplicaIntravilan moves area between intravilan and non-intravilan parcels through two passes of
 * Converteste, splitting a parcel when only part of it must change. AjusteazaLaTotal then brings
 * the summed area to the land total and drops parcels left at zero or below. ReaseazaPeIntravilan
 * chains these steps on new Parcel objects and renumbers the result. The remaining helpers carry
 * plot and parcel numbers over to new parcels and read the default use category from
 * configuration.
 */
using baa;
using DxfClasses;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace DocumentManager
{
    public static class AriiParcele
    {
        public const string CurtiConstructii = "CC";

        /// <summary>
        /// Aduce suma ariilor la tinta: ajusteaza intai prima parcela din alta categorie,
        /// apoi parcelele in ordine. Parcelele ramase cu arie <= 0 sunt sterse.
        /// </summary>
        public static void AjusteazaLaTotal(List<Parcel> parcele, int tinta)
        {
            // This early exit leaves the list untouched, so parcels already at zero area or below
            // are not removed in this case.
            int total = parcele.Sum(g => g.Area);
            if (total == tinta) return;

            // Only the first parcel whose useCat differs from cal.iu() is tried, and only when it
            // stays above zero after taking the whole difference. Example: with A=500 (category
            // cal.iu()), B=300 and target 700, B becomes 200 and the method returns. With target
            // 400, B would drop to -100, so it is left alone and the loop below runs.
            var excl = parcele.FirstOrDefault(g => g.useCat != cal.iu());
            if (excl != null && excl.Area + tinta - total > 0)
            {
                excl.Area += tinta - total;
                if (parcele.Sum(g => g.Area) == tinta)
                {
                    // Parcels other than the shifted one may already be at zero or below, and they
                    // are dropped here too.
                    parcele.RemoveAll(g => g.Area <= 0);
                    return;
                }
            }

            // Used only when no parcel outside the category exists or that change was not enough;
            // a cut larger than a parcel empties it and goes on to the next, and emptied parcels
            // are then removed.
            foreach (var parcela in parcele)
            {
                // Each step puts the whole remaining gap on one parcel, floors it at zero and
                // re-sums the list. With target 400 from the example above, A becomes max(0,
                // 500+400-800)=100 and the sum reaches 400. With target 100, A becomes 0 and the
                // sum is 300, then B becomes max(0, 300+100-300)=100. When the target exceeds the
                // total, the first parcel takes the whole increase.
                parcela.Area = Math.Max(0, parcela.Area + tinta - parcele.Sum(g => g.Area));
                if (parcele.Sum(g => g.Area) == tinta) break;
            }
            parcele.RemoveAll(g => g.Area <= 0);
        }

        public static void AplicaIntravilan(List<Parcel> parcele, int arieIntravilan)
        {
            // A positive delta means too much intravilan area: parcels whose useCat differs from
            // cal.iu() are moved out first, then those with that category. A negative delta
            // reverses both the direction and the category order. Example: an intravilan sum of
            // 1200 against a target of 1000 gives delta 200, which is converted from intravilan to
            // non-intravilan.
            int delta = parcele.Where(g => g.intravilan).Sum(g => g.Area) - arieIntravilan;
            if (delta == 0) return;

            // The work happens on new Parcel objects built from the inputs, and the caller's list
            // is refilled only at the end.
            var copie = parcele.Select(g => new Parcel(g)).ToList();
            var rezultat = new List<Parcel>();
            
            if (delta > 0)
            {
                delta = Converteste(copie, rezultat, delta, true,  cal.iu(), true);
                delta = Converteste(copie, rezultat, delta, true, cal.iu(), false);
            }
            else
            {
                delta = Converteste(copie, rezultat, delta, false, cal.iu(), false);
                delta = Converteste(copie, rezultat, delta, false, cal.iu(), true);
            }

            // rezultat holds parcels in the order the passes reached them. Parcels no pass
            // touched, including those after the remaining delta hit zero, are appended in copie
            // order, so the final order can differ from the input.
            foreach (var g in copie)
                if (!rezultat.Contains(g))
                 rezultat.Add(g);

            parcele.Clear();
            parcele.AddRange(rezultat);
        }

        /// <summary>
        /// Pastreaza ordinea, imparte sectoarele care depasesc delta, opreste cand delta e epuizat.
        /// delta poate fi negativ; creste spre 0.
        /// </summary>
        public static int Converteste(List<Parcel> sursa, List<Parcel> rezultat,
                                      int delta, bool dinIntravilan, string useCat, bool exclude)
        {
            // The loop works on the magnitude and the sign is restored on return, so the result of
            // one pass feeds the next in either direction.
            int ramas = Math.Abs(delta);
            bool tinta = !dinIntravilan;

            for (int i = 0; i < sursa.Count && ramas > 0; i++)
            {
                var g = sursa[i];
                // When exclude is true, only parcels whose category differs from useCat qualify;
                // otherwise only parcels with exactly that category qualify.
                bool potConverta = exclude ? g.useCat != useCat : g.useCat == useCat;
                if (!potConverta) continue;

                // A qualifying parcel already on the target side is still added to rezultat, so it
                // keeps its place among the converted ones.
                if (g.intravilan != dinIntravilan)
                {
                    rezultat.Add(g);
                    continue;
                }

                if (g.Area <= ramas)
                {
                    g.intravilan = tinta;
                    ramas -= g.Area;
                    rezultat.Add(g);
                }
                else
                {
                    // The parcel is split when it is larger than what remains. For example, ramas
                    // 150 and area 400 give a 150 part on the target side and a 250 part that
                    // stays. Both parts replace the original in sursa, so the final append in
                    // AplicaIntravilan cannot bring the unsplit parcel back. i++ then steps over
                    // the remainder.
                    var partConvertita = new Parcel(g) { intravilan = tinta, Area = ramas };
                    var partRamasa = new Parcel(g) { intravilan = dinIntravilan, Area = g.Area - ramas };
                    ramas = 0;

                    rezultat.Add(partConvertita);
                    rezultat.Add(partRamasa);
                    sursa.RemoveAt(i);
                    sursa.InsertRange(i, new[] { partConvertita, partRamasa });
                    i++;
                }
            }
            return dinIntravilan ? ramas : -ramas;
        }

        public static List<Parcel> ReaseazaPeIntravilan(IEnumerable<Parcel> parcele, int arieIntravilan, int arieTeren)
        {
            var pachet = parcele.Select(g => new Parcel(g)).ToList();
            // The total adjustment runs after the intravilan step because it may remove parcels.
            // Renumbering comes last, so numbers run 1..n over the parcels that survive.
            AplicaIntravilan(pachet, arieIntravilan);
            AjusteazaLaTotal(pachet, arieTeren);
            Renumeroteaza(pachet);
            return pachet;
        }

        public static void Renumeroteaza(List<Parcel> parcele)
        {
            for (int i = 0; i < parcele.Count; i++)
                parcele[i].number = (i + 1).ToString();
        }

        /// <summary>
        /// Sectoarele noi preiau tarlaua/parcela din primul sector vechi care le are.
        /// </summary>
        public static void PastreazaTarlaParcela(List<Parcel> vechi, List<Parcel> noi)
        {
            // Plot number and parcel number are searched separately, so they may come from
            // different old parcels. A value that is blank in every old parcel leaves that field
            // of the new parcels unchanged.
            string tarla = vechi.Select(g => g.landPlotNo).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
            string numar = vechi.Select(g => g.parcelNo).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
            if (tarla == null && numar == null) return;

            foreach (var g in noi)
            {
                if (tarla != null) g.landPlotNo = tarla;
                if (numar != null) g.parcelNo = numar;
            }
        }

        public static string UseCatImplicit()
        {
            try
            {
                // Any exception while reading the value falls back to cal.iv(), and so does a
                // blank value.
                var v = ConfigLoader.Config.values[cal.iV()];
                return string.IsNullOrWhiteSpace(v) ? cal.iv() : v;
            }
            catch
            {
                return cal.iv();
            }
        }
    }
}
