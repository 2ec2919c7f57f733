/*
 * Builds and caches code lists of counties, UATs and localities for one InstantaneuNomenclatoare,
 * so repeated lookups reuse the same ListaCoduri objects. Pentru attaches one CoduriNomenclatoare
 * to each snapshot through a weak table, so the cache lives only as long as that snapshot object
 * does. Judete is built on first read. UaturiDin and LocalitatiDin each build a list the first
 * time a key is asked for and keep it in their dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelviLin
{
    // Listele de coduri pentru judete, UAT-uri si localitati, memorate
    // pentru fiecare instantaneu de nomenclatoare.
    internal sealed class CoduriNomenclatoare
    {
        /// <summary>
        /// Keyed by snapshot reference, not by content: two equal snapshots get separate caches,
        /// and an entry can be collected once its snapshot is no longer reachable.
        /// </summary>
        private static readonly ConditionalWeakTable<VelviLin.Core.CgxmlEditor.Nomenclatoare.InstantaneuNomenclatoare, CoduriNomenclatoare> _cache
            = new ConditionalWeakTable<VelviLin.Core.CgxmlEditor.Nomenclatoare.InstantaneuNomenclatoare, CoduriNomenclatoare>();
        private readonly VelviLin.Core.CgxmlEditor.Nomenclatoare.InstantaneuNomenclatoare _n;
        private VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri _judete;
        /// <summary>
        /// Case-insensitive keys, so ids that differ only in letter case share one cached list.
        /// </summary>
        private readonly Dictionary<string, VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri> _uaturi
            = new Dictionary<string, VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri> _localitati
            = new Dictionary<string, VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri>(StringComparer.OrdinalIgnoreCase);

        private CoduriNomenclatoare(VelviLin.Core.CgxmlEditor.Nomenclatoare.InstantaneuNomenclatoare nomenclatoare) { _n = nomenclatoare; }

        public static CoduriNomenclatoare Pentru(VelviLin.Core.CgxmlEditor.Nomenclatoare.InstantaneuNomenclatoare nomenclatoare)
            => _cache.GetValue(nomenclatoare, n => new CoduriNomenclatoare(n));

        public VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri Judete
            => _judete ?? (_judete = new VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri("111", _n.Judete.Select(j => new KeyValuePair<string, string>(j.Id, j.Nume))));

        public VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri UaturiDin(string judetId)
        {
            // A null county falls back to Comune.BUCURESTI, so the list for that key is returned
            // and cached.
            if (judetId == null) judetId = VelviLin.Core.CgxmlEditor.Nomenclatoare.Comune.BUCURESTI;
            VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri lista;
            if (!_uaturi.TryGetValue(judetId, out lista))
                _uaturi[judetId] = lista = new VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri(null, _n.UaturiDin(judetId).Select(uat => new KeyValuePair<string, string>(uat.Sirsup, uat.Nume)));
            return lista;
        }

        public VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri LocalitatiDin(string sirsup)
        {
            // Same null fallback as UaturiDin; each entry pairs a locality Id with its Nume, under
            // the requested sirsup key.
            if (sirsup == null) sirsup = VelviLin.Core.CgxmlEditor.Nomenclatoare.Comune.BUCURESTI;
            VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri lista;
            if (!_localitati.TryGetValue(sirsup, out lista))
                _localitati[sirsup] = lista = new VelviLin.Core.CgxmlEditor.Nomenclatoare.ListaCoduri(null, _n.LocalitatiDin(sirsup).Select(l => new KeyValuePair<string, string>(l.Id, l.Nume)));
            return lista;
        }
    }
}
