// Stands in for the netDxf package's table collections (Layers with their layer states,
// Linetypes): only the members VelviLin calls. Names compare without case, as in DXF.
using System;
using System.Collections;
using System.Collections.Generic;
using netDxf.Tables;

namespace netDxf.Collections
{
    public class TableObjects<T> : IEnumerable<T> where T : TableObject
    {
        internal readonly List<T> Items = new List<T>();
        private readonly Dictionary<string, T> _byName = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal TableObjects() { }

        public T this[string name] => name != null && _byName.TryGetValue(name, out var t) ? t : null;

        public bool Contains(string name) => name != null && _byName.ContainsKey(name);

        /// <summary>Adds the object, or gives back the one of the same name already there.</summary>
        public T Add(T item)
        {
            if (_byName.TryGetValue(item.Name, out var existing)) return existing;
            // One of another document is added as a copy, so its record is not written twice.
            if (item.Owner != null && item.Owner != this) item = (T)item.Detached();
            item.Owner = this;
            Items.Add(item);
            _byName[item.Name] = item;
            return item;
        }

        /// <summary>Removes the named object; false when there is none.</summary>
        public bool Remove(string name)
        {
            if (name == null || !_byName.TryGetValue(name, out var t)) return false;
            _byName.Remove(name);
            Items.Remove(t);
            t.Owner = null;
            return true;
        }

        internal void Load(T item)
        {
            item.Owner = this;
            Items.Add(item);
            _byName.TryAdd(item.Name, item);
        }

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Layers : TableObjects<Layer>
    {
        internal Layers() { }

        public LayerStateManager StateManager { get; } = new LayerStateManager();
    }

    public sealed class Linetypes : TableObjects<Linetype>
    {
        internal Linetypes() { }
    }

    public sealed class LayerStateManager : IEnumerable<LayerState>
    {
        internal readonly List<LayerState> Items = new List<LayerState>();

        internal LayerStateManager() { }

        public IEnumerator<LayerState> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
