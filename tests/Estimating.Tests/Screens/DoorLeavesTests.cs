/*
 * Checks the door leaf rules, both through DoorLeafWrapper and by running the validator directly.
 * The wrapper writes every edit to the leaf, keeps the rule error until a valid value replaces it,
 * and picks the unit rule set from the vendor's IsMetric flag. The direct cases cover the profile
 * cap, overlapping mid rails and the showroom width sum.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.DoorLeaves;
using FluentValidation;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The rules the door leaf editor validates a leaf with ("default" plus the unit rule set, as
/// DoorLeafWrapper asks for them).
/// </summary>
public class DoorLeavesTests
{
    /// <summary>
    /// Runs the leaf validator with only the named rule sets.
    /// </summary>
    private static FluentValidation.Results.ValidationResult Validate(DoorLeaf leaf, params string[] ruleSets)
        => new DoorLeafValidator().Validate(leaf, o => o.IncludeRuleSets(ruleSets));

    /// <summary>
    /// Builds a standard leaf with a description, so only the given sizes and profile can break the
    /// rules.
    /// </summary>
    private static DoorLeaf Leaf(double width, double height, double profile) => new()
    {
        Description = "Narrow stile pair",
        LeafType = DoorLeafType.Standard,
        OpeningWidth = width,
        OpeningHeight = height,
        DefaultProfile = profile,
    };

    [Fact]
    public void A_leaf_edited_in_the_editor_writes_the_model_and_shows_the_broken_rule_until_mended()
    {
        var leaf = Leaf(36, 84, 4);
        var wrapper = new DoorLeafWrapper(leaf, new List<Part>(), new Vendor("v1", "Acme Glass"));

        // The invalid width is still written to the leaf. The wrapper reports the error under
        // OpeningWidth instead of refusing the value.
        wrapper.OpeningWidth = 0;

        Assert.Equal(0, leaf.OpeningWidth);
        Assert.True(wrapper.HasErrors);
        Assert.NotEmpty(wrapper.GetErrors(nameof(DoorLeafWrapper.OpeningWidth)).Cast<string>());

        // A valid value clears the error, so HasErrors goes false.
        wrapper.OpeningWidth = 42;
        Assert.Equal(42, leaf.OpeningWidth);
        Assert.False(wrapper.HasErrors);
    }

    [Fact]
    public void A_metric_vendors_leaf_is_checked_against_the_metric_profile_cap_on_save()
    {
        // A 4.5 inch profile is 114.3 mm.
        var leaf = Leaf(915, 2134, 114.3);
        // The vendor is metric, so Validate uses the metric rule set, and 114.3 mm is well under
        // the metric cap.
        var wrapper = new DoorLeafWrapper(leaf, new List<Part>(), new Vendor("v1", "Acme Glass") { IsMetric = true });

        Assert.True(wrapper.Validate());
    }

    [Fact]
    public void The_profile_cap_is_100_inches_in_either_unit()
    {
        // A 4.5 inch profile is 114.3 mm: a real metric leaf.
        Assert.True(Validate(Leaf(915, 2134, 114.3), "default", "Metric").IsValid);
        Assert.True(Validate(Leaf(36, 84, 4.5), "default", "Imperial").IsValid);

        // 150 inches is over the 100 inch cap. In metric the cap is 2540 mm (100 × 25.4), so 2600
        // fails as well.
        var imperial = Validate(Leaf(36, 84, 150), "default", "Imperial");
        Assert.Contains(imperial.Errors, e => e.PropertyName == nameof(DoorLeaf.DefaultProfile));
        var metric = Validate(Leaf(915, 2134, 2600), "default", "Metric");
        Assert.Contains(metric.Errors, e => e.PropertyName == nameof(DoorLeaf.DefaultProfile));
    }

    [Fact]
    public void Overlapping_mid_rails_fail_on_the_later_rail_and_flush_leaves_are_not_checked()
    {
        var leaf = Leaf(36, 84, 4);
        // These two rails, at 40 and 42, overlap by the validator's rule.
        leaf.MidRails = new List<MidRail> { new() { Height = 40 }, new() { Height = 42 } };

        var result = Validate(leaf, "default", "Imperial");

        var failure = Assert.Single(result.Errors);
        // The failure is reported on the later rail, by its indexed path "MidRails[1]".
        Assert.Equal("MidRails[1]", failure.PropertyName);
        Assert.Contains("overlap", failure.ErrorMessage);

        // Flush leaves skip the mid rail check.
        leaf.LeafType = DoorLeafType.Flush;
        Assert.True(Validate(leaf, "default", "Imperial").IsValid);
    }

    [Fact]
    public void Showroom_doors_need_both_leaf_widths_to_make_up_the_opening_and_a_description_is_required()
    {
        var leaf = Leaf(36, 84, 4);
        // The showroom rule needs left plus right to equal the opening: 18 + 18 = 36 passes, while
        // 18 + 17 = 35 fails.
        leaf.LeftLeafWidth = 18;
        leaf.RightLeafWidth = 18;
        Assert.True(Validate(leaf, "ShowroomDoors").IsValid);

        leaf.RightLeafWidth = 17;
        Assert.False(Validate(leaf, "ShowroomDoors").IsValid);

        leaf.Description = "";
        Assert.Contains(Validate(leaf, "default").Errors, e => e.PropertyName == nameof(DoorLeaf.Description));
    }
}
