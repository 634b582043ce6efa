/*
 * Builds a door leaf with one stored glazing gasket and wraps it with two gasket parts. It then
 * picks a part on the editor's blank row and saves back. It checks that both rows land in one
 * lineal component.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.DoorLeaves;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>A door leaf's glazing gasket (its lineal component) as the door leaf editor loads, edits and saves it.</summary>
public class LinealComponentsTests
{
    private static Part Gasket(string number) => new("id-" + number, "v1") { DisplayPartNumber = number, Type = "Gasket" };

    [Fact]
    public void The_stored_gasket_part_is_linked_and_a_part_picked_on_the_blank_row_is_saved_as_one_piece()
    {
        var wedge = Gasket("GK-1");
        var bulb = Gasket("GK-2");
        var leaf = new DoorLeaf { Description = "Narrow stile" };
        // The stored number GK1 lacks the hyphen of the display number GK-1, yet the wrapper is
        // expected to link it to that part; the picked GK-2 is saved as GK2.
        leaf.LinealComponents.Add(new LinealComponent
        {
            Type = LinealComponentType.GlazingGasket,
            Parts = new List<LinealPart> { new() { PartNumber = "GK1", Quantity = 2, LengthAdjustment = -0.5 } },
        });
        var wrapper = new DoorLeafWrapper(leaf, new[] { wedge, bulb }, new Vendor("v1", "Acme Glass"));

        var rows = wrapper.GlazingGasketComponent.Parts;
        // The stored row, plus one blank row for a new part.
        Assert.Equal(2, rows.Count);
        Assert.Same(wedge, rows[0].Part);
        Assert.Null(rows[1].PartNumber);

        rows[1].Part = bulb;
        wrapper.UpdateModel();

        var saved = Assert.Single(leaf.LinealComponents);
        Assert.Equal(LinealComponentType.GlazingGasket, saved.Type);
        Assert.Equal(new[] { ("GK1", 2, (double?)-0.5, "Gasket"), ("GK2", 1, null, "Gasket") },
            saved.Parts.Select(p => (p.PartNumber, p.Quantity, p.LengthAdjustment, p.PartTypeName)));
    }
}
