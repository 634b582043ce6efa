/*
 * Drives the applier that the door and framing-system editors run when a catalog part is saved. A
 * rename must re-key the number map and swap the instance in every list that held it. It must also
 * rewrite the part number on matching assembly rows. Saves for job scope, another vendor or an
 * unloaded part return false and leave the collections as they were.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.UI.Common.UI;
using Xunit;
using AssemblyRow = FendeVio.Modules.Main.UI.FramingSystems.AssemblyPartViewModel;

namespace Estimating.Tests.Screens;

// What the door and framing-system editors do when the parts window saves a catalog part.
public class CatalogPartSavedTests
{
    /// <summary>
    /// Same DispatchProxy helper as elsewhere: each call is reduced to its member name and
    /// arguments and passed to the handler.
    /// </summary>
    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }

    /// <summary>
    /// Parts are keyed by id ("p1") for identity and by display number for the map, so a rename
    /// keeps the id and changes only the number.
    /// </summary>
    private static Part NewPart(string id, string number) => new(id, "v1") { DisplayPartNumber = number };

    [Fact]
    public void A_renamed_catalog_part_replaces_the_old_one_in_every_list_and_repoints_the_assembly_rows()
    {
        var old = NewPart("p1", "451T");
        var other = NewPart("p2", "452");
        var map = new Dictionary<string, Part> { ["451T"] = old, ["452"] = other };
        // The old part sits at index 1 here, so the assertion on parts[1] checks that the
        // replacement keeps the original position.
        var parts = new ObservableCollection<Part> { other, old };
        var lineal = new ObservableCollection<Part> { old };
        var count = new ObservableCollection<Part> { other };
        var lookup = new ObservableCollection<PartListLookupItem> { new(old), new(other) };
        var row = new AssemblyRow { PartNumber = "451T" };
        var untouched = new AssemblyRow { PartNumber = "452" };
        // The assembly proxy answers only the AssemblyParts getter, giving the applier the two
        // rows to repoint.
        var assembly = Proxy<IAssemblyViewModel>((name, _) => name == "get_AssemblyParts" ? new ObservableCollection<AssemblyRow> { row, untouched } : null);
        var saved = NewPart("p1", "451TX");

        // The event carries the saved part, the previous number "451T", the vendor and the scope.
        // The applier is told the editor's vendor is "v1", so the vendor check passes.
        Assert.True(CatalogPartSavedApplier.TryApply(new PartSavedEventArgs(saved, "451T", "v1", ObjectScope.Catalog),
            "v1", map, parts, lookup, lineal, count, null!, new[] { assembly }));

        // Trace: the map loses key "451T" and gains "451TX". The count list never held the old
        // part, so it still holds the other one. Only the row numbered "451T" is rewritten.
        Assert.False(map.ContainsKey("451T"));
        Assert.Same(saved, map["451TX"]);
        Assert.Same(saved, parts[1]);
        Assert.Same(saved, lineal[0]);
        Assert.Same(other, count[0]);
        Assert.Same(saved, lookup[0].Part);
        Assert.Equal("451TX", lookup[0].PartNumber);
        Assert.Equal("451TX", row.PartNumber);
        Assert.Equal("452", untouched.PartNumber);
    }

    [Fact]
    public void A_save_for_a_job_another_vendor_or_a_part_the_editor_never_loaded_changes_nothing()
    {
        var old = NewPart("p1", "451T");
        var map = new Dictionary<string, Part> { ["451T"] = old };
        var parts = new ObservableCollection<Part> { old };
        var saved = NewPart("p1", "451T");

        // Three rejections in turn: job scope, vendor "v2" against the editor's "v1", and a part
        // ("p9", "999") found in neither the map nor the list. None of them may touch the
        // collections, so passing nulls for the unused ones is enough.
        Assert.False(CatalogPartSavedApplier.TryApply(new PartSavedEventArgs(saved, null!, "v1", ObjectScope.Job), "v1", map, parts, null!, null!, null!, null!, null!));
        Assert.False(CatalogPartSavedApplier.TryApply(new PartSavedEventArgs(saved, null!, "v2", ObjectScope.Catalog), "v1", map, parts, null!, null!, null!, null!, null!));
        Assert.False(CatalogPartSavedApplier.TryApply(new PartSavedEventArgs(NewPart("p9", "999"), null!, "v1", ObjectScope.Catalog), "v1", map, parts, null!, null!, null!, null!, null!));
        Assert.Same(old, parts[0]);
        Assert.Same(old, map["451T"]);

        // A plain save (the number unchanged) swaps the instance in place.
        Assert.True(CatalogPartSavedApplier.TryApply(new PartSavedEventArgs(saved, null!, "v1", ObjectScope.Catalog), "v1", map, parts, null!, null!, null!, null!, null!));
        Assert.Same(saved, parts[0]);
        Assert.Same(saved, map["451T"]);
    }
}
