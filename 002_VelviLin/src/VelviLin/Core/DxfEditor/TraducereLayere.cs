using System;
using System.Collections.Generic;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Traducerea, rol cu rol, între layerele de reper ale plansei la care se lucrează și ale celei în referință.
    /// Un rol fără layer la vreuna dintre ele nu se traduce.
    /// </summary>
    public sealed class TraducereLayere
    {
        private readonly IReadOnlyDictionary<string, string> _roluriPlansa;
        private readonly IReadOnlyDictionary<string, string> _roluriReferinta;

        public TraducereLayere(IReadOnlyDictionary<string, string> roluriPlansa, IReadOnlyDictionary<string, string> roluriReferinta)
        {
            _roluriPlansa = roluriPlansa;
            _roluriReferinta = roluriReferinta;
        }

        /// <summary>
        /// Pentru un layer din sectorul în referință, rolul său și layerul unde duce în plansa curentă —
        /// dacă nu se găsește nicio traducere, rolul este null și layerul rămîne așa cum e.
        /// </summary>
        public (string Rol, string Layer) InPlansa(string layerReferinta)
        {
            foreach (var r in _roluriReferinta)
            {
                var (rol, layerR) = (r.Key, r.Value);
                // Roles are tried in dictionary order and the first match wins; a role whose layer
                // is blank in either drawing is skipped.
                if (EsteLayerul(layerR, layerReferinta) && _roluriPlansa.TryGetValue(rol, out var layerP) && !string.IsNullOrWhiteSpace(layerP))
                    return (rol, layerP);
            }

            // A null role tells the caller the layer kept its own name.
            return (null, layerReferinta);
        }

        /// <summary>
        /// Pentru un layer din plansa curentă, echivalentul său în sectorul în referință — neschimbat dacă nu se găsește nicio traducere.
        /// </summary>
        public string InReferinta(string layerPlansa)
        {
            foreach (var r in _roluriPlansa)
            {
                var (rol, layerP) = (r.Key, r.Value);
                if (EsteLayerul(layerP, layerPlansa) && _roluriReferinta.TryGetValue(rol, out var layerR) && !string.IsNullOrWhiteSpace(layerR))
                    return layerR;
            }

            return layerPlansa;
        }

        /// <summary>Layerul din sectorul în referință al unui rol — null dacă rolul lui nu e tradus pe acolo.</summary>
        public string LayerulRolului(string rol) => _roluriReferinta.TryGetValue(rol, out var l) && !string.IsNullOrWhiteSpace(l) ? l : null;

        /// <summary>
        /// A blank layer name never matches, so an unset role cannot catch a blank key; both sides
        /// are trimmed and compared ignoring case.
        /// </summary>
        private static bool EsteLayerul(string layer, string cheie) => !string.IsNullOrWhiteSpace(layer) && string.Equals(layer.Trim(), cheie?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
