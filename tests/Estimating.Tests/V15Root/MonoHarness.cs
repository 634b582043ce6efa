using System.Diagnostics;

namespace Estimating.Tests.V15Root;

/// <summary>
/// Runs tests/Estimating.Tests.V15Root (net48, built with this project) under Mono and Xvfb and returns
/// its exit code and output ("PASS name" / "FAIL name: why" lines).
/// </summary>
internal static class MonoHarness
{
    public static (int ExitCode, string Output) Run(string arguments)
    {
        var baseDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var configuration = Path.GetFileName(Path.GetDirectoryName(baseDirectory))!;
        var harness = Path.GetFullPath(Path.Combine(baseDirectory, "..", "..", "..", "..",
            "Estimating.Tests.V15Root", "bin", configuration, "net48", "Estimating.Tests.V15Root.exe"));
        if (!File.Exists(harness))
            return (-1, harness + " is not built");

        var start = new ProcessStartInfo("xvfb-run", $"-a mono \"{harness}\" {arguments}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(harness)!,
        };
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }
}
