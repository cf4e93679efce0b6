/*
 * Records a recently used place with the time it was accessed. It is tagged without soft delete
 * and capped at 25 members ordered by accessedTime.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [ScbeType("recentPlace")]

    [ScbeSoftDelete(false)]

    [ScbeMemberLimitOrderField("accessedTime")]
    [ScbeMemberLimit(25)]

    public class RecentPlace : Place
    {
        private long _accessedTime;
        [DataMember(EmitDefaultValue = false)]
        public long accessedTime
        {
            get
            {
                return _accessedTime;
            }
            set
            {
                // Zero, the default, is left out when serialized.
                if (_accessedTime != value)
                {
                    NotifyPropertyChanging("accessedTime");
                    _accessedTime = value;
                    NotifyPropertyChanged("accessedTime");
                }
            }
        }
    }
}
