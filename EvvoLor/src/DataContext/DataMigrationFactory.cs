/*
 * Decides whether the local database needs upgrading, and upgrades it one schema version at a
 * time. IsMigrationNeeded compares the stored schema version with DatabaseVersion.LatestVersion.
 * StartMigrations calls Migrate, which loads the data context class for the next version by
 * reflection, runs its Migrate, and repeats while the check still reports a gap.
 */
using System;
using EvvoLor.DataObjects;

namespace EvvoLor.DataContext
{
    public class DataMigrationFactory
    {
        public static bool IsMigrationNeeded()
        {
            var dataContext = new MelsanorDataContext();
            bool isMigrationNeeded;

            try
            {
                // DatabaseExists short-circuits, so the schema version is read only when a
                // database is present; a missing database means no migration.
                isMigrationNeeded = dataContext.DatabaseExists() &&
                                    dataContext.CurrentSchemaVersion < DatabaseVersion.LatestVersion;
            }
            catch
            {
                isMigrationNeeded = false;
            }

            dataContext.Dispose();

            return isMigrationNeeded;
        }

        internal static void StartMigrations()
        {
            try
            {
                // Any exception from a migration step is discarded, which ends the chain at
                // whatever version was reached.
                Migrate();
            }
            catch (Exception)
            {
            }
        }

        private static void Migrate()
        {
            var dataContext = new MelsanorDataContext();
            var originalSchemaVersion = dataContext.CurrentSchemaVersion;
            dataContext.Dispose();

            // Example: stored version 2 selects the context for version 3.
            int nextDataContextVersion = originalSchemaVersion + 1;
            var migrationDataContext = InstantiateMigrationDataContext(nextDataContextVersion, "Data Source=isostore:/melsanorTEMP.sdf");

            var success = migrationDataContext.Migrate(nextDataContextVersion);

            if (success && DataMigrationFactory.IsMigrationNeeded())
                Migrate();
        }

        internal static IMigrationDataContext InstantiateMigrationDataContext(int DataContextVersion, string conectionString)
        {
            // Enum name X selects EvvoLor.DataContext.X.MelsanorDataContextX, which needs a
            // constructor taking one string.
            var typeName = Enum.GetName(typeof(DataContext.DatabaseVersionEnum), DataContextVersion);
            var type = Type.GetType("EvvoLor.DataContext." + typeName + ".MelsanorDataContext" + typeName);

            return (IMigrationDataContext)Activator.CreateInstance(type, conectionString);
        }
    }
}
