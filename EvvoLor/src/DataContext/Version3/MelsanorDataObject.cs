/*
 * Maps one row of the version 3 data object table, which holds the version 2 columns plus
 * localCollectionId, localCollectionIdAdded and localCollectionIdRemoved. These are the three
 * columns version 3's Migrate adds to the existing table. LINQ to SQL reads and writes every
 * Column property. Each setter assigns only when the new value differs, so setting an equal value
 * leaves the field untouched. The full constructor copies the version 1 fields and leaves clientId
 * and the three collection fields null.
 */
using EvvoLor.DataContext.Version2;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace EvvoLor.DataContext.Version3
{
    [Table]
    public class MelsanorDataObject
    {
        /// <summary>
        /// LINQ to SQL calls this parameterless constructor when it builds an object from a query
        /// row.
        /// </summary>
        public MelsanorDataObject()
        {
        }

        /// <summary>
        /// melsanorObject is accepted but not stored, since this type has no such property;
        /// clientId and the collection fields must be set afterward if they are needed.
        /// </summary>
        public MelsanorDataObject(int localId, String creatorId, String type, bool locallyModified, String id, bool deleted, String data, DataModel.ScbeObject melsanorObject)
        {
            this.localId = localId;
            this.creatorId = creatorId;
            this.type = type;
            this.locallyModified = locallyModified;
            this.id = id;
            this.deleted = deleted;
            this.data = data;
        }

        private int _localId;

        /// <summary>
        /// This is an identity column: the database picks the value on insert and ignores the one
        /// set here, and AutoSync.OnInsert writes it back to _localId after SubmitChanges.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int localId
        {
            get
            {
                return _localId;
            }
            set
            {
                // There is no change notification here, so LINQ to SQL finds changed columns by
                // comparing against its own copy of the original values when changes are
                // submitted.
                if (_localId != value)
                {
                    _localId = value;
                }
            }
        }

        private string _creatorId;

        [Column]
        public string creatorId
        {
            get
            {
                return _creatorId;
            }
            set
            {
                if (_creatorId != value)
                {
                    _creatorId = value;
                }
            }
        }

        private string _type;

        [Column]
        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
            }
        }

        private bool _locallyModified;

        [Column]
        public bool locallyModified
        {
            get
            {
                return _locallyModified;
            }
            set
            {
                if (_locallyModified != value)
                {
                    _locallyModified = value;
                }
            }
        }

        private string _id;

        [Column]
        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
            }
        }

        private string _clientId;

        /// <summary>
        /// Rows carried from version 1 hold null here until code sets a clientId.
        /// </summary>
        [Column]
        public string clientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                if (_clientId != value)
                {
                    _clientId = value;
                }
            }
        }

        private bool _deleted;

        [Column]
        public bool deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                if (_deleted != value)
                {
                    _deleted = value;
                }
            }
        }

        private string _data;

        /// <summary>
        /// Because of NOT NULL, data must hold a string, possibly empty, whenever the row is
        /// inserted or updated; UpdateCheck.Never keeps this text out of the conflict check on
        /// updates.
        /// </summary>
        [Column(DbType = "NTEXT NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public string data
        {
            get
            {
                return _data;
            }
            set
            {
                if (_data != value)
                {
                    _data = value;
                }
            }
        }

        private string _localCollectionId;

        /// <summary>
        /// This column and the two that follow exist in the database only after version 3's Migrate
        /// has run its schema update, and rows carried from version 2 hold null in each.
        /// </summary>
        [Column]
        public string localCollectionId
        {
            get
            {
                return _localCollectionId;
            }
            set
            {
                if (_localCollectionId != value)
                {
                    _localCollectionId = value;
                }
            }
        }

        /// <summary>
        /// This field is mapped as its own column and is independent of localCollectionId; setting
        /// one does not change the other.
        /// </summary>
        private string _localCollectionIdAdded;
        [Column]
        public string localCollectionIdAdded
        {
            get
            {
                return _localCollectionIdAdded;
            }
            set
            {
                if (_localCollectionIdAdded != value)
                {
                    _localCollectionIdAdded = value;
                }
            }
        }
        /// <summary>
        /// This field is mapped as its own column; like the other two collection fields, it is
        /// never set by the full constructor.
        /// </summary>
        private string _localCollectionIdRemoved;
        [Column]
        public string localCollectionIdRemoved
        {
            get
            {
                return _localCollectionIdRemoved;
            }
            set
            {
                if (_localCollectionIdRemoved != value)
                {
                    _localCollectionIdRemoved = value;
                }
            }
        }
    }
}
