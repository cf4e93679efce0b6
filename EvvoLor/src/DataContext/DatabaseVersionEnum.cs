/*
 * Numbers schema versions; currentVersion aliases the newest, Version4 (4).
 */
namespace EvvoLor.DataContext
{
    public enum DatabaseVersionEnum
    {
        Version0 = 0,
        Version1,
        Version2,
        Version3,
        Version4,

        currentVersion = Version4
    }
}
