using Xunit;

namespace Estimating.Tests.V15Root;

/// <summary>
/// The v15 composition root (027's Container) cannot start on .NET here: it reads the registry and
/// installs a WindowsBase dispatcher context, which .NET on Linux lacks. Its check runs under Mono
/// (<see cref="MonoHarness"/>), with WPF resolving to assemblies that hold no code, so no WPF runs.
/// </summary>
public class CompositionRootTests
{
    [Fact]
    public void Composition_root_bindings_resolve_every_service_the_IContainer_factories_hand_out()
    {
        var (exitCode, output) = MonoHarness.Run("root");

        Assert.True(exitCode == 0, output);
        Assert.Contains("PASS The composition root's bindings resolve every service the IContainer factories hand out", output);
    }
}
