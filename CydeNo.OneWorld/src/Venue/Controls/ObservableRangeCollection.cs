using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CydeNo.OneWorld.Venue.Controls
{
    /// <typeparam name="T"></typeparam>
    internal class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Default constructor.  Nothing changed here.
        /// </summary>
        public ObservableRangeCollection()
            : base()
        {
        }

        /// <summary>
        /// Constructor that takes an existing collection of items to populate the ObservableRangeCollection with.
        /// </summary>
        /// <param name="collection">IEnumerable<T> of items to add to the collection.</param>
        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Method used to Add a range of items to the ObservableRangeCollection, instead of adding them one by one.
        /// </summary>
        /// <param name="collection">IEnumerable<T> of items to add to the collection.</param>
        public void AddRange(IEnumerable<T> collection)
        {
            // A null collection is a no-op and raises no event.
            if (collection == null)
            {
                return;
            }

            // Throws if a CollectionChanged handler is changing the collection during
            // notification.
            this.CheckReentrancy();

            // Enumerated once, so a lazy sequence is not evaluated twice.
            var items = collection as IList<T> ?? collection.ToList();

            foreach (var i in items)
            {
                // Writing to Items skips per-item events, so one notification covers the whole
                // batch.
                this.Items.Add(i);
            }

            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items.ToList()));
        }

        /// <summary>
        /// Method used to remove a range of items from the ObservableRangeCollection, instead of removing them one by one.
        /// </summary>
        /// <param name="collection">IEnumerable<T> of items to remove from the collection.</param>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return;
            }

            // Enumerated once, so a lazy sequence is not evaluated twice.
            var items = collection as IList<T> ?? collection.ToList();

            foreach (var i in items)
            {
                // Writing to Items skips per-item events.
                this.Items.Remove(i);
            }

            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items.ToList()));
        }
    }
}
