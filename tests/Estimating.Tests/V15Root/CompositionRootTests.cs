using Estimating.Tests.Licensing;
using Xunit;

namespace Estimating.Tests.V15Root;

/// <summary>
/// The v15 composition root (FendeVio.Core's Container) cannot start on .NET here: it reads the registry and
/// installs a WindowsBase dispatcher context, which .NET on Linux lacks. Its checks run under Mono
/// (<see cref="MonoHarness"/>), with WPF resolving to assemblies that hold no code, so no WPF runs.
/// The root's kernel lives once per process: the checks run in one harness run, set up as the example
/// host sets the root up, with the licence server stand-in started here; each test reads its line.
/// </summary>
[Collection(LicenceTokenFile.Name)]
public class CompositionRootTests
{
    private static readonly Lazy<(int ExitCode, string Output)> Run = new(() =>
    {
        var server = LicenseServer.Program.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        server.StartAsync().GetAwaiter().GetResult();
        try
        {
            return MonoHarness.Run("root " + LicenseServer.Program.Address(server) + "/");
        }
        finally
        {
            server.StopAsync().GetAwaiter().GetResult();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    });

    private static void Passes(string check) => Assert.True(Run.Value.Output.Contains("PASS " + check), Run.Value.Output);

    [Fact]
    public void Composition_root_bindings_resolve_every_service_the_IContainer_factories_hand_out()
        => Passes("The composition root's bindings resolve every service the IContainer factories hand out");

    [Fact]
    public void Updater_opened_through_the_navigation_wrapper_reads_the_catalog_path()
        => Passes("The updater the host opens reads the catalog's path, and closing it is no update");

    [Fact]
    public void Add_part_form_opened_through_the_navigation_wrapper_holds_the_part_number()
        => Passes("The add-part form the host opens holds the part number");

    [Fact]
    public void Loaded_job_drawing_and_final_parts_exports_write_in_its_folder()
        => Passes("A loaded job's drawing and final parts exports write in the job's folder beside the catalog");

    [Fact]
    public void New_job_has_settings_from_the_user_defaults()
        => Passes("A new job has its settings from the user's defaults");

    [Fact]
    public void Final_parts_service_runs_after_SetVendorConnection()
        => Passes("The final parts service runs on the connection the host set");

    [Fact]
    public void Details_of_one_file_name_in_different_folders_keep_their_own_drawings()
        => Passes("Two systems' details of one file name in different folders keep their own drawings");

    [Fact]
    public void Title_block_is_drawn_for_a_job_without_custom_attributes()
        => Passes("A title block is drawn for a job without custom attributes");

    [Fact]
    public void Refused_licence_request_shows_its_status()
        => Passes("A refused licence request shows its status");
}
