/*
 * Defines the abstract base for nested data-contract objects. It supplies only change
 * notification, raising PropertyChanging and PropertyChanged for a given property name, and has no
 * identity or bookkeeping fields of its own.
 */
namespace EvvoLor.DataModel
{
    using EvvoLor.Db;
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    [DataContract]
    public abstract class MelsanorSubObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Internal, so only code in this assembly raises these events; nothing is raised when
        /// there are no subscribers.
        /// </summary>
        internal void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        internal void NotifyPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
