using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// A part row of a framing system assembly as the assembly editors edit it: the edit reaches the
/// assembly part, and only the edited property is checked.
/// </summary>
public class FramingSystemsTests
{
    private static Part Mullion() => new("64b7f0c2a1b2c3d4e5f60718", "v1") { DisplayPartNumber = "FS-451", Description = "Mullion" };

    [Fact]
    public void A_part_row_edit_reaches_the_assembly_part_and_a_bad_quantity_is_reported_on_its_own()
    {
        var assemblyPart = new AssemblyPart(AssemblyType.Mullion);
        var mullion = Mullion();
        var row = new AssemblyPartViewModel(assemblyPart, mullion, isMetric: false);

        Assert.Equal(mullion.PartNumber, assemblyPart.PartNumber);
        Assert.Equal("FS-451", assemblyPart.DisplayPartNumber);

        row.Quantity = 0;
        row.LengthAdjustment = -0.25;

        Assert.Equal(0, assemblyPart.Quantity);
        Assert.Equal(-0.25, assemblyPart.LengthAdjustment);
        Assert.NotEmpty(row.GetErrors(nameof(AssemblyPartViewModel.Quantity)).Cast<string>());
        Assert.Empty(row.GetErrors(nameof(AssemblyPartViewModel.LengthAdjustment)).Cast<string>());

        row.Quantity = 2;
        Assert.False(row.HasErrors);
    }
}
