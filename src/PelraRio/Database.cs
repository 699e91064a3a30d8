/*
 * Brings the SQLite schema up to Configuration.VERSION and returns the single configuration row.
 * Everything runs under the connection lock on the synchronous connection. An unreadable or empty
 * configuration table is treated as a fresh install: every table is created and a new row is made.
 * Two column additions run on every start and ignore SQLiteException, a longer migration runs only
 * for schema version 100, and the row is then saved stamped with the current version.
 */
using SQLite;
using GarlaVia;
using Model = GarlaVia.Model;

namespace PelraRio
{
    public class Database : CommonDatabase
    {
        public Database(SQLiteAsyncConnection connection) : base(connection)
        {
        }

        public Configuration UpgradeSchema()
        {
            var connection = Connection.GetConnection();
            // The lock keeps other users of the connection out for the whole migration.
            using (connection.Lock())
            {
                Configuration configuration;
                try
                {
                    // A missing configuration table makes this query throw; that case is handled
                    // like an empty table.
                    configuration = connection.Table<Configuration>().FirstOrDefault();
                }
                catch
                {
                    configuration = null;
                }

                if (configuration == null)
                {
                    connection.CreateTable<Configuration>();
                    connection.CreateTable<Model.Plant>();
                    connection.CreateTable<Model.PlantSettings>();
                    connection.CreateTable<Model.PlantShared>();
                    connection.CreateTable<PlantUser>();
                    connection.CreateTable<Model.Room>();
                    connection.CreateTable<Model.Device>();
                    connection.CreateTable<Model.Remote>();
                    connection.CreateTable<Model.DeviceButton>();
                    connection.CreateTable<Model.VirtualButton>();
                    connection.CreateTable<Model.Key>();
                    connection.CreateTable<Model.Scenario>();
                    connection.CreateTable<Model.RoomRemote>();

                    // New installs start at the current version, so the version-100 migration
                    // below is skipped for them.
                    configuration = new Configuration() { Id = 1, SchemaVersion = Configuration.VERSION, UserMarkets = "1" };
                }

                try
                {
                    // On later starts the column already exists, so SQLite raises a
                    // duplicate-column error that is caught and ignored, making this step
                    // repeatable.
                    connection.Execute("ALTER TABLE plants_shared ADD COLUMN home_settings text");
                }
                catch (SQLiteException)
                {
                }

                try
                {
                    connection.Execute("ALTER TABLE plants ADD COLUMN is_active boolean");
                }
                catch (SQLiteException)
                {
                }

                // These ALTERs are not guarded, so the first failure aborts the upgrade and the
                // exception propagates; the configuration is then not saved and still reads
                // version 100 next time.
                if (configuration.SchemaVersion == 100)
                {
                    connection.Execute("ALTER TABLE plants ADD COLUMN version integer");
                    connection.Execute("ALTER TABLE plants ADD COLUMN role text");
                    connection.Execute("ALTER TABLE plants ADD COLUMN access_policy text");
                    connection.Execute("ALTER TABLE plants ADD COLUMN access_from timestamp");
                    connection.Execute("ALTER TABLE plants ADD COLUMN access_to timestamp");
                    connection.Execute("ALTER TABLE plants ADD COLUMN is_dirty boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN has_owner boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN home_settings text");
                    connection.Execute("ALTER TABLE plants ADD COLUMN home_settings_version integer");
                    connection.Execute("ALTER TABLE plants ADD COLUMN sync_home_settings boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN user_can_edit boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN user_can_manage_gateways boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN user_can_manage_techs boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN user_can_share boolean");
                    connection.Execute("ALTER TABLE plants ADD COLUMN user_can_play_ble boolean");
                    connection.Execute("ALTER TABLE plants_shared ADD COLUMN sender_role text");
                    connection.Execute("ALTER TABLE plants_shared ADD COLUMN recipient_role text");
                    connection.Execute("ALTER TABLE devices ADD COLUMN gateway_handle text");
					connection.Execute("ALTER TABLE configuration ADD COLUMN user_pfx text");
                    connection.Execute("ALTER TABLE configuration ADD COLUMN user_handle text");
                    connection.Execute("ALTER TABLE configuration ADD COLUMN ca_certificate text");
					connection.Execute("ALTER TABLE configuration ADD COLUMN mqtt_certificate text");
                    connection.CreateTable<PlantUser>();
                    configuration.SchemaVersion = Configuration.VERSION;
                }

                // Every path is stamped with the current version; InsertOrReplace replaces the row
                // that has the same key instead of adding one.
                configuration.SchemaVersion = Configuration.VERSION;
                connection.InsertOrReplace(configuration);

                return configuration;
            }
        }
    }
}
