using System;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents the InfoBubbleData of the DescriptionInfoBubble type.
    /// This class contains a title and description.
    /// </summary>
    [DataContract(Name = "DescriptionInfoBubbleData")]
    [InfoBubbleType(typeof(DescriptionInfoBubble))]
    public class DescriptionInfoBubbleData : BubbleMarker
    {
        private string descriptionColor;
        private string description;

        /// <summary>
        /// Gets or sets the descriptions text. 
        /// </summary>
        [DataMember(Name = "description")]
        public virtual string Description
        {
            get { return description; }
            set
            {
                // Null and empty count as the same value, so switching between them keeps the old
                // value and sends no notification. For example, setting "" while the field is null
                // leaves it null.
                if (String.IsNullOrEmpty(description) && String.IsNullOrEmpty(value) ||
                   ((description != null) && (description == value)))
                {
                    return;
                }

                description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the description text color in HTML format.
        /// This optional property is only available through MapOverlays API.
        /// </summary>
        [DataMember(Name = "descriptionColor")]
        public string DescriptionColor
        {
            // Only a null field falls back to the default grey. An empty string stored after a
            // colour is returned as empty.
            get { return descriptionColor ?? "#999999"; }
            set
            {
                // Same null/empty rule as Description. Setting "" while unset keeps the field
                // null, so the getter still returns "#999999".
                if (String.IsNullOrEmpty(descriptionColor) && String.IsNullOrEmpty(value) ||
                   ((descriptionColor != null) && (descriptionColor == value)))
                {
                    return;
                }

                descriptionColor = value;
                OnPropertyChanged("DescriptionColor");
            }
        }
    }
}
