// Stand-in for JRO (Jet and Replication Objects): only the members this tree calls.
using System;
using System.IO;
using System.Linq;

namespace JRO
{
    /// <summary>
    /// Compacting has no engine here: the database file named by the source connection string is
    /// copied to the file named by the destination connection string. As with Jet, the destination
    /// must not exist yet.
    /// </summary>
    public class JetEngine
    {
        public void CompactDatabase(string SourceConnection, string Destconnection)
        {
            var source = DataSource(SourceConnection);
            var destination = DataSource(Destconnection);
            if (!File.Exists(source))
                throw new FileNotFoundException($"Could not find file '{source}'.", source);
            if (File.Exists(destination))
                throw new IOException($"Database '{destination}' already exists.");
            File.Copy(source, destination);
        }

        /// <summary>The value of "Data Source" in a connection string.</summary>
        private static string DataSource(string connectionString)
        {
            var part = (connectionString ?? string.Empty)
                .Split(';')
                .Select(p => p.Split(new[] { '=' }, 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase));
            if (part == null)
                throw new ArgumentException("The connection string names no Data Source.", nameof(connectionString));
            return part[1].Trim();
        }
    }
}
