/*
 * Maps one row of a LINQ to SQL table that records sync state. The row holds a database-generated
 * integer id, a creator id, a nullable type tag and a lastSyncTime stored as a long. Each setter
 * raises PropertyChanging, writes the field, then raises PropertyChanged, and it does so only when
 * the value actually differs. This lets a DataContext track edits to a record without comparing
 * every column itself.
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

namespace EvvoLor.DataContext
{
    [Table()]
    public class MelsanorSyncRecord : INotifyPropertyChanged, INotifyPropertyChanging
    {
        // Table Mapping Information
        private int _id;
        private string _creatorId;
        private string _type;


        /// <summary>
        /// The database assigns this key on insert, and AutoSync.OnInsert writes it back into id
        /// after SubmitChanges. Any value set beforehand is not sent with the insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]    //Must use this so can have single primary key
        public int id
        {
            get
            {
                return this._id;
            }

            set
            {
                // Assigning the current value again raises no events, so the record is not marked
                // as changed.
                if ((this._id != value))
                {
                    this.NotifyPropertyChanging("id");
                    this._id = value;
                    this.NotifyPropertyChanged("id");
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
                if ((this._creatorId != value))
                {
                    this.NotifyPropertyChanging("creatorId");
                    this._creatorId = value;
                    this.NotifyPropertyChanged("creatorId");
                }
            }
        }

        /// <summary>
        /// CanBeNull=true lets a record be stored with no type tag.
        /// </summary>
        [Column(CanBeNull=true)]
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



        /// <summary>
        /// A new record starts with 0 here until a value is assigned.
        /// </summary>
        private long _lastSyncTime;

        [Column(CanBeNull=true)]
        public long lastSyncTime
        {
            get
            {
                return this._lastSyncTime;
            }

            set
            {
                // The comparison is numeric. For example, storing the same time twice leaves the
                // record unchanged for the tracker.
                if ((this._lastSyncTime != value))
                {
                    this.NotifyPropertyChanging("lastSyncTime");
                    this._lastSyncTime = value;
                    this.NotifyPropertyChanged("lastSyncTime");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event with this record as sender, and only when a handler is attached.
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
        /// Must run before the field is written, as each setter does, so the change tracker can
        /// capture the original value first.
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
