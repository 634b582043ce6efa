using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The editor's tool tabs of src/Modules/Main/UI/Editor/ToolTabs.</summary>
public class EditorToolTabsTests
{
    [Fact]
    public async Task Adding_a_horizontal_above_the_frame_bottom_puts_it_on_the_selected_panels_moves_the_glass_above_up_a_row_and_saves_the_job()
    {
        var assembly = new FramingSystemAssembly { Id = "H1", Type = AssemblyType.Horizontal, Name = "Horizontal" };
        var framingSystem = new FramingSystem();
        framingSystem.Assemblies.Add(assembly);
        var upperGlass = new GlassCommand(1, 1, "G1", false, false) { Id = "GC1" };
        var lowerGlass = new GlassCommand(0, 1, "G1", false, false) { Id = "GC0" };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { upperGlass, lowerGlass });
        var wrapper = new ElevationWrapper(elevation) { FramingSystem = framingSystem };
        var metadata = new ElevationMetadata { FrameHeight = 100 };
        metadata.Panels.AddRange(new[] { 1, 2, 3 }.Select(n => new MetaPanel { Number = n, Y = 0, TopY = 100 }));
        metadata.Lites.Add(new MetaLite { Y = 60, GlassCommandId = "GC1" });
        metadata.Lites.Add(new MetaLite { Y = 0, GlassCommandId = "GC0" });
        var job = new Job { Vendor = new Vendor("V1", "Vendor") };

        var patch = Fake.Of<IJobPatchClient>(out var patchCalls);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_ActiveElevation", _ => wrapper).On("get_Job", _ => job).On("get_CurrentElevationMetadata", _ => metadata);
        var permissions = Fake.Of<IEditorPermissionContext>(out var permissionFake);
        permissionFake.On("get_CanEditActiveJob", _ => true);

        var viewModel = new HorizontalToolTabAddViewModel(app, new EventAggregator(), new RecordingMessageDialog(),
            Fake.Of<IDrawingBehaviorsService>(), new MemoryLocalSettings(), api, Fake.Of<IErrorLogger>(), permissions,
            Fake.Of<IErrorContext>());
        viewModel.Activate();
        viewModel.OnNavigatedTo(new NavigationContext(null!, null!, new NavigationParameters()));
        viewModel.SelectedPanels.Add(1);
        viewModel.SelectedPanels.Add(2);
        viewModel.HorizontalWrapper.Position = 36;
        Assert.True(viewModel.AddHorizontalCommand.CanExecute());

        viewModel.AddHorizontalCommand.Execute();
        await Task.Yield();

        var added = Assert.Single(elevation.Commands.OfType<HorizontalCommand>());
        Assert.Equal(36, added.Y);
        Assert.Equal(new List<int> { 1, 2 }, added.Panels);
        Assert.Equal("H1", added.AssemblyId);
        Assert.Equal(2, upperGlass.RowIndex);
        Assert.Equal(0, lowerGlass.RowIndex);
        Assert.True(elevation.IsDirty);
        Assert.Contains(appFake.Calls, c => c.Name == nameof(IAppService.ProcessActiveElevation));
        Assert.Contains(patchCalls.Calls, c => c.Name == nameof(IJobPatchClient.UpdateJob) && c.Args![0] == job);
    }
}
