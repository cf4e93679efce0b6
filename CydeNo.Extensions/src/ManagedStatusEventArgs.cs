using System;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Carries the status values that MapUpdater classes send whenever the status (e.g. downloading) changes.
    /// </summary>
    public class ManagedStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The native args are kept and read on demand instead of being copied.
        /// </summary>
        private readonly StatusEventArgs args;

        internal ManagedStatusEventArgs(StatusEventArgs args)
        {
            this.args = args;
        }

        /// <summary>
        /// Gets the new status value of the MapUpdater.
        /// </summary>
        public ManagedUpdateStatus Status
        {
            get { return (ManagedUpdateStatus)args.Status; }
        }
    }
}
