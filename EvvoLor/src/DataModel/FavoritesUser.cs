/*
 * Represents a favorites user record carrying a required id and the last sync time as a long.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [ScbeType("favoritesUser")]
    [DataContract]
    public class FavoritesUser : ScbeObject
    {
        /// <summary>
        /// Marks the redeclared id as required. It reads and writes base.id and, having no
        /// DataMember, is not itself a contract member.
        /// </summary>
        [ScbeRequiredProperty]
        public new string id
        {
            get
            {
                return base.id;
            }
            set
            {
                base.id = value;
            }
        }

        private long _lastSyncTime;
        /// <summary>
        /// Zero is the default value and is omitted when serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long lastSyncTime
        {
            get
            {
                return _lastSyncTime;
            }
            set
            {
                if (_lastSyncTime != value)
                {
                    NotifyPropertyChanging("lastSyncTime");
                    _lastSyncTime = value;
                    NotifyPropertyChanged("lastSyncTime");
                }
            }
        }
    }
}
