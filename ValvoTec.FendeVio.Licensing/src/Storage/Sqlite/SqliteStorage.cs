using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

namespace ValvoTec.FendeVio.Licensing.Storage.Sqlite
{
	/// <summary>
	/// Opens a SQLite database file through Microsoft.Data.Sqlite, with the native SQLite of the
	/// SQLitePCLRaw package (found by .NET through deps.json, and loaded from runtimes/&lt;rid&gt;/native
	/// first under Mono, which does not look there).
	/// </summary>
	public static class SqliteStorage
	{
		static SqliteStorage()
		{
			LoadNativeForMono();
			SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
		}

		public static SqliteConnection Open(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			var connection = new SqliteConnection(new SqliteConnectionStringBuilder
			{
				DataSource = path,
				Mode = SqliteOpenMode.ReadWriteCreate
			}.ToString());
			connection.Open();
			return connection;
		}

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string fileName, int flags);

		private static void LoadNativeForMono()
		{
			if (Type.GetType("Mono.Runtime") == null || !RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				return;
			var rid = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "linux-arm64"
				: RuntimeInformation.OSArchitecture == Architecture.X64 ? "linux-x64"
				: RuntimeInformation.OSArchitecture == Architecture.Arm ? "linux-arm" : "linux-x86";
			var library = Path.Combine(Path.GetDirectoryName(typeof(SqliteStorage).Assembly.Location) ?? "", "runtimes", rid, "native", "libe_sqlite3.so");
			if (File.Exists(library))
				dlopen(library, 2 | 0x100);
		}
	}
}
