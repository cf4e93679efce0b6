/*
 * Exposes one static LocalizedResourceStrings instance through an instance property, so every
 * LocalizedStrings object returns the same resources.
 */
using CydeNo.i18n;

namespace CydeNo
{
    public class LocalizedStrings
    {
        public LocalizedResourceStrings AppResources
        {
            get { return localizedStrings; }
        }
        private static LocalizedResourceStrings localizedStrings = new LocalizedResourceStrings();
    }
}
