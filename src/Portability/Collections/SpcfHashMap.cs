#region Using Directives
using System.Collections.Generic;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>
    /// Wraps a Dictionary. The constructor is internal, so other assemblies create instances only
    /// through SpcfFactory.
    /// </summary>
    public class SpcfHashMap<K, V>
    {
        private Dictionary<K, V> mItems = new Dictionary<K, V>();

        internal SpcfHashMap()
        {
        }

        // Gives the default value of V when the key is absent.
        public V GetItem(K key)
        {
            V item;
            // TryGetValue leaves item at default(V) when the key is absent, so a stored null reads
            // the same as an absent key.
            mItems.TryGetValue(key, out item);
            return item;
        }

        // Replaces the value of a key that is already present.
        public void Add(K key, V item)
        {
            mItems[key] = item;
        }

        public bool ContainsKey(K key)
        {
            return mItems.ContainsKey(key);
        }

        public void Clear()
        {
            mItems.Clear();
        }
    }
}
