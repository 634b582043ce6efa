/*
 * Checks the schema updaters against databases just created at the current app version. For new
 * master, vendor and hardware databases the updaters must log no error and add no migration
 * history rows. A legacy vendor update that fails must throw to its caller. Each test has its own
 * V15Databases folder, deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Data.Services.MSAccess.Migration;
using Xunit;

namespace Estimating.Tests.V15Data
{
    public class SchemaUpdaterTests : IDisposable
    {
        readonly V15Databases dbs = new V15Databases();

        public void Dispose() => dbs.Dispose();

        /// <summary>
        /// Keeps every message, with errors prefixed "ERROR " so a test can find them with
        /// StartsWith.
        /// </summary>
        sealed class Log : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            public void Debug(string message) => Lines.Add(message);
            public void Info(string message) => Lines.Add(message);
            public void Error(string message) => Lines.Add("ERROR " + message);
        }

        /// <summary>
        /// Counts the migration history rows read through MigrationService on the given connection.
        /// </summary>
        static int HistoryCount(ADODB.Connection connection) =>
            new MigrationService { Connection = connection }.FindAll().Count();

        [Fact]
        public void NewDatabasesAreUpToDateForTheUpdaters()
        {
            // If an updater asks the user anything, its MessageBox call throws, so this test
            // passes only when no question was needed.
            NoWpfOnThisMachine.Install();
            var log = new Log();
            var master = V15Databases.Open(dbs.NewMaster());
            var vendor = V15Databases.Open(dbs.NewVendor());
            var hardwarePath = System.IO.Path.Combine(dbs.Folder, "Hardware2.mdb");
            DatabaseSchema.CreateHardwareDatabase(hardwarePath);
            var hardware = V15Databases.Open(hardwarePath);
            try
            {
                // Counts taken before updating; equal arrays afterwards mean no updater recorded a
                // migration on a database already at AppVersion.
                var before = new[] { master, vendor, hardware }.Select(HistoryCount).ToArray();
                new Updater(log).EnsureMasterIsUpToDate(master, V15Databases.AppVersion);
                new Updater(log).EnsureVendorIsUpToDate(vendor, V15Databases.AppVersion.ToString());
                new HardwareDbUpdater(log).Update(hardware);
                Assert.DoesNotContain(log.Lines, l => l.StartsWith("ERROR"));
                Assert.Equal(before, new[] { master, vendor, hardware }.Select(HistoryCount).ToArray());
            }
            finally
            {
                // The connections are closed so that Dispose can delete the database files.
                master.Close();
                vendor.Close();
                hardware.Close();
            }
        }

        [Fact]
        public void AFailedLegacyUpdateReachesTheCaller()
        {
            var vendor = V15Databases.Open(dbs.NewVendor());
            try
            {
                // Without VendorInfo the legacy update fails; ThrowsAny accepts an exception of
                // any type.
                vendor.Execute("DROP TABLE [VendorInfo]", out _);

                Assert.ThrowsAny<Exception>(() => new LegacyVendorUpdater(new Log()).RunUpdates(vendor));
            }
            finally
            {
                vendor.Close();
            }
        }
    }
}
