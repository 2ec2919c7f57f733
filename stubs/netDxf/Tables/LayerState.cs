// Stands in for the netDxf package's layer states: the named states AutoCAD keeps as XRECORDs
// in the LAYERSTATES dictionary. Only the members VelviLin calls.
using System.Collections.Generic;
using netDxf.Collections;
using netDxf.IO;

namespace netDxf.Tables
{
    public class LayerState
    {
        private readonly Record _record;
        private readonly List<Pair> _head = new List<Pair>();
        private readonly List<Pair> _tail = new List<Pair>();
        private readonly Dictionary<string, string> _linetypeHandles;

        internal LayerState(string name, Record record, Dictionary<string, string> linetypeHandles)
        {
            Name = name;
            _record = record;
            _linetypeHandles = linetypeHandles;
            LayerStateProperties entry = null;
            foreach (var p in record.Pairs)
            {
                if (p.Code >= 1000 || _tail.Count > 0) _tail.Add(p);
                else if (p.Code == 8 && Properties.TryGetValue(GroupCodes.Decode(p.Value), out var same)) (entry = same).Pairs.Add(p);
                else if (p.Code == 8) Properties.Add(GroupCodes.Decode(p.Value), entry = new LayerStateProperties(GroupCodes.Decode(p.Value), p, this));
                else if (entry != null) entry.Pairs.Add(p);
                else _head.Add(p);
            }
        }

        public string Name { get; }

        public string CurrentLayer
        {
            get => GroupCodes.Decode(_head.Find(p => p.Code == 302).Value);
            set
            {
                int i = _head.FindIndex(p => p.Code == 302);
                if (i >= 0) _head[i] = new Pair(302, value, _head[i].CodeText);
            }
        }

        public ObservableDictionary<string, LayerStateProperties> Properties { get; } = new ObservableDictionary<string, LayerStateProperties>();

        internal string LinetypeName(string handle)
        {
            foreach (var kv in _linetypeHandles) if (kv.Value == handle) return kv.Key;
            return null;
        }

        internal string LinetypeHandle(string name)
            => _linetypeHandles.TryGetValue(name ?? "", out var h) ? h : null;

        /// <summary>Puts the entries that are left back into the XRECORD before it is written.</summary>
        internal void Apply()
        {
            _record.Pairs.Clear();
            _record.Pairs.AddRange(_head);
            foreach (var e in Properties.Values) _record.Pairs.AddRange(e.Pairs);
            _record.Pairs.AddRange(_tail);
        }
    }

    /// <summary>The settings a layer state keeps for one layer: a code 8 pair and what follows it.</summary>
    public class LayerStateProperties
    {
        internal readonly List<Pair> Pairs = new List<Pair>();
        private readonly LayerState _state;

        internal LayerStateProperties(string name, Pair first, LayerState state)
        {
            Name = name;
            Pairs.Add(first);
            _state = state;
        }

        public string Name { get; }

        /// <summary>The linetype is kept by handle (code 331) or by name (code 6).</summary>
        public string LinetypeName
        {
            get
            {
                int i = Pairs.FindIndex(p => p.Code == 331);
                // A handle no linetype has is given back as is, so the caller sees it missing.
                string h = i >= 0 ? Pairs[i].Value.Trim() : null;
                if (h != null) return _state.LinetypeName(h) ?? (h == "0" ? "" : h);
                i = Pairs.FindIndex(p => p.Code == 6);
                return i >= 0 ? Pairs[i].Value : null;
            }
            set
            {
                int i = Pairs.FindIndex(p => p.Code == 331);
                if (i >= 0) { Pairs[i] = new Pair(331, _state.LinetypeHandle(value) ?? "0", Pairs[i].CodeText); return; }
                i = Pairs.FindIndex(p => p.Code == 6);
                if (i >= 0) Pairs[i] = new Pair(6, value, Pairs[i].CodeText);
            }
        }
    }
}
