using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Typical place attributes include accessibility details, free Wi-Fi, etc.
    /// </summary>
    public class ManagedPlaceAttribute
    {
        /// <summary>
        /// Either a fresh native attribute or one handed in by internal code; never null from the
        /// public constructor.
        /// </summary>
        private readonly Nokia.CALTATO.IPlaceAttribute placeAttribute;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceAttribute"/> class.
        /// </summary>
        public ManagedPlaceAttribute()
        {
            this.placeAttribute = new Nokia.CALTATO.PlaceAttribute();
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceAttribute"/> class by wrapping an <see cref="Nokia.NMAA.IPlaceAttribute"/> instance.
        /// </summary>
        /// <param name="placeAttribute"><see cref="Nokia.NMAA.IPlaceAttribute"/> instance.</param>
        internal ManagedPlaceAttribute(Nokia.CALTATO.IPlaceAttribute placeAttribute)
        {
            this.placeAttribute = placeAttribute;
        }

        /// <summary>
        /// Gets a unique identifier among the place attributes. If there is another place attribute with the same SingleValue, they are in the same place attributes group.
        /// </summary>
        public string Id
        {
            get { return this.placeAttribute.Id; }
        }

        /// <summary>
        /// Gets a translated category name.
        /// </summary>
        public string Label
        {
            get { return this.placeAttribute.Label; }
        }

        /// <summary>
        /// Gets a translated name of item being described.
        /// </summary>
        public string Text
        {
            get { return this.placeAttribute.Text; }
        }

        /// <summary>
        /// Exposes the wrapped native object so other wrappers in this library can pass it back to
        /// native calls.
        /// </summary>
        internal Nokia.CALTATO.IPlaceAttribute PlaceAttribute
        {
            get { return this.placeAttribute; }
        }
    }
}
