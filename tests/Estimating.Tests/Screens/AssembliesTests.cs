/*
 * Checks that the part view model factory turns a vertical assembly part into a vertical row view
 * model wrapping that same part instance. It also checks that setting a screw flag writes the
 * value to the part and raises exactly one change notification, even when the same value is set
 * twice.
 */
using System.Collections.Generic;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Assemblies;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The assembly part rows the assembly editors build through the part view model factory.</summary>
public class AssembliesTests
{
    [Fact]
    public void A_vertical_part_gets_its_own_row_and_a_screw_flag_writes_through_once()
    {
        var part = new VerticalAssemblyPart(AssemblyType.Vertical);
        var row = (VerticalAssemblyPartViewModel)new AssemblyPartViewModelFactory().Create(part);
        var raised = new List<string?>();
        row.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        row.ReceivesHorizontalScrewsFromTheLeft = true;
        // The second assignment repeats an unchanged value, so it must raise no event; otherwise
        // the single-entry assertion below fails.
        row.ReceivesHorizontalScrewsFromTheLeft = true;

        Assert.Same(part, row.Model);
        Assert.True(part.ReceivesHorizontalScrewsFromTheLeft);
        Assert.Single(raised, nameof(VerticalAssemblyPartViewModel.ReceivesHorizontalScrewsFromTheLeft));
    }
}
