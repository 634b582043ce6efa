// Stand-in for the ADODB interop assembly over SQLite: under Mono (net48 on Linux) the native SQLite of
// the SQLitePCLRaw package sits in runtimes/<rid>/native, where Mono does not look. It is loaded from
// there first, so the provider's "e_sqlite3" then resolves to it. .NET itself finds it through deps.json.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ADODB
{
    internal static class NativeSqlite
    {
        const int RTLD_NOW = 2;
        const int RTLD_GLOBAL = 0x100;

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string fileName, int flags);

        public static void LoadForMono()
        {
            if (Type.GetType("Mono.Runtime") == null || !RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return;
            string rid;
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.Arm64: rid = "linux-arm64"; break;
                case Architecture.X64: rid = "linux-x64"; break;
                case Architecture.Arm: rid = "linux-arm"; break;
                default: rid = "linux-x86"; break;
            }
            foreach (var folder in new[] { Path.GetDirectoryName(typeof(NativeSqlite).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory })
            {
                var library = Path.Combine(folder ?? "", "runtimes", rid, "native", "libe_sqlite3.so");
                if (File.Exists(library) && dlopen(library, RTLD_NOW | RTLD_GLOBAL) != IntPtr.Zero) return;
            }
        }
    }
}
