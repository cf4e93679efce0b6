/*
 * Displays text blocks supplied by a caller, appending each one to the content container in call
 * order.
 */
using System.Windows.Controls;
using Drive.Pages.Interfaces;
using System.Windows;

namespace Drive.Pages
{
    public partial class OpenSourceSoftwarePage : IOpenSourceSoftwarePage
    {
        public OpenSourceSoftwarePage()
        {
            this.InitializeComponent ();
        }

        public void AddTextBlock(TextBlock textBlock)
        {
            this.ContentContainer.Items.Add (textBlock);
        }
        
    }
}
