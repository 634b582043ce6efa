/*
 * Checks the cut list row view model: it keeps the generated label separate from the user's shown
 * label, and reports state, key and length validation. It also checks how a user-added row without
 * an id counts as the new row. ToModel folds edits back into a CutListItem, and a label equal to
 * the generated one clears the shown label.
 */
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.CutList;
using Xunit;

namespace Estimating.Tests.Screens;

public class CutListTests
{
    [Fact]
    public void Editing_a_cut_keeps_the_generated_label_apart_from_the_shown_one_and_checks_the_length()
    {
        // The generated label is "A1". The Part supplies the display number and description that
        // the row shows.
        var cut = new CutListItem("HS100", "e1", "A1") { Id = "c1", Quantity = 2, Length = 48, End1MiterAngleText = "45" };
        var vm = new CutListItemViewModel(cut, new Part(null, "v1") { DisplayPartNumber = "HS-100", Description = "Head" });

        Assert.Equal("A1", vm.Label);
        Assert.Equal("HS-100", vm.DisplayPartNumber);
        Assert.Equal("Head", vm.Description);
        Assert.Equal(CutListItemState.Generated, vm.State);

        vm.Label = "Jamb L";
        vm.Length = 50.5;
        vm.State = CutListItemState.Modified;

        var model = vm.ToModel();
        // Label stays the generated "A1", while the typed "Jamb L" goes to ShowLabel.
        Assert.Equal("A1", model.Label);
        Assert.Equal("Jamb L", model.ShowLabel);
        Assert.Equal(50.5, model.Length);
        Assert.Equal(2, model.Quantity);
        Assert.Equal(CutListItemState.Modified, model.State);
        Assert.True(vm.IsModifiedByUser);
        // The key joins the element id, part number and generated label with colons, so it
        // survives label edits.
        Assert.Equal("e1:HS100:A1", vm.Key);

        // Typing the generated label back drops the custom one.
        vm.Label = "A1";
        Assert.Null(vm.ToModel().ShowLabel);

        Assert.True(vm.Validate());
        // 48 and 50.5 pass, but 0.1 fails validation and sets HasErrors.
        vm.Length = 0.1;
        Assert.False(vm.Validate());
        Assert.True(vm.HasErrors);
    }

    [Fact]
    public void A_cut_added_by_the_user_without_an_id_is_the_new_row()
    {
        // A row is the new row only while it is user-added and has no id; assigning "c9" ends
        // that.
        var vm = new CutListItemViewModel { State = CutListItemState.Added };
        Assert.True(vm.IsNewRowItem);
        Assert.True(vm.IsAddedByUser);
        vm.Id = "c9";
        Assert.False(vm.IsNewRowItem);
    }
}
