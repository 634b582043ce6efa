using System;
using System.IO;
using FendeVio.Data.Services.MSAccess;

namespace Estimating.Tests.V15Data
{
    /// <summary>
    /// A temporary folder holding databases created from the schema that ships with the data services,
    /// opened the way the program opens them (a Jet connection string naming the file).
    /// </summary>
    public sealed class V15Databases : IDisposable
    {
        public static readonly Version AppVersion = new Version(15, 11, 13, 0);

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "v15data-" + Guid.NewGuid().ToString("N"));

        public V15Databases()
        {
            Directory.CreateDirectory(Folder);
        }

        public string NewVendor(string name = "Vendor")
        {
            var path = Path.Combine(Folder, name + ".mdb");
            DatabaseSchema.CreateVendorDatabase(path, AppVersion);
            return path;
        }

        public string NewMaster()
        {
            var path = Path.Combine(Folder, "Master.mdb");
            DatabaseSchema.CreateMasterDatabase(path, AppVersion);
            return path;
        }

        public static ADODB.Connection Open(string path)
        {
            var connection = new ADODB.Connection();
            connection.Open($"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={path};Persist Security Info=False");
            return connection;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
