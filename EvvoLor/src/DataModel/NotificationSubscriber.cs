/*
 * Holds one push-notification subscriber's channel and contact details as a serializable data
 * object. The three-argument constructor fills the channel name, channel URI and user ID, and
 * email, locale and phone are set separately. Every setter compares the new value with the stored
 * one and, only when they differ, calls NotifyPropertyChanging before writing the field and
 * NotifyPropertyChanged after it, so assigning an equal value raises nothing.
 */
using EvvoLor.Utility;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{

    [DataContract]
    [ScbeType("notificationSubscriber")]
    [ScbeSoftDelete(false)]
    public class NotificationSubscriber : ScbeObject
    {
        private string _channelName;
        private string _channelUri;
        private string _email;
        private string _locale;
        private string _phone;
        private string _userId;

        /// <summary>
        /// The parameterless constructor leaves every field null, and with EmitDefaultValue=false
        /// those null members are left out when the data contract serializer writes the object.
        /// </summary>
        public NotificationSubscriber() { }        

        public NotificationSubscriber(string channelName, string channelUri, string userId)
        {
            this.channelName = channelName;
            this.channelUri = channelUri;
            this.userId = userId;
        }

        [DataMember(EmitDefaultValue=false)]
        public string channelName
        {
            get { return _channelName; }
            // String != compares by value, so setting "a" over an existing "a" skips both
            // notifications.
            set { if (_channelName != value) { NotifyPropertyChanging("channelName"); _channelName = value; NotifyPropertyChanged("channelName"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string channelUri
        {
            get { return _channelUri; }
            set { if (_channelUri != value) { NotifyPropertyChanging("channelUri"); _channelUri = value; NotifyPropertyChanged("channelUri"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string email
        {
            get { return _email; }
            set { if (_email != value) { NotifyPropertyChanging("email"); _email = value; NotifyPropertyChanged("email"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string locale
        {
            get { return _locale; }
            set { if (_locale != value) { NotifyPropertyChanging("locale"); _locale = value; NotifyPropertyChanged("locale"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string phone
        {
            get { return _phone; }
            set { if (_phone != value) { NotifyPropertyChanging("phone"); _phone = value; NotifyPropertyChanged("phone"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string userId
        {
            get { return _userId; }
            set { if (_userId != value) { NotifyPropertyChanging("userId"); _userId = value; NotifyPropertyChanged("userId"); } }
        }
    }
}
