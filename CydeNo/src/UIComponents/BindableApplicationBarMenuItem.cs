namespace CydeNo.UIComponents
{
    using Microsoft.Phone.Shell;

    /// <summary>
    /// A bindable application bar menu item.
    /// </summary>
    public class BindableApplicationBarMenuItem : BindableApplicationBarElement<ApplicationBarMenuItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindableApplicationBarMenuItem"/> class.
        /// </summary>
        public BindableApplicationBarMenuItem()
        {
            // The item starts with non-empty placeholder text; it is replaced once the Text
            // property changes.
            this.Element = new ApplicationBarMenuItem { Text = "Text" };
            this.IsVisible = true;
        }
    }
}
