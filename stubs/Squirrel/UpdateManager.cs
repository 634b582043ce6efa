// Stand-in for Squirrel: only the members this tree calls. No installer, no update feed: an update
// check finds nothing, shortcuts are not made.
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1 << 0,
        Desktop = 1 << 1,
        Startup = 1 << 2,
        AppRoot = 1 << 3
    }

    public class SemanticVersion
    {
        public SemanticVersion(string version)
        {
            Version = version;
        }

        public string Version { get; }

        public override string ToString() => Version;
    }

    public interface IAppTools
    {
    }

    public class ReleaseEntry
    {
        public SemanticVersion Version { get; set; }
    }

    public class UpdateManager : IDisposable, IAppTools
    {
        public UpdateManager(string urlOrPath)
        {
            UpdateUrlOrPath = urlOrPath;
        }

        public string UpdateUrlOrPath { get; }

        /// <summary>Finds no update: reports 100 % and returns null (nothing was installed).</summary>
        public Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult<ReleaseEntry>(null);
        }

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly)
        {
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs the hook that the installer's command line asks for ("--squirrel-install VERSION",
    /// "--squirrel-updated", "--squirrel-obsolete", "--squirrel-uninstall", "--squirrel-firstrun");
    /// an ordinary start runs none.
    /// </summary>
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<SemanticVersion, IAppTools> onInitialInstall = null,
            Action<SemanticVersion, IAppTools> onAppUpdate = null,
            Action<SemanticVersion, IAppTools> onAppObsoleted = null,
            Action<SemanticVersion, IAppTools> onAppUninstall = null,
            Action<SemanticVersion, IAppTools, bool> onFirstRun = null,
            string[] arguments = null)
        {
            if (arguments == null || arguments.Length == 0)
                return;

            var version = new SemanticVersion(arguments.Length > 1 ? arguments[1] : "0.0.0");
            IAppTools tools = new UpdateManager(string.Empty);
            switch (arguments[0])
            {
                case "--squirrel-install":
                    onInitialInstall?.Invoke(version, tools);
                    break;
                case "--squirrel-updated":
                    onAppUpdate?.Invoke(version, tools);
                    break;
                case "--squirrel-obsolete":
                    onAppObsoleted?.Invoke(version, tools);
                    break;
                case "--squirrel-uninstall":
                    onAppUninstall?.Invoke(version, tools);
                    break;
                case "--squirrel-firstrun":
                    onFirstRun?.Invoke(version, tools, true);
                    break;
            }
        }
    }
}

namespace Squirrel.Sources
{
    /// <summary>A place updates come from (the tree only imports this namespace).</summary>
    public interface IUpdateSource
    {
    }
}
