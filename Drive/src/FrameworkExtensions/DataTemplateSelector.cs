using System.Windows;
using System.Windows.Controls;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Picks the template from Resources keyed by the content's runtime type name, e.g. a Route
    /// instance uses the resource "Route".
    /// </summary>
    public class DataTemplateSelector : ContentControl
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            DataTemplate template = GetDefaultContentTemplate();

            // With content but no matching resource the template becomes null; the default applies
            // only when content is null.
            if (newContent != null)
            {
                string dataType = newContent.GetType().Name;
                template = Resources[dataType] as DataTemplate;
            }

            ContentTemplate = template;
        }

        /// <summary>
        /// When overriden, this method should return data template used for displaying content of the <code>DataTemplateSelector</code>.
        /// </summary>
        /// <returns></returns>
        protected virtual DataTemplate GetDefaultContentTemplate()
        {
            return null;
        }
    }
}
