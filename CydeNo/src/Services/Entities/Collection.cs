using System;
using System.Collections.Generic;
using System.ComponentModel;
using CydeNo.Services.Entities.Place;
using System.Runtime.CompilerServices;

namespace CydeNo.Services.Entities
{
    /// <summary>
    /// Collection class
    /// </summary>
    public class Collection : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Property changed fields
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public Collection()
        {
        }

        /// <summary>
        /// Creates the collection with its name, its favourites (a new list when null) and its id.
        /// </summary>
        public Collection(string name, List<SearchResult> favorites, int id)
        {
            this.name = name;
            Favorites = favorites ?? new List<SearchResult>();
            Id = id;
        }

        #region Properties
        /// <summary>
        /// The favourites in the collection.
        /// </summary>
        public List<SearchResult> Favorites { get; set; }

        

        /// <summary>
        /// Collection record ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Only Name raises PropertyChanged. Id, Description and LastUpdated change without
        /// notification.
        /// </summary>
        private string name;

        /// <summary>
        /// Name of the collection
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Description of the collection
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Last updated time
        /// </summary>
        public DateTime LastUpdated { get; set; }
        #endregion

        /// <summary>
        /// Checks if both object's record ids are the same
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            // Equality is decided by Id, through GetHashCode. Comparing a collection whose Id is 0
            // throws instead of returning false.
            if (other is Collection)
            {
                return GetHashCode().Equals((other as Collection).GetHashCode());
            }
            return false;
        }

        /// <summary>
        /// Get Collection hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Id 0 is rejected, so such a collection cannot be hashed or used as a dictionary key.
            if (Id == 0)
            {
                throw new InvalidOperationException("Id of the collection cannot be null while using it with a dictionary.");
            }
            return Id.GetHashCode();
        }

        /// <summary>
        /// Notify that a property value was set
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var propertyChanged = PropertyChanged;
            // The handler is copied to a local before the check. An empty or null property name
            // raises nothing.
            if (propertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
