/*
 * Chooses between counting all items or only those changed since the last sync.
 */
namespace EvvoLor
{
    internal enum CountAllOrSinceLastSync
    {
        All = 0,
        SinceLastSync = 1
    }
}
