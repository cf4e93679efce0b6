using System.Xml.Linq;

namespace Drive.Common.Utils
{
    /// <summary>
    /// Facts about the installed application, read from its manifest. Used by the app and the background agent.
    /// </summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// The ProductID of the App element in the app manifest. A missing manifest, element or attribute throws.
        /// </summary>
        public static string ApplicationId
        {
            get { return XDocument.Load("WMAppManifest.xml").Root.Element("App").Attribute("ProductID").Value; }
        }
    }
}
