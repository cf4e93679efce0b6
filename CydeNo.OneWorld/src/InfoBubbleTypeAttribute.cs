using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Defines data to widget association through annotation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class InfoBubbleTypeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBubbleTypeAttribute" /> class.
        /// </summary>
        /// <param name="infoBubbleType">Type of the info bubble.</param>
        public InfoBubbleTypeAttribute(Type infoBubbleType)
        {
            // The bubble type is stored as given; a null type makes both the scan and
            // SetContentTemplate skip the data type.
            this.InfoBubbleType = infoBubbleType;
        }

        /// <summary>
        /// Gets the type of the info bubble.
        /// </summary>
        /// <value>The type of the info bubble.</value>
        public Type InfoBubbleType { get; private set; }
    }
}
