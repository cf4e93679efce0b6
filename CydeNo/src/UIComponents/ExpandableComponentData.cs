namespace CydeNo.UIComponents
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Data for the ExpandableComponent.
    /// </summary>
    [DataContract(Name = "ExpandableComponentData")]
    public class ExpandableComponentData
    {
        /// <summary>
        /// Gets or sets a value indicating if the ExpandableComponent is expanded or collapsed.
        /// </summary>
        [DataMember(Name = "isopen")]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if user has interacted with the ExpandableComponent.
        /// </summary>
        [DataMember(Name = "isuserinteracted")]
        public bool IsUserInteracted { get; set; }
    }
}
