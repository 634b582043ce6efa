/*
 * Tests the stop/adapter tool tab's delete-all command on an elevation holding two stop/adapter
 * commands around a horizontal. After the command runs, only the horizontal remains in the model
 * and the tab's list is empty. The active elevation is reprocessed through the app service, and
 * the job is sent to the patch client's UpdateJob.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The stops/adapters tool tab.</summary>
public class StopAdaptersTests
{
    [Fact]
    public async Task Deleting_the_stop_adapter_commands_clears_them_from_the_elevation_reprocesses_it_and_saves_the_job()
    {
        var option = new StopAdapterOption("Stops", "stop1", "stop1", "stop1", "stop1", ContinuousType.Vertical, StopAdapterType.Stop);
        var horizontal = new HorizontalCommand { Panels = new[] { 1 }, Y = 30 };
        var elevation = new Elevation { Id = "e1" };
        elevation.Commands.Add(new StopAdapterCommand(0, 1, null, option));
        elevation.Commands.Add(horizontal);
        // This second command has -1 panels and the IsAddToElevation flag. It is removed as well,
        // so deletion covers both kinds.
        elevation.Commands.Add(new StopAdapterCommand(-1, -1, null, option) { IsAddToElevation = true });

        var job = new Job();
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var viewModel = new StopAdapterToolTabViewModel(app, new EventAggregator(), new MemoryLocalSettings(),
            Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IErrorLogger>(), api, Fake.Of<IEditorPermissionContext>())
        {
            ActiveElevation = new ElevationWrapper(elevation),
            // As LoadItems lists them (LoadItems itself sets the selected option, whose setter
            // names the drawing behaviour, which needs WPF).
            StopAdapterCommands = new ObservableCollection<StopAdapterCommand>(elevation.Commands.OfType<StopAdapterCommand>())
        };

        viewModel.DeleteSAOCommandsCommand.Execute();
        // Yields once so that work the command started but did not finish synchronously can run
        // before the asserts.
        await Task.Yield();

        Assert.Equal(new ElevationCommand[] { horizontal }, elevation.Commands);
        Assert.Empty(viewModel.StopAdapterCommands);
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessActiveElevation));
        // The job passed to UpdateJob must be the same instance the app service returns; it is
        // compared by reference.
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }
}
