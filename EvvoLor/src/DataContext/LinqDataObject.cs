/*
 * Maps one row of a LINQ to SQL table that holds a syncable object. The row has an identity key, a
 * creator, a type tag, modified and deleted flags, a text payload and three collection-id strings.
 * Every mapped property uses the same setter pattern: it raises PropertyChanging, writes the
 * field, then raises PropertyChanged, and it skips all three when the new value equals the old.
 * This lets a DataContext that tracks the entity record only real changes. Both filling
 * constructors route their values through these same setters, so they raise the same events as
 * later assignments.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using EvvoLor.DataModel;

using SQLiteComponent;

namespace EvvoLor.DataContext
{
    /// <summary>
    /// With no Name given, LINQ to SQL uses the class name as the table name.
    /// </summary>
    [Table()]
    public class LinqDataObject : INotifyPropertyChanged, INotifyPropertyChanging, IMelsanorDataObject
    {
        // Table Mapping Information
        private int _localId;
        /// <summary>
        /// No Column names a Storage field, so LINQ to SQL reads and writes the properties
        /// themselves, and rows loaded from the database also pass through the setters.
        /// </summary>
        private string _creatorId;
        private string _type;
        private bool _locallyModified;
        private string _id;
        private string _clientId;
        private bool _deleted;
        private string _data;

        /// <summary>
        /// This is the table's only key column, so the DataContext tells entities apart by it
        /// alone. Because it is database-generated, it is left out of INSERT statements, and
        /// AutoSync.OnInsert copies the new value back into localId after SubmitChanges.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]    //Must use this so can have single primary key
        public int localId
        {
            get
            {
                return this._localId;
            }

            set
            {
                // For example, setting localId to 5 when it already holds 5 raises neither event,
                // and the change tracker sees nothing.
                if ((this._localId != value))
                {
                    this.NotifyPropertyChanging("localId");
                    this._localId = value;
                    this.NotifyPropertyChanged("localId");
                }
            }
        }

        [Column()]
        public string creatorId
        {
            get
            {
                return this._creatorId;
            }

            set
            {
                // For strings, != compares contents, so assigning an equal but separate string, or
                // null over null, raises no events.
                if ((this._creatorId != value))
                {
                    this.NotifyPropertyChanging("creatorId");
                    this._creatorId = value;
                    this.NotifyPropertyChanged("creatorId");
                }
            }
        }

        [Column()]
        public string type	// Replaces Entity<type>. For example, when syncing Note's, set this to be synced to Note.
        {
            get
            {
                return this._type;
            }

            set
            {
                if ((this._type != value))
                {
                    this.NotifyPropertyChanging("type");
                    this._type = value;
                    this.NotifyPropertyChanged("type");
                }
            }
        }

        [Column()]
        public bool locallyModified
        {
            get
            {
                return this._locallyModified;
            }

            set
            {
                if ((this._locallyModified != value))
                {
                    this.NotifyPropertyChanging("locallyModified");
                    this._locallyModified = value;
                    this.NotifyPropertyChanged("locallyModified");
                }
            }
        }

        [Column()]
        public string id
        {
            get
            {
                return this._id;
            }

            set
            {
                if ((this._id != value))
                {
                    this.NotifyPropertyChanging("id");
                    this._id = value;
                    this.NotifyPropertyChanged("id");
                }
            }
        }

        [Column()]
        public string clientId
        {
            get
            {
                return this._clientId;
            }

            set
            {
                if ((this._clientId != value))
                {
                    this.NotifyPropertyChanging("clientId");
                    this._clientId = value;
                    this.NotifyPropertyChanged("clientId");
                }
            }
        }

        [Column()]
        public bool deleted
        {
            get
            {
                return this._deleted;
            }

            set
            {
                if ((this._deleted != value))
                {
                    this.NotifyPropertyChanging("deleted");
                    this._deleted = value;
                    this.NotifyPropertyChanged("deleted");
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never keeps data out of the WHERE clause that LINQ to SQL builds for
        /// optimistic concurrency, so a change made elsewhere to data alone does not cause a
        /// conflict on update. NOT NULL means that submitting a row whose data is null fails at the
        /// database.
        /// </summary>
        [Column(DbType = "NTEXT NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public string data
        {
            get
            {
                return this._data;
            }

            set
            {
                if ((this._data != value))
                {
                    this.NotifyPropertyChanging("data");
                    this._data = value;
                    this.NotifyPropertyChanged("data");
                }
            }
        }

        private string _localCollectionId;

        /// <summary>
        /// Like the two columns below it, this is a plain nullable string column with no
        /// constraints beyond the default mapping.
        /// </summary>
        [Column()]
        public string localCollectionId
        {
            get
            {
                return this._localCollectionId;
            }

            set
            {
                if ((this._localCollectionId != value))
                {
                    this.NotifyPropertyChanging("localCollectionId");
                    this._localCollectionId = value;
                    this.NotifyPropertyChanged("localCollectionId");
                }
            }
        }

        private string _localCollectionIdAdded;

        [Column()]
        public string localCollectionIdAdded
        {
            get
            {
                return this._localCollectionIdAdded;
            }

            set
            {
                if ((this._localCollectionIdAdded != value))
                {
                    this.NotifyPropertyChanging("localCollectionIdAdded");
                    this._localCollectionIdAdded = value;
                    this.NotifyPropertyChanged("localCollectionIdAdded");
                }
            }
        }


        private string _localCollectionIdRemoved;

        [Column()]
        public string localCollectionIdRemoved
        {
            get
            {
                return this._localCollectionIdRemoved;
            }

            set
            {
                if ((this._localCollectionIdRemoved != value))
                {
                    this.NotifyPropertyChanging("localCollectionIdRemoved");
                    this._localCollectionIdRemoved = value;
                    this.NotifyPropertyChanged("localCollectionIdRemoved");
                }
            }
        }



        /// <summary>
        /// LINQ to SQL needs this constructor to materialize rows. It leaves every field at its
        /// default (0, null or false), so data must be set before the object is inserted.
        /// </summary>
        public LinqDataObject()
        {
            
        }

		/// <summary>
		/// Sets seven values through the setters. clientId and the three collection-id fields stay
		/// null, and the localId passed in is replaced by the generated key when the object is
		/// inserted.
		/// </summary>
		public LinqDataObject(int localId , string creatorId , string type , bool locallyModified , string id , bool deleted , string data, ScbeObject melsanorObject)
		{
			this.localId = localId;
			this.creatorId = creatorId;
			this.type = type;
			this.locallyModified = locallyModified;
			this.id = id;
			this.deleted = deleted;
			this.data = data;
		}
		/// <summary>
		/// Sets all eleven mapped values in declaration order. A value equal to the field's default
		/// raises no events; for example, passing false for deleted changes nothing, since the
		/// field already holds false.
		/// </summary>
		public LinqDataObject(int localId , string creatorId , string type , bool locallyModified , string id , string clientId , bool deleted , string data, string localCollectionId, string localCollectionIdAdded, string localCollectionIdRemoved)
        {
			this.localId = localId;
			this.creatorId = creatorId;
			this.type = type;
			this.locallyModified = locallyModified;
			this.id = id;
			this.clientId = clientId;
			this.deleted = deleted;
			this.data = data;
			this.localCollectionId = localCollectionId;
			this.localCollectionIdAdded = localCollectionIdAdded;
			this.localCollectionIdRemoved = localCollectionIdRemoved;
        }
    
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event with this object as sender, and only when a handler is attached.
        /// Because the method is internal, only code in this assembly can raise it directly.
        /// </summary>
        internal void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// LINQ to SQL's change tracker listens for this event so it can copy an entity's original
        /// values before the first write. That is why each setter calls this before it assigns the
        /// field, never after.
        /// </summary>
        internal void NotifyPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
}
}
