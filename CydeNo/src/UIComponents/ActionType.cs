namespace CydeNo.UIComponents
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Action type that specifies what will happen after the button is clicked.
    /// </summary>
    [DataContract]
    public enum ActionType
    {
        /// <summary>
        /// The EnumMember values are the exact strings used when the action is serialized; renaming
        /// one breaks existing data.
        /// </summary>
        [EnumMember(Value = "openPlacePage")]
        OpenPlacePage,

        [EnumMember(Value = "directionsDestination")]
        DirectionsDestination,

        [EnumMember(Value = "directionsOrigin")]
        DirectionsOrigin,

        [EnumMember(Value = "directionsDestinationFromMyPosition")]
        DirectionsDestinationFromMyPosition
    }
}
