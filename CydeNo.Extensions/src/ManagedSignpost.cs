using Windows.UI;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native signpost; each property reads the native object when it is
    /// accessed.
    /// </summary>
    public class ManagedSignpost
    {
        private readonly ISignpost signpost;

        internal ManagedSignpost(ISignpost signpost)
        {
            this.signpost = signpost;
        }

        /// <summary>
        /// The background color of the exit sign
        /// </summary>
        public Color BackgroundColor
        {
            get { return signpost.BackgroundColor; }
        }

        /// <summary>
        /// Gets the number of exit directions available
        /// </summary>
        public int ExitDirectionCount
        {
            // The unsigned native count is cast to int; valid indexes for ExitDirectionAt run from
            // 0 to this count minus 1.
            get { return (int)signpost.ExitDirectionCount; }
        }

        /// <summary>
        /// Gets the icon to be displayed on a sign post
        /// </summary>
        public ManagedIcon ExitIcon
        {
            // A new ManagedIcon wrapper is made on every read.
            get { return new ManagedIcon(signpost.ExitIcon); }
        }

        /// <summary>
        /// Returns the exit number in case of exits
        /// </summary>
        public string ExitNumber
        {
            get { return signpost.ExitNumber; }
        }

        /// <summary>
        /// Text to be displayed on sign post
        /// </summary>
        public string ExitText
        {
            get { return signpost.ExitText; }
        }

        /// <summary>
        /// The foreground color of the exit sign.
        /// </summary>
        public Color ForegroundColor
        {
            get { return signpost.ForegroundColor; }
        }

        /// <summary>
        /// Gets the driving direction at the given exit
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string ExitDirectionAt(int index)
        {
            // A negative index becomes a large uint after the cast, so it never names a real exit
            // direction.
            return signpost.ExitDirectionAt((uint)index);
        }
    }
}
