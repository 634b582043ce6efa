using System.Diagnostics;
using Xunit;

namespace Estimating.Tests.V15Root;

/// <summary>
/// The v15 composition root (027's Container) cannot start on .NET here: it reads the registry and
/// installs a WindowsBase dispatcher context, which .NET on Linux lacks. Its checks run under Mono
/// (tests/Estimating.Tests.V15Root, built with this project) under Xvfb, with WPF resolving to
/// assemblies that hold no code, so no WPF runs.
/// </summary>
public class CompositionRootTests
{
    [Fact]
    public void Composition_root_bindings_resolve_every_service_the_IContainer_factories_hand_out()
    {
        var baseDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var configuration = Path.GetFileName(Path.GetDirectoryName(baseDirectory))!;
        var harness = Path.GetFullPath(Path.Combine(baseDirectory, "..", "..", "..", "..",
            "Estimating.Tests.V15Root", "bin", configuration, "net48", "Estimating.Tests.V15Root.exe"));
        Assert.True(File.Exists(harness), harness + " is not built");

        var start = new ProcessStartInfo("xvfb-run", $"-a mono \"{harness}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(harness)!,
        };
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.True(process.ExitCode == 0, output + error.Result);
        Assert.Contains("PASS The composition root's bindings resolve every service the IContainer factories hand out", output);
    }
}
