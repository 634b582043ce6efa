/*
 * Builds a DoorLeafWrapper over a leaf, a catalog and a vendor, edits its per-door-leaf rows, and
 * checks what UpdateModel writes back to the leaf.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.DoorLeaves;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>A door leaf's accessory lists as the door leaf editor loads, edits and saves them.</summary>
public class AccessoriesTests
{
    /// <summary>
    /// Catalog parts carry hyphenated display numbers such as CL-10, while stored accessories use
    /// the unhyphenated CL10.
    /// </summary>
    private static Part Hardware(string number, string description) =>
        new("id-" + number, "v1") { DisplayPartNumber = number, Description = description, Type = "Hardware" };

    [Fact]
    public void A_stored_accessory_is_linked_to_its_catalog_part_and_a_part_picked_on_the_blank_row_is_saved()
    {
        var closer = Hardware("CL-10", "Closer");
        var pull = Hardware("PL-20", "Pull");
        var leaf = new DoorLeaf { Description = "Narrow stile" };
        leaf.AccessoryLists.Add(new AccessoryList
        {
            Type = AccessoryType.PerDoorLeaf,
            AccessoryParts = new List<AccessoryPart> { new("CL10", null) { Quantity = 2 } },
        });
        var wrapper = new DoorLeafWrapper(leaf, new[] { closer, pull }, new Vendor("v1", "Acme Glass"));

        // The stored accessory comes first, linked to the catalog closer, followed by a blank row
        // for picking a new part.
        var rows = wrapper.PerDoorLeafAccessories.AccessoryParts;
        Assert.Equal(2, rows.Count);
        Assert.Equal("Closer", rows[0].Description);
        Assert.Null(rows[1].PartNumber);

        // Picking a part and a quantity on the blank row makes it a real entry on save.
        rows[1].Part = pull;
        rows[1].Quantity = 4;
        wrapper.UpdateModel();

        var saved = leaf.AccessoryLists.Single(l => l.Type == AccessoryType.PerDoorLeaf).AccessoryParts;
        // Saved numbers drop the hyphen (PL-20 becomes PL20) and take their part type from the
        // catalog part.
        Assert.Equal(new[] { ("CL10", 2, "Hardware"), ("PL20", 4, "Hardware") },
            saved.Select(p => (p.PartNumber, p.Quantity, p.PartTypeName)));
        // After saving, the leaf holds all three list types in this order, though only the
        // per-door-leaf list existed before.
        Assert.Equal(new[] { AccessoryType.PerDoorLeaf, AccessoryType.PerDoorLite, AccessoryType.PerEntrance },
            leaf.AccessoryLists.Select(l => l.Type));
    }

    [Fact]
    public void A_stored_accessory_whose_part_is_not_in_the_catalog_is_kept_on_save()
    {
        var leaf = new DoorLeaf { Description = "Narrow stile" };
        leaf.AccessoryLists.Add(new AccessoryList
        {
            Type = AccessoryType.PerDoorLeaf,
            AccessoryParts = new List<AccessoryPart> { new("CL10", null) { Quantity = 2 } },
        });
        var wrapper = new DoorLeafWrapper(leaf, new[] { Hardware("PL-20", "Pull") }, new Vendor("v1", "Acme Glass"));

        // No catalog part matches CL10, yet the accessory and its quantity survive UpdateModel.
        wrapper.UpdateModel();

        var saved = leaf.AccessoryLists.Single(l => l.Type == AccessoryType.PerDoorLeaf).AccessoryParts;
        Assert.Equal(new[] { ("CL10", 2) }, saved.Select(p => (p.PartNumber, p.Quantity)));
    }
}
