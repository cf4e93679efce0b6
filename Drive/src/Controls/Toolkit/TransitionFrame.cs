namespace Drive.Controls.Toolkit
{
    using Microsoft.Phone.Controls;

    /// <summary>
    /// The application's root frame; pages change without transition animations.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
