// Stands in for the netDxf package's ObservableDictionary: only the members VelviLin calls.
using System.Collections.Generic;

namespace netDxf.Collections
{
    public class ObservableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;

        /// <summary>
        /// Adding and removing raise no events here, unlike netDxf's ObservableDictionary.
        /// </summary>
        public bool Remove(TKey key) => _items.Remove(key);

        internal void Add(TKey key, TValue value) => _items.Add(key, value);

        internal bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
    }
}
