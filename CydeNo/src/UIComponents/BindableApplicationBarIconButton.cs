namespace CydeNo.UIComponents
{
    using System;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// A bindable application bar icon button.
    /// </summary>
    public class BindableApplicationBarIconButton : BindableApplicationBarElement<ApplicationBarIconButton>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindableApplicationBarIconButton"/> class.
        /// </summary>
        public BindableApplicationBarIconButton()
        {
            // The button starts with non-empty placeholder text; it is replaced once the Text
            // property changes.
            this.Element = new ApplicationBarIconButton { Text = "Text" };
        }

        /// <summary>
        /// Gets or sets a value indicating the URI location of the button's icon image.
        /// </summary>
        public Uri IconUri
        {
            get
            {
                // This is a plain CLR property forwarding to Element, not a dependency property,
                // so it cannot be a binding target.
                return this.Element.IconUri;
            }

            set
            {
                this.Element.IconUri = value;
            }
        }
    }
}
