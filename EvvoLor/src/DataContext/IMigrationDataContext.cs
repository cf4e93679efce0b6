/*
 * Contract for moving a data context to a given schema version.
 */
namespace EvvoLor.DataContext
{
    internal interface IMigrationDataContext
    {
        bool Migrate(int NextSchemaVersion);
    }
}
