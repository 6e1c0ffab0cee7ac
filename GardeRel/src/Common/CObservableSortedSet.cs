using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Common
{
    /// <summary>
    /// A set whose items are kept in the order of their CompareTo and told apart by Equals. Every
    /// addition and removal is reported through CollectionChanged with the item's position.
    /// </summary>
    public class CObservableSortedSet<T> : IEnumerable<T>, INotifyCollectionChanged where T : IComparable
    {
        readonly List<T> _items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// An item equal to one already held is not added. Items that compare equal keep the
        /// order in which they were added.
        /// </summary>
        public bool Add(T item)
        {
            if (_items.Contains(item))
            {
                return false;
            }

            int index = _items.FindIndex(i => item.CompareTo(i) < 0);
            if (index < 0)
            {
                index = _items.Count;
            }
            _items.Insert(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            return true;
        }

        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            T removed = _items[index];
            _items.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
            return true;
        }

        public void Clear()
        {
            _items.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }
}
