/*
 * Drives the rake tool tab's add view model with faked services to show how a rake reaches the
 * job. The first test sets points directly and runs the add command twice, then checks that one
 * NewRakeCommand lands on the elevation and one job update is sent. The second raises the drawing
 * behaviour's point-list event as a click or drag would, and checks that the saved rake uses the
 * last points reported. Each Execute is followed by Task.Yield so the command's asynchronous work
 * runs before the assertions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using devDept.Geometry;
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
        // patchCalls records every call made on the patch client, which is how the single
        // UpdateJob send is counted at the end.
        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        // The view model reaches the patch client through a property, so the fake answers the
        // property's getter name.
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

        // The rake is marked valid directly instead of through the drawing, and the add command
        // saves the Points given in the initializer.
        viewModel.IsValidRake = true;
        viewModel.AddRakeCommand.Execute();
        await Task.Yield();
        // A second execute after the first has run still leaves exactly one rake and one UpdateJob
        // call, as the assertions below require.
        viewModel.AddRakeCommand.Execute();
        await Task.Yield();

        var rake = Assert.Single(elevation.Commands.OfType<NewRakeCommand>());
        Assert.True(rake.IsTopRake);
        Assert.Equal(new[] { Tuple.Create(0.0, 96.0), Tuple.Create(48.0, 120.0) }, rake.Points);
        // Start and end are the first and last points, (0, 96) and (48, 120).
        Assert.Equal((0.0, 96.0, 48.0, 120.0), (rake.StartX, rake.StartY, rake.EndX, rake.EndY));
        Assert.True(elevation.IsDirty);
        Assert.Single(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob));
    }

    [Fact]
    public async Task A_rake_point_moved_on_the_drawing_is_saved_where_it_was_moved_to()
    {
        var elevation = new Elevation { Id = "E1" };
        var wrapper = new ElevationWrapper(elevation);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => Fake.Of<IJobPatchClient>());
        var app = Fake.Of<IAppService>(out var appFake);
        // Here the active elevation comes from the app service rather than being set on the view
        // model, and that is where the saved rake is looked for.
        appFake.On("get_Job", _ => new Job()).On("get_ActiveElevation", _ => wrapper);
        var viewModel = new RakeToolTabAddViewModel(new MemoryLocalSettings(), new EventAggregator(),
            Fake.Of<IErrorLogger>(), Fake.Of<IDrawingBehaviorsService>(), app, api, Fake.Of<IMessageDialog>(),
            Fake.Of<IUserSettingsService>(), Fake.Of<IEditorPermissionContext>(), Fake.Of<IErrorContext>())
        {
            RegionManager = Fake.Of<IRegionManager>(),
        };
        // Activate runs before the handler is read by reflection, and the null-forgiving reads
        // expect RakeDrawingBehavior to hold a subscribed PointListModifiedEvent by then.
        viewModel.Activate();
        // The behaviour's own raise also redraws its WPF buttons, which cannot load here, so its
        // point-list event is raised as it raises it after a click or a drag.
        var pointsChanged = (EventHandler<PointsListModifiedEventArgs>)typeof(RakeDrawingBehavior)
            .GetField(nameof(RakeDrawingBehavior.PointListModifiedEvent), BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(viewModel.RakeDrawingBehavior)!;

        // A closed top rake of two points; then the second point is dragged, keeping the count.
        pointsChanged(viewModel.RakeDrawingBehavior, new PointsListModifiedEventArgs(
            new() { new Point3D(0, 96), new Point3D(48, 120) }, true, true));
        // The second event keeps two points but moves the end from (48, 120) to (60, 130). The
        // assertions prove the later list replaces the earlier one.
        pointsChanged(viewModel.RakeDrawingBehavior, new PointsListModifiedEventArgs(
            new() { new Point3D(0, 96), new Point3D(60, 130) }, true, true));

        viewModel.AddRakeCommand.Execute();
        await Task.Yield();

        var rake = Assert.Single(elevation.Commands.OfType<NewRakeCommand>());
        Assert.Equal(new[] { Tuple.Create(0.0, 96.0), Tuple.Create(60.0, 130.0) }, rake.Points);
        Assert.Equal((60.0, 130.0), (rake.EndX, rake.EndY));
    }
}
