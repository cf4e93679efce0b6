/*
 * Sends every navigation request, whatever its URI, to the unsupported-platform page.
 */
using System;
using System.Windows.Navigation;

namespace Drive.Utils
{
    public class ErrorUriMapper : UriMapperBase
    {
        public override Uri MapUri(Uri uri)
        {
            return new Uri("/Pages/UnsupportedPlatformPage.xaml", UriKind.Relative);
        }
    }
}
