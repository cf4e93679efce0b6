using System;

namespace EvvoLor.Backends
{
    /// <summary>
    /// Bit flags passed to backend retrievals; combine them with OR.
    /// </summary>
    [Flags]
    internal enum FilterOptions
    {
        /// <summary>
        /// Zero, meaning no filtering is requested.
        /// </summary>
        None = 0x0,
        Deleted = 0x1,
        ChildOfParent = 0x2,
        UseAccessKey = 0x4,
        IgnoreCreatorId = 0x8,
        ExcludeCreatorId = 0x10,
        /// <summary>
        /// Objects that are not deleted: no filtering of its own, so Active | Deleted equals Deleted.
        /// </summary>
        Active = None
    }
}
