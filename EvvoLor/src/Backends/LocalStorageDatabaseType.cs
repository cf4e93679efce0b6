/*
 * Names the kinds of local storage database.
 */
using EvvoLor.DataContext;
using EvvoLor.DataModel;
using System.Data.Linq;
using EvvoLor.Logging;

namespace EvvoLor.Backends
{
    public enum LocalStorageDatabaseType
    {
        Shared,
        Private,
        CompileTime,
        /// <summary>
        /// Alias with the same value as Shared.
        /// </summary>
        SHARED = Shared
    };
}
