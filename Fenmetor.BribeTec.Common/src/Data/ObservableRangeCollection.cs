/*
 * ObservableCollection that adds, removes or replaces many items with one collection-changed event
 * rather than one per item. Each method changes the inner Items list, which raises no events, then
 * raises property-changed and collection-changed notifications itself. Add mode reports the new
 * items and their start index; Reset mode, RemoveRange and ReplaceRange report a reset so bound
 * views reload everything.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    public class ObservableRangeCollection<T>
        : ObservableCollection<T>
    {
        public ObservableRangeCollection() : base() { }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// A null collection throws; CheckReentrancy throws if a collection-changed handler tries
        /// to modify the collection.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            CheckReentrancy();

            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                // The source is enumerated once and added directly, then a single Reset event is
                // raised.
                foreach (var i in collection)
                {
                    Items.Add(i);
                }

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("NavigationItem[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                return;
            }

            // Start index is the count before adding: with 3 items, adding 2 reports them at index
            // 3, filling positions 3 and 4.
            var startIndex = Count;
            // A List is used as is; any other sequence is copied once so it is enumerated a single
            // time and the event gets a fixed list.
            var itemsAdded = collection is List<T> ? (List<T>)collection : new List<T>(collection);
            foreach (var item in itemsAdded)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("NavigationItem[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsAdded, startIndex));
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Each Remove deletes only the first equal item, and items not present are skipped; a
            // Reset is raised even if nothing was removed.
            foreach (var i in collection)
            {
                Items.Remove(i);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Leaves the collection holding just this one item.
        /// </summary>
        public void Replace(T item) => ReplaceRange(new T[] { item });

        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Clearing Items raises nothing, so the Reset from AddRange is the only notification
            // for the whole replacement.
            Items.Clear();
            AddRange(collection, NotifyCollectionChangedAction.Reset);
        }
    }
}
