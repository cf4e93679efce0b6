/*
 * Factory for ManagedIconInfo objects. Each method calls the matching Icons method and wraps the
 * IconInfo it returns, and RestoreIconInfo takes a string of the kind ManagedIconInfo.StoreState
 * produces.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedIcons
    {
        private readonly Icons icons;

        public ManagedIcons()
            : this(new Icons())
        {
        }

        internal ManagedIcons(Icons icons)
        {
            this.icons = icons;
        }


        public ManagedIconInfo CreateCustomIconInfo(string id, string url)
        {
            return new ManagedIconInfo(icons.CreateCustomIconInfo(id, url));
        }
        public ManagedIconInfo CreateServiceIconInfo(string identifier)
        {
            return new ManagedIconInfo(icons.CreateServiceIconInfo(identifier));
        }
        /// <summary>
        /// Every call builds a new wrapper, so two calls with the same state give distinct
        /// ManagedIconInfo objects.
        /// </summary>
        public ManagedIconInfo RestoreIconInfo(string state)
        {
            return new ManagedIconInfo(icons.RestoreIconInfo(state));
        }
    }
}
