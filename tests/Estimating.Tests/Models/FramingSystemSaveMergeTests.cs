/*
 * Checks the three-way merge used when saving a framing system: a baseline snapshot, my edited
 * copy and the latest saved copy are combined field by field and assembly by assembly.
 */
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using Xunit;

namespace Estimating.Tests.Models;

public class FramingSystemSaveMergeTests
{
    [Fact]
    public void MergeWeavesBothSavesAndKeepsMineOnAConflict()
    {
        var system = new FramingSystem { Id = "fs1", Description = "Base", Notes = "base notes" };
        system.Assemblies.Add((FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.Vertical));
        system.Assemblies.Add((FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.Head));
        // The snapshot is taken before either copy diverges, and Merge compares both copies
        // against it.
        var baseline = FramingSystemSaveMerge.Snapshot(system);

        var mine = system.DeepCopy();
        mine.Description = "Mine";
        mine.Assemblies[0].Name = "Mullion (mine)";

        var latest = system.DeepCopy();
        latest.Description = "Theirs";
        latest.Notes = "their notes";
        latest.Assemblies.Add((FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.Sill));

        var merged = FramingSystemSaveMerge.Merge(baseline, mine, latest);

        Assert.NotSame(mine, merged);
        // Description changed on both sides, so mine wins; Notes changed only in latest, so theirs
        // is taken.
        Assert.Equal("Mine", merged.Description);
        Assert.Equal("their notes", merged.Notes);
        Assert.Equal(new[] { AssemblyType.Vertical, AssemblyType.Head, AssemblyType.Sill }, merged.Assemblies.Select(a => a.Type));
        Assert.Equal("Mullion (mine)", merged.Assemblies[0].Name);
        Assert.IsType<HorizontalAssembly>(merged.Assemblies[2]);
        // When latest still matches the baseline, Merge returns my instance itself rather than a
        // new one.
        Assert.Same(mine, FramingSystemSaveMerge.Merge(baseline, mine, system.DeepCopy()));
    }
}
