/*
 * Builds a job with a framing system of vertical, head and receptor assemblies. It also adds an
 * elevation with glass, merge and splice commands plus a text annotation. The job is serialised
 * with the shared JSON settings and read back through Job.FromJson. The asserts check that each
 * entry held under a base type comes back as its concrete type with its values.
 */
using System.Drawing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Models.Json;
using Newtonsoft.Json;
using Xunit;

namespace Estimating.Tests.Models;

public class JobJsonTests
{
    [Fact]
    public void JobRoundTripsWithPolymorphicAssembliesPartsAndCommands()
    {
        // The factories choose the concrete assembly and part types from the assembly type.
        var mullion = AssemblyFactory.Create(AssemblyType.Vertical);
        var part = AssemblyPartFactory.Create(AssemblyType.Vertical);
        part.PartNumber = "M100";
        mullion.AssemblyParts = new List<AssemblyPart> { part };
        var system = new FramingSystem { Id = "fs1", Description = "Storefront" };
        system.Assemblies.Add((FramingSystemAssembly)mullion);
        system.Assemblies.Add((FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.Head));
        system.Assemblies.Add((FramingSystemAssembly)AssemblyFactory.Create(AssemblyType.Receptor));

        var elevation = new Elevation { Id = "e1", Name = "E1", NumberOfPanels = 3 };
        elevation.Commands.Add(new GlassCommand(1, 2, "g1", true, false));
        elevation.Commands.Add(new MergeCommand { FromPanel = 1, ToPanel = 2 });
        elevation.Commands.Add(new SpliceCommand
        {
            Type = SpliceType.Horizontal,
            RelativeLocations = new[] { new RelativeLocation(RelativeLocationTarget.Panel, 2, 0.5) }
        });
        elevation.Annotations.Add(new TextAnnotation("e1", 10, 20, "check sill", 12, Color.Red));

        var job = new Job { Name = "Lobby" };
        job.FramingSystems.Add(system);
        job.Elevations.Add(elevation);

        var json = JsonConvert.SerializeObject(job, JsonSettings.CreateJsonSettings());
        var back = Job.FromJson(json);

        var assemblies = back.FramingSystems.Single().Assemblies;
        Assert.IsType<VerticalAssembly>(assemblies[0]);
        // A head assembly comes back as HorizontalAssembly, so its Type value, Head, is what tells
        // it apart from other horizontal kinds.
        Assert.IsType<HorizontalAssembly>(assemblies[1]);
        Assert.IsType<ReceptorAssembly>(assemblies[2]);
        Assert.Equal(AssemblyType.Head, assemblies[1].Type);
        Assert.Equal("M100", assemblies[0].AssemblyParts.Single().PartNumber);

        var commands = back.Elevations.Single().Commands;
        Assert.Equal(2, Assert.IsType<GlassCommand>(commands[0]).ColumnIndex);
        Assert.Equal(2, Assert.IsType<MergeCommand>(commands[1]).ToPanel);
        // RelativeLocation compares by value, so the splice position must come back exactly.
        Assert.Equal(new RelativeLocation(RelativeLocationTarget.Panel, 2, 0.5),
            Assert.IsType<SpliceCommand>(commands[2]).RelativeLocations.Single());
        Assert.Equal("check sill", Assert.IsType<TextAnnotation>(back.Elevations[0].Annotations.Single()).Note);
    }
}
