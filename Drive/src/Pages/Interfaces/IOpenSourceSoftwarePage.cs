namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using System.Windows.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for page to display open source SW licenses of The.Drive
    /// </summary>
    public interface IOpenSourceSoftwarePage : IPage
    {
        /// <summary>
        /// Adds TextBlock to the container
        /// </summary>
        void AddTextBlock(TextBlock textBlock);
    }
}
