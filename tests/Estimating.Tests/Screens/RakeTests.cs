using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Rake;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The editor's rake tool tab (src/UI/Main): the add view's save.</summary>
public class RakeTests
{
    [Fact]
    public async Task Adding_a_rake_saves_its_points_on_the_elevation_once_and_sends_the_job()
    {
        var elevation = new Elevation { Id = "E1" };
        var wrapper = new ElevationWrapper(elevation);
        var job = new Job();
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);

        var viewModel = new RakeToolTabAddViewModel(new MemoryLocalSettings(), new EventAggregator(),
            Fake.Of<IErrorLogger>(), Fake.Of<IDrawingBehaviorsService>(), app, api, Fake.Of<IMessageDialog>(),
            Fake.Of<IUserSettingsService>(), Fake.Of<IEditorPermissionContext>(), Fake.Of<IErrorContext>())
        {
            ActiveElevation = wrapper,
            RegionManager = Fake.Of<IRegionManager>(),
            Points = new ObservableCollection<Point2DViewModel> { new(0, 96), new(48, 120) },
            IsTopRake = true,
        };

        viewModel.IsValidRake = true;
        viewModel.AddRakeCommand.Execute();
        await Task.Yield();
        viewModel.AddRakeCommand.Execute();
        await Task.Yield();

        var rake = Assert.Single(elevation.Commands.OfType<NewRakeCommand>());
        Assert.True(rake.IsTopRake);
        Assert.Equal(new[] { Tuple.Create(0.0, 96.0), Tuple.Create(48.0, 120.0) }, rake.Points);
        Assert.Equal((0.0, 96.0, 48.0, 120.0), (rake.StartX, rake.StartY, rake.EndX, rake.EndY));
        Assert.True(elevation.IsDirty);
        Assert.Single(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob));
    }
}
