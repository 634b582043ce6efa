/*
 * Checks AutoSplice's static helpers for the splice tool tab: deleting splice commands of one type
 * from an elevation wrapper, the offset a splice configuration adds, and automatic receptor and
 * vertical splicing. Elevations are built by hand or with CoreJobBuilder and the engine's metadata
 * generation. The app service, api client and error logger are Fake proxies, and the Notifier gets
 * an empty action. Results are read from the wrapper's ElevationCommands and the elevation model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Main.UI.Editor.ToolTabs.Splice;
using ToastNotifications;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The automatic splices of the splice tool tab (src/UI/Main).</summary>
public class SpliceTests
{
    [Fact]
    public void Auto_splicing_clears_only_the_splices_of_its_type_and_offsets_by_the_wider_cover_edge()
    {
        var receptor = new SpliceCommand { Type = SpliceType.Receptor, Selection = new List<int> { 0 } };
        var vertical = new SpliceCommand { Type = SpliceType.Vertical, Selection = new List<int> { 1 } };
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.AddRange(new ElevationCommand[] { receptor, vertical });
        var wrapper = new ElevationWrapper(elevation);

        // Only the receptor splice is removed; the vertical splice survives.
        AutoSplice.DeleteElevationCommandsBySpliceType(wrapper, SpliceType.Receptor);

        Assert.Equal(new ElevationCommand[] { vertical }, wrapper.ElevationCommands);

        // Pressure plate edge 3 - 0.5/2 = 2.75 beats face cover edge 2 - 1/2 = 1.5; negative edges clamp at 0.
        Assert.Equal(2.75, AutoSplice.GetSpliceConfigurationOffset(new SpliceConfigurationModel
        { PressurePlateOffset = 3, PressurePlateGap = 0.5, FaceCoverOffset = 2, FaceCoverGap = 1 }));
        // Both edges are negative here: 0.1 - 1/2 = -0.4 and 0 - 2/2 = -1, so the offset clamps to
        // 0.
        Assert.Equal(0, AutoSplice.GetSpliceConfigurationOffset(new SpliceConfigurationModel
        { PressurePlateOffset = 0.1, PressurePlateGap = 1, FaceCoverOffset = 0, FaceCoverGap = 2 }));
        // A null configuration gives an offset of 0.
        Assert.Equal(0, AutoSplice.GetSpliceConfigurationOffset(null!));
    }

    [Fact]
    public void Auto_splicing_that_finds_no_receptor_splice_still_saves_the_removal_of_the_old_ones()
    {
        var elevation = new Elevation { Id = "E1" };
        elevation.Commands.Add(new SpliceCommand { Type = SpliceType.Receptor, Selection = new List<int> { 0 } });
        var wrapper = new ElevationWrapper(elevation);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => new Job());
        var metadata = new ElevationMetadata { FramingSystem = new FramingSystem() };

        // With an empty framing system no receptor splice is placed, yet the old one is deleted
        // from both the wrapper and the model and the elevation is marked dirty.
        AutoSplice.AutoApplyReceptorSplices(metadata, wrapper, app, Fake.Of<IApiClient>(), new Notifier(_ => { }), Fake.Of<IErrorLogger>());

        Assert.Empty(wrapper.ElevationCommands);
        Assert.Empty(elevation.Commands);
        Assert.True(elevation.IsDirty);
    }

    [Fact]
    public async Task Auto_splicing_a_vertical_leaves_no_piece_longer_than_the_usable_length_when_the_cover_edge_is_offset()
    {
        // Mullion runs of 98.25" from Y 1.75 on 50" stock; the pressure plate edge sits 3 - 0.5/2 = 2.75 above each splice.
        var job = CoreJobBuilder.BuildJob(withDoor: false, withHorizontal: false);
        job.Vendor = new Vendor("v1", "Vendor");
        var mullion = job.Parts.Single(p => p.PartNumber == CoreJobBuilder.Mullion);
        mullion.DoNotCleanupEnds = true;
        // Stock of 50" with DoNotCleanupEnds set, and prices cleared on every part.
        mullion.Length = 50;
        job.Parts.ForEach(p => p.Prices = new List<PartFinish>());
        job.FramingSystems[0].Assemblies.Single(a => a.Type == AssemblyType.Vertical).SpliceConfigurationModel =
            new SpliceConfigurationModel { PressurePlateOffset = 3, PressurePlateGap = 0.5 };
        var (engine, _, _) = CoreJobBuilder.Engine();
        var elevation = new JobDataCache(job).Elevations["e1"];
        // Metadata must be generated before splicing, because AutoApplyVerticalSplices reads
        // elevation.Metadata.
        await engine.GenerateElevationMetadata(elevation, job.FramingSystems[0], job);
        var wrapper = new ElevationWrapper(elevation.Model);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);

        // Splices fall at 1.75 + 47.25 = 49 and 49 + 47.25 = 96.25. A third at 143.5 would pass
        // the run's end at 1.75 + 98.25 = 100, so the pieces are 47.25, 47.25 and 3.75.
        AutoSplice.AutoApplyVerticalSplices(elevation.Metadata, wrapper, app, Fake.Of<IApiClient>(), new Notifier(_ => { }), Fake.Of<IErrorLogger>());

        // Splices every 50 - 2.75 = 47.25": one alone would leave 98.25 - 47.25 = 51" above it.
        Assert.Equal(new[] { 49, 96.25 }, wrapper.ElevationCommands.OfType<SpliceCommand>().Select(c => c.SplicePosition));
    }
}
