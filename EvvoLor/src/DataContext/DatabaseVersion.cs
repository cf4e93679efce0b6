/*
 * Reports the schema version the app targets, which is 4 unless a unit test has stored an override
 * that then holds for the rest of the process.
 */
namespace EvvoLor.DataContext
{
    class DatabaseVersion
    {
        // the newest schema version, unless overridden
        static int _LatestVersion = -1;
        static public int LatestVersion
        {
            get
            {
                // Any test value of zero or more wins; the initial -1 means no override.
                if (_LatestVersion >= 0) return _LatestVersion;
                else return 4;
            }
        }
        // unit test support
        static internal void SetLatestVersionForTest(DatabaseVersionEnum value)
        {
            _LatestVersion = (int)value;
        }
    }
}
