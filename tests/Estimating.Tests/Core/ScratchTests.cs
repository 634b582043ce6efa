using FendeVio.Core.Processing;
using Xunit;
using Xunit.Abstractions;

namespace Estimating.Tests.Core;

public class ScratchTests(ITestOutputHelper output)
{
    [Fact]
    public async Task Scratch()
    {
        var job = CoreJobBuilder.BuildJob();
        var (engine, errors, _) = CoreJobBuilder.Engine();
        var cache = new JobDataCache(job);
        var ec = cache.Elevations["e1"];
        try { await engine.GenerateElevationMetadata(ec, job.FramingSystems[0], job); }
        catch (Exception ex) { output.WriteLine(ex.ToString()); throw; }
        var md = ec.Metadata;
        output.WriteLine($"panels {md.Panels.Count} verticals {md.Verticals.Count} lites {md.Lites.Count} rows {md.HorizontalRows.Count} entrances {md.Entrances.Count} door {md.Entrances.FirstOrDefault()?.MetaDoorLeaf?.GetType().Name}"); foreach (var l in md.Lites) output.WriteLine($"lite {l.LocationLabel} {l.Width} x {l.Height} door {l.IsDoorLeafLite}"); foreach (var v in md.Verticals) output.WriteLine($"vert {v.VerticalNumber} {v.Assembly?.Type} x {v.X} jamb {v.IsDoorJamb}");
        foreach (var er in errors.JobErrors) output.WriteLine($"{er.Code} {er.Error}");
        engine.UpdateCutListsForMultipleElevations(new List<ElevationDataCache> { ec }, cache);
        foreach (var c in ec.CutList) output.WriteLine($"{c.PartNumber} {c.Label} {c.Length} x{c.Quantity}");
    }
}
