/*
 * Tests the cut export dialog on an optimized door-less job. The save dialog call returns a file
 * path in a fresh temporary folder, the export writes a CSV there, and a toast tells the user. The
 * CSV holds one header row plus one row per cut across all stock items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.CutList;
using Prism.Regions;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The TigerStop export dialog as the cut list opens it on an optimized job.</summary>
public class TigerStopExportTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named folder, so separate runs do not share the file.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), "estimating-tigerstop-" + Guid.NewGuid().ToString("N"), "Lobby.csv");

    public void Dispose()
    {
        // Deletes the whole folder, file included, but only when the export produced the file.
        if (File.Exists(_file)) Directory.Delete(Path.GetDirectoryName(_file)!, true);
    }

    [Fact]
    public async Task Export_writes_the_optimized_bars_where_the_save_dialog_points_and_tells_the_user()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        var (engine, _, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        await engine.GenerateElevationMetadata(cache.Elevations["e1"], job.FramingSystems[0], job);
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { cache.Elevations["e1"] }, cache);
        engine.OptimizeAll(cache);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_JobDataCache", _ => cache);
        var local = Fake.Of<ILocalUserSettingsService>(out var localFake);
        localFake.On("SaveDialogUsingCachedSaveDirectory", _ => _file);
        var userSettings = Fake.Of<IUserSettingsService>(out var settingsFake);
        // The team settings lookup is answered with a completed task holding dataset id "d1".
        settingsFake.On("GetTeamWbpSettingsAsync", _ => Task.FromResult<TeamWbpSettings?>(new TeamWbpSettings("d1", null)));
        var logger = new UpdatesPanelTests.Logger();
        // The file service's members name WPF's dialogs, so no fake of it loads here; with the folder
        // not opened at once the export offers it through the toaster.
        var vm = new TigerStopExportViewModel(new RecordingMessageDialog(), app, logger, null!,
            Fake.Of<IDataCacheClient>(), Fake.Of<IErrorListService>(), Fake.Of<IReportReadinessService>(), local, userSettings,
            Fake.Of<IOptimizerService>()) { Toaster = new Notifier(_ => { }) };
        vm.OnNavigatedTo(new NavigationContext(null!, new Uri("TigerStopExportView", UriKind.Relative), new NavigationParameters()));
        // This is set after navigation, so the export does not open the folder and instead posts
        // one notification, which the last assert counts.
        vm.OpenFileLocation = false;

        vm.ExportCommand.Execute();

        Assert.Empty(logger.Caught);
        var rows = File.ReadAllLines(_file);
        Assert.Equal("Quantity,CutLength,Component,PartNumber,PartStockNum,Elevation,JobName,FinishColor,ElevationCode,Label", rows[0]);
        // There is one data row per cut: the sum of Cuts over the stock list equals the row count
        // minus the header.
        Assert.Equal(cache.StockList.Sum(s => s.Cuts.Count), rows.Length - 1);
        Assert.Single(vm.Toaster.Notifications);
    }
}
