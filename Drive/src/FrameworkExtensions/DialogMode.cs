namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Whether a dialog darkens the page behind it.
    /// </summary>
    public enum DialogMode
    {
        On,
        Off
    }
}
