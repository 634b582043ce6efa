using System;
using System.IO;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Creates a new, empty database of each kind from the schema shipped with this assembly
    /// (Schema/*.sql): the master (Master.mdb), the hardware database (Hardware2.mdb) and a vendor
    /// catalog. The new database is marked as up to date with the given application version, so the
    /// updaters find nothing left to run.
    /// </summary>
    public static class DatabaseSchema
    {
        public static void CreateMasterDatabase(string path, Version appVersion)
        {
            Create(path, "Master");
            Run(path, connection =>
            {
                Execute(connection, "INSERT INTO [MasterInfo] ([ID], [sAppVersion]) VALUES (?, ?)", Guid.NewGuid().ToString(), appVersion.ToString());
                Execute(connection, "INSERT INTO [UserSettings] ([sFormName], [sAction], [iValue]) VALUES (?, ?, ?)", "UserSettings", "CheckVersion", VersionNumber(appVersion));
            });
        }

        public static void CreateVendorDatabase(string path, Version appVersion)
        {
            Create(path, "Vendor");
            Run(path, connection =>
                Execute(connection, "UPDATE [VendorInfo] SET [sAppVersion] = ?, [iAppVersion] = ?", appVersion.ToString(), VersionNumber(appVersion)));
        }

        public static void CreateHardwareDatabase(string path)
        {
            Create(path, "Hardware");
        }

        /// <summary>The number the updaters compare versions by: Minor * 100 + Build.</summary>
        private static int VersionNumber(Version version)
        {
            return version.Minor * 100 + Math.Max(version.Build, 0);
        }

        private static void Create(string path, string schemaName)
        {
            if (File.Exists(path))
            {
                throw new IOException($"The database '{path}' already exists.");
            }

            Connection.CreateDatabase(path, ReadScript(schemaName) + Environment.NewLine + ReadScript("Migrations"));
        }

        private static string ReadScript(string name)
        {
            var resource = typeof(DatabaseSchema).Namespace + ".Schema." + name + ".sql";
            using (var stream = typeof(DatabaseSchema).Assembly.GetManifestResourceStream(resource))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Run(string path, Action<Connection> action)
        {
            var connection = new Connection();
            connection.Open($"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={path};Persist Security Info=False");
            try
            {
                action(connection);
            }
            finally
            {
                connection.Close();
            }
        }

        private static void Execute(Connection connection, string sql, params object[] values)
        {
            var command = new Command { ActiveConnection = connection, CommandText = sql };
            foreach (var value in values)
            {
                command.Parameters.Append(command.CreateParameter(Value: value));
            }
            command.Execute(out _);
        }
    }
}
