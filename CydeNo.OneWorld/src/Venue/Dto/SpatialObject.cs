using System.ComponentModel;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the base class of all OneWorld data transfer objects.
    /// The most common properties of the OneWorld data object are consolidated to this class.
    /// </summary>
    [DataContract]
    public class SpatialObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Implements INotifyPropertyChange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        /// <summary>
        /// Gets or sets the unique identifier of the current spatial object.
        /// </summary>
        [DataMember(Name = "gml:id")]
        public string Id { get; set; }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// OnPropertyChanged.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when there are no subscribers or when no property name is given.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // Methods
    }
}
