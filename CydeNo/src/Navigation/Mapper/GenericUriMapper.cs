using System;
using System.Windows.Navigation;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Base mapper for URIs, which start with an access URI.
    /// </summary>
    public abstract class GenericUriMapper : UriMapperBase
    {
        protected abstract string AccessUri { get; }

        /// <summary>
        /// Determines whether this instance can handle the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        /// <c>true</c> if the URI starts with the access URI; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanHandle(Uri uri)
        {
            // The prefix match ignores case, so "/collectionspage" matches "/CollectionsPage".
            if (uri != null && !string.IsNullOrEmpty(uri.OriginalString) && uri.OriginalString.StartsWith(AccessUri, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
