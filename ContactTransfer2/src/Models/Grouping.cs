using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ContactTransfer2.Models
{
    /// <summary>
    /// A group of a grouped ListView, with its header Key.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }
    }
}
