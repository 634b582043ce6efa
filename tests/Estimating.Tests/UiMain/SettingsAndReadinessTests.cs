/*
 * Settings tests write to a temporary directory made per test instance and removed in Dispose.
 * Each test saves with one service instance and reads with a new one, so the values must come from
 * storage, not from memory. The readiness tests open a job that was never processed, so its
 * elevation has no metadata, and check that JobHasErrorsPrompt returns true, with or without a
 * message.
 */
using CalvaVex.MVVM.IO;
using Estimating.Tests.Core;
using FendeVio.Core;
using FendeVio.Modules.Main.Services;
using FendeVio.Processing;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.UiMain;

/// <summary>
/// Local settings and grid sorts survive a new service instance (the program's next start); a report
/// is stopped while the open job has an elevation that failed to process.
/// </summary>
public class SettingsAndReadinessTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("uimain-settings").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Points the settings file into the test directory, so both instances in a test share it and
    /// nothing outside the directory is touched.
    /// </summary>
    private LocalUserSettingsService LocalSettings() =>
        new(new FileService(), null) { _userSettingsFilePath = Path.Combine(_dir, "UserSettings.json") };

    [Fact]
    public void LocalSettingsAreReadBackByTheNextInstance()
    {
        var first = LocalSettings();
        first.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, "job42");
        first.SaveLocalSetting("GlassSizesVisible", false);

        var next = LocalSettings();

        Assert.Equal("job42", next.LoadLocalSetting(LocalSettingConstants.LastJobSettingName, null));
        // A name written with a capital first letter is found again although the file camel-cases keys.
        Assert.Equal(false, next.LoadLocalSetting("GlassSizesVisible", true));
        // A name never saved returns the supplied default; a blank name is expected to throw.
        Assert.Equal("Fraction", next.LoadLocalSetting("fractionSetting", "Fraction"));
        Assert.Throws<ArgumentException>(() => next.LoadLocalSetting(" ", null));
    }

    [Fact]
    public void GridSortsAreReadBackByTheNextInstance()
    {
        // GridSortService is given no path here, so a fresh name per run keeps sorts saved by
        // earlier runs from matching.
        var name = "uimainTest" + Guid.NewGuid().ToString("N");
        new GridSortService(new FileService()).SaveSortSetting(name, "PartNumber Descending");

        var next = new GridSortService(new FileService());

        Assert.Equal("PartNumber Descending", next.LoadSortSetting(name, null));
        Assert.Equal("none", next.LoadSortSetting(name + "x", "none"));
        // A name containing a space is expected to be rejected.
        Assert.Throws<ArgumentException>(() => next.LoadSortSetting("two words", null));
    }

    private static (AppService App, RecordingMessageDialog Dialog, ReportReadinessService Readiness) OpenJob(FendeVio.Models.Job job)
    {
        var events = new EventAggregator();
        var dialog = new RecordingMessageDialog();
        var errors = new ErrorListService(events, dialog);
        var (engine, _, _) = CoreJobBuilder.Engine();
        var app = new AppService(events, new JobProcessingScheduler(new JobProcessingPipeline(engine)), dialog, new NoResolver(),
            errors, NullLogger<AppService>.Instance, new ErrorContext()) { Job = job };
        // The job is assigned without being processed, so no elevation has metadata yet.
        return (app, dialog, new ReportReadinessService(errors, app, dialog, null, null, null));
    }

    [Fact]
    public void AReportIsStoppedWhileAnElevationHasNoMetadata()
    {
        var (_, dialog, readiness) = OpenJob(CoreJobBuilder.BuildJob(withDoor: false));

        Assert.True(readiness.JobHasErrorsPrompt());
        var (message, title) = Assert.Single(dialog.Shown);
        Assert.Equal("Elevation Metadata Missing", title);
        // The message must name elevation code A, the job's only elevation.
        Assert.Contains("A", message);
    }

    [Fact]
    public void AReportIsStoppedWhileNoJobIsOpen()
    {
        var (app, dialog, readiness) = OpenJob(CoreJobBuilder.BuildJob(withDoor: false));
        app.Job = null;

        Assert.True(readiness.JobHasErrorsPrompt());
        // With no job open, the report is stopped without a message.
        Assert.Empty(dialog.Shown);
    }
}
