/*
 * Builds a job and runs the processing engine to find the joints of its elevation e1, then feeds
 * that metadata to the joints tool tab through the metadata-generated event. It checks the tab's
 * configured-over-total count for each joint kind. It also checks that the tab's edit command
 * opens the framing system dialog with a job-scoped edit request. The window manager fake records
 * the dialog call so that its view name and navigation parameters can be inspected.
 */
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using Estimating.Tests.UiMain;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Joints;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The joints tool tab over the joints the engine found in a processed elevation.</summary>
public class JointsTests
{
    [Fact]
    public async Task The_joints_tab_counts_the_configured_joints_and_opens_the_framing_system_on_its_joints_tab()
    {
        var job = CoreJobBuilder.BuildJob(withDoor: false);
        job.VendorId = "v1";
        // One joint configuration for the first framing system: intermediate horizontals meeting
        // verticals, with one SSG bridge part. This is what makes some member-to-member and
        // bridged joints count as configured.
        job.FramingSystems[0].JointAssemblies.Add(new JointConfiguration
        {
            JointAssemblySelections = { "All Intermediate Horizontals" }, MeetAssemblySelections = { "All Vertical" },
            BridgeParts = { new AssemblyPart(AssemblyType.SsgBridge) { PartNumber = "BRIDGE", Quantity = 1 } }
        });
        var (engine, _, _) = CoreJobBuilder.Engine();
        // The engine leaves its result on this cached e1's Metadata, which is read back below.
        var elevation = new JobDataCache(job).Elevations["e1"];
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        var metadata = elevation.Metadata;

        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job).On("get_CurrentElevationMetadata", _ => metadata)
            .On("get_ActiveElevation", _ => new ElevationWrapper(job.Elevations[0]));
        var events = new EventAggregator();
        var viewModel = new JointsToolTabViewModel(app, events, Fake.Of<IDrawingBehaviorsService>(), Fake.Of<IErrorLogger>(),
            new MemoryLocalSettings(), Fake.Of<IUserSettingsService>(), Fake.Of<IEditorPermissionContext>());
        viewModel.WindowManager = Fake.Of<IWindowManager>(out var windows);

        // Publishing the event is what makes the tab recount; each count below reads as
        // configured/total.
        events.GetEvent<ElevationsMetadataGeneratedEvent>().Publish(new ElevationsMetadataGeneratedEventArgs(job,
            new[] { new ElevationMetadataGenerationResult("e1", metadata, null) }));

        // Configured of all: the horizontal's four ends at verticals (not the head's), the one
        // bridge whose joints are both horizontal-to-vertical.
        Assert.Equal("4/8", viewModel.MemberToMemberJoints);
        Assert.Equal("0/6", viewModel.EdgeJoints);
        Assert.Equal("0/0", viewModel.ReceptorJoints);
        Assert.Equal("1/3", viewModel.BridgedJoints);
        Assert.Equal(metadata.Joints.Count, viewModel.JointDetails.Count);
        Assert.True(viewModel.CanShowPartNumbers);

        Assert.True(viewModel.EditJointConfigCommand.CanExecute());
        viewModel.EditJointConfigCommand.Execute();

        var call = Assert.Single(windows.Calls, c => c.Name == nameof(IWindowManager.ShowDialog));
        Assert.Equal("EditFramingSystemView", call.Args![0]);
        // The dialog's second argument is the NavigationParameters whose "request" entry carries
        // the framing system id, the scope, the mode and tab index 2, the joints tab the test name
        // refers to.
        var request = Assert.IsType<EditFramingSystemNavigationRequest>(((NavigationParameters)call.Args[1]!)["request"]);
        Assert.Equal("fs1", request.FrameId);
        Assert.Equal(ObjectScope.Job, request.TargetScope);
        Assert.Equal(ModificationMode.Edit, request.Mode);
        Assert.Equal(2, request.TabIndex);
    }
}
