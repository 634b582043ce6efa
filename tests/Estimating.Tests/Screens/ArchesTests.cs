/*
 * Tests the delete and add view models of the arches tool tab against fakes. The API client fake
 * returns a recording patch client, and the app service fake returns the job and, when adding,
 * elevation metadata. Both paths edit the active elevation's commands, mark it dirty and save the
 * job through IJobPatchClient.UpdateJob. Each test yields once after executing its command before
 * checking.
 */
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using devDept.Geometry;
using FendeVio.Core.Metadata;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Arches;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The editor's arches tool tab.</summary>
public class ArchesTests
{
    [Fact]
    public async Task Deleting_the_arch_from_the_tool_tab_removes_its_command_and_saves_the_job()
    {
        var arch = new ArchCommand(24, System.Tuple.Create(0.0, 60.0), System.Tuple.Create(48.0, 60.0),
            System.Tuple.Create(24.0, 84.0), ArchType.Center, false);
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(arch);
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();

        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        // Property getters are faked by their accessor names, such as get_JobPatchClient and
        // get_Job.
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);

        var viewModel = new ArchesToolTabViewModel(app, new EventAggregator(), new MemoryLocalSettings(), api,
            Fake.Of<IErrorLogger>(), Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IEditorPermissionContext>())
        { ActiveElevation = wrapper };
        // The arch listed is the same instance held in the elevation's commands.
        viewModel.LoadArches();
        Assert.Same(arch, Assert.Single(viewModel.Arches));
        // With an arch already on the elevation, adding another is disabled.
        Assert.False(viewModel.AddCommand.CanExecute());

        viewModel.DeleteArchCommand.Execute(arch.Id);
        // Yields once so the command's work after its first await can finish before the asserts
        // run.
        await Task.Yield();

        Assert.Empty(viewModel.Arches);
        Assert.Null(viewModel.SelectedArch);
        Assert.Empty(elevation.Commands);
        Assert.True(elevation.IsDirty);
        // The app is told to reprocess the active elevation, and the job is saved using the same
        // Job instance.
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessActiveElevation));
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }

    [Fact]
    public async Task Adding_an_arch_puts_one_arch_command_on_the_elevation_and_saves_the_job()
    {
        var elevation = new Elevation { Id = "E1" };
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job)
            .On("get_CurrentElevationMetadata", _ => new ElevationMetadata { ActualRoughOpeningWidth = 48 });

        var viewModel = new ArchesToolTabAddViewModel(new MemoryLocalSettings(), new EventAggregator(),
            Fake.Of<IErrorLogger>(), Fake.Of<IDrawingBehaviorsService>(), app, api, Fake.Of<IMessageDialog>(),
            Fake.Of<IEditorPermissionContext>(), Fake.Of<IErrorContext>())
        {
            ActiveElevation = wrapper,
            RegionManager = Fake.Of<IRegionManager>(),
            ArchType = ArchType.Center,
            StartPointX = 0,
            EndPointX = 48,
            Radius = 30,
            MidPoint = new Point3D(24, 90),
        };

        viewModel.AddArchCommand.Execute();
        await Task.Yield();

        // Exactly one arch command results, carrying the radius, type and continuous-head flag
        // from the form.
        var arch = Assert.Single(elevation.Commands.OfType<ArchCommand>());
        Assert.Equal((30.0, ArchType.Center, false), (arch.Radius, arch.ArchType, arch.HeadRunsContinuous));
        // The end point keeps X 48 with Y 0, and the midpoint comes from the picked point (24,
        // 90).
        Assert.Equal(System.Tuple.Create(48.0, 0.0), arch.EndPoint);
        Assert.Equal(System.Tuple.Create(24.0, 90.0), arch.MidPoint);
        Assert.True(elevation.IsDirty);
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }
}
