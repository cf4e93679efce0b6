using System.Runtime.Serialization;

namespace HERE.Analytics.Settings
{
    /// <summary>
    /// The stored analytics settings.
    /// </summary>
    [DataContract]
    internal class SettingsData
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public bool OptOut { get; set; }
    }
}
