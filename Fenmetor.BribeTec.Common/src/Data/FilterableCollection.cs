namespace Fenmetor.BribeTec.Common.Data
{
   using System.Collections;
   using System.Collections.Generic;
   using System.Collections.Specialized;
   using System.Collections.ObjectModel;
   using System.Linq;
   using Fenmetor.BribeTec.Common.Helpers;

   /// <summary>
   /// Represents a Filterable Collection.
   /// </summary>
   /// <typeparam name="T">Type of the collection.</typeparam>
   public class FilterableCollection<T> : ObservableObject, IEnumerable<T>
   {
      private ObservableCollection<T> _internalCollection;
      private ObservableCollection<System.Func<T, bool>> _filters;

      /// <summary>
      /// Initializes a new instance of the <see cref="FilterableCollection{T}"/> class.
      /// </summary>
      public FilterableCollection()
      {
         InternalCollection = new ObservableCollection<T>();
         Filters = new ObservableCollection<System.Func<T, bool>>();
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="FilterableCollection{T}"/> class.
      /// </summary>
      /// <param name="collection">The collection you wish to filter.</param>
      public FilterableCollection(IEnumerable<T> collection)
      {
         InternalCollection = new ObservableCollection<T>(collection);
         Filters = new ObservableCollection<System.Func<T, bool>>();
      }

      /// <summary>
      /// Gets or sets the unfiltered collection.
      /// </summary>
      public ObservableCollection<T> InternalCollection
      {
         get => _internalCollection;
         
         set
         {
            if (_internalCollection != null)
            {
               // Unregister the CollectionChanged event from the old collection.
               _internalCollection.CollectionChanged -= CollectionChanged;
            }

            // The old collection is unhooked before the swap and the new one hooked after, so only
            // one collection raises changes here.
            if (SetProperty(ref _internalCollection, value))
            {
               // FilteredCollection is recomputed on every read, so a change notice is all the UI
               // needs to refresh.
               OnPropertyChanged(nameof(FilteredCollection));
            }

            if (_internalCollection != null)
            {
               // Register the CollectionChanged event from the new collection.
               _internalCollection.CollectionChanged += CollectionChanged;
            }
         }
      }

      /// <summary>
      /// Gets or sets the filters applied to the collection.
      /// </summary>
      public ObservableCollection<System.Func<T, bool>> Filters
      {
         get => _filters;

         set
         {
            if (_filters != null)
            {
               // Unregister the CollectionChanged event from the old collection.
               _filters.CollectionChanged -= FiltersChanged;
            }

            // The same swap order as InternalCollection keeps exactly one filter list subscribed.
            if (SetProperty(ref _filters, value))
            {
               OnPropertyChanged(nameof(FilteredCollection));
            }

            if (_filters != null)
            {
               // Register the CollectionChanged event from the new collection.
               _filters.CollectionChanged += FiltersChanged;
            }
         }
      }

      /// <summary>
      /// Gets a fresh instance of the collection with filters applied.
      /// </summary>
      public IEnumerable<T> FilteredCollection => InternalCollection?.Where(x => ApplyFilters(x));
      /// <summary>
      /// Gets a value indicating whether he Filterable collection is empty.
      /// </summary>
      public bool IsEmpty => InternalCollection.IsEmpty();

      /// <summary>
      /// Clears the collection.
      /// </summary>
      public void Clear()
      {
         InternalCollection?.Clear();
      }

      /// <summary>
      /// Remove an item from the collection.
      /// </summary>
      /// <param name="item">The item to remove.</param>
      public void Remove(T item)
      {
         InternalCollection?.Remove(item);
      }

      /// <summary>
      /// Replaces the existing set of filters with a new set.
      /// </summary>
      /// <param name="filters">The filters to apply to the list.</param>
      public void SetFilters(IEnumerable<System.Func<T, bool>> filters)
      {
         // Replacing the list raises one change notice instead of one per filter added.
         Filters = new ObservableCollection<System.Func<T, bool>>(filters);
      }

      /// <summary>
      /// Gets an enumerator for the collection.
      /// </summary>
      /// <returns>An IEnumerator for the collection.</returns>
      public IEnumerator<T> GetEnumerator()
      {
         // Enumeration yields the unfiltered items; use FilteredCollection for the filtered view.
         return InternalCollection.GetEnumerator();
      }

      /// <summary>
      /// Gets an enumerator for the collection.
      /// </summary>
      /// <returns>An IEnumerator for the collection.</returns>
      IEnumerator IEnumerable.GetEnumerator()
      {
         return InternalCollection.GetEnumerator();
      }

      private bool ApplyFilters(T item)
      {
         // No filters means every item passes.
         if (Filters.IsEmpty())
         {
            return true;
         }

         // Filters are combined with AND and stop at the first that rejects the item.
         foreach (var filter in Filters)
         {
            if (!filter.Invoke(item))
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Any add, remove or reset in the items invalidates the filtered view.
      /// </summary>
      private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         OnPropertyChanged(nameof(FilteredCollection));
      }

      /// <summary>
      /// Adding or removing a filter also invalidates the filtered view.
      /// </summary>
      private void FiltersChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         OnPropertyChanged(nameof(FilteredCollection));
      }
   }
}
