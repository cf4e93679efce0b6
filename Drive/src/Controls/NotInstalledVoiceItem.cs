/*
 * A voice-list item for voices that are not installed. It builds on the installed-voice item, adds
 * download progress and file size as dependency properties a template can bind to, and adds a
 * plain subtitle string.
 */
using System.Windows;

namespace Drive.Controls
{

    /// <summary>
    /// Control for items in the list of voices in the character selection that are not installed.
    /// </summary>
    public class NotInstalledVoiceItem : InstalledVoiceItem
    {
        private static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(NotInstalledVoiceItem), null);
        private static readonly DependencyProperty FileSizeProperty = DependencyProperty.Register("FileSize", typeof(string), typeof(NotInstalledVoiceItem), null);

        public NotInstalledVoiceItem()
        {
            // Makes the style lookup use this type, so the item gets its own template instead of
            // the base item's.
            DefaultStyleKey = typeof(NotInstalledVoiceItem);
        }

        public double Progress
        {
            get
            {
                return (double)GetValue(ProgressProperty);
            }
            set
            {
                SetValue(ProgressProperty, value);
            }
        }

        public string FileSize
        {
            get
            {
                return (string)GetValue(FileSizeProperty); ;
            }
            set
            {
                SetValue(FileSizeProperty, value);
            }
        }

        /// <summary>
        /// This is a plain auto-property, not a dependency property, so setting it raises no change
        /// notification for bindings.
        /// </summary>
        public string InitialSubtitle { get; set; }
    }
}
