/*
 * Checks the door frame rules, both through the editor's view model and by running the validator
 * directly with chosen rule sets. The view model writes each edit to the frame and keeps
 * per-property errors. A full Validate also catches fields that were never edited. Frame() is the
 * baseline that passes the default and unit rules.
 */
using FendeVio.Models;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.UI.DoorFrames;
using FluentValidation;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// The rules the door frame editor validates a frame with ("default" plus the unit rule set, and
/// "Update" for a frame that is saved over an existing one).
/// </summary>
public class DoorFramesTests
{
    /// <summary>
    /// Runs the frame validator with only the named rule sets, so each test states exactly which
    /// rules apply.
    /// </summary>
    private static FluentValidation.Results.ValidationResult Validate(DoorFrame frame, params string[] ruleSets)
        => new DoorFrameValidator().Validate(frame, o => o.IncludeRuleSets(ruleSets));

    /// <summary>
    /// A 36 by 84 frame with profile 0 passes "default" plus "Imperial"; tests change one field at
    /// a time from here.
    /// </summary>
    private static DoorFrame Frame() => new("Single 3070 offset pivot")
    {
        Width = 36,
        Height = 84,
        DefaultProfile = 0,
    };

    [Fact]
    public void A_frame_edited_in_metric_is_checked_against_the_metric_rules_and_validated_whole()
    {
        var frame = Frame();
        var viewModel = new DoorFrameViewModel(frame, new List<Part>(), useMetricValidation: true);

        // In metric mode 915 is an accepted width, while -1 fails the height rule. Each error is
        // kept under its own property name.
        viewModel.Width = 915;
        viewModel.Height = -1;

        Assert.Equal(915, frame.Width);
        Assert.Empty(viewModel.GetErrors(nameof(DoorFrameViewModel.Width)).Cast<string>());
        Assert.NotEmpty(viewModel.GetErrors(nameof(DoorFrameViewModel.Height)).Cast<string>());

        viewModel.Height = 2134;
        // The description is not checked per edit, but Validate runs the whole set and reports it.
        viewModel.Description = "";
        Assert.False(viewModel.Validate());
        Assert.Contains(viewModel.GetAllErrors(), e => e.PropertyName == nameof(DoorFrame.Description));
    }

    [Fact]
    public void A_frame_needs_a_positive_size_but_may_have_no_profile()
    {
        Assert.True(Validate(Frame(), "default", "Imperial").IsValid);

        var frame = Frame();
        frame.Width = 0;
        // Profile 0 passes in the baseline, while -1 fails. Width 0 fails the positive-size rule.
        frame.DefaultProfile = -1;
        var result = Validate(frame, "default", "Metric");
        Assert.Contains(result.Errors, e => e.PropertyName == nameof(DoorFrame.Width));
        Assert.Contains(result.Errors, e => e.PropertyName == nameof(DoorFrame.DefaultProfile));
    }

    [Fact]
    public void The_transom_glass_position_must_be_a_known_one_when_given()
    {
        var frame = Frame();
        frame.TransomGlassPosition = "Center";
        Assert.True(Validate(frame, "default").IsValid);

        frame.TransomGlassPosition = "Sideways";
        // An unknown transom glass position gives exactly one error, with code
        // "UnsupportedTransomGlassPosition".
        var failure = Assert.Single(Validate(frame, "default").Errors);
        Assert.Equal("UnsupportedTransomGlassPosition", failure.ErrorCode);
    }

    [Fact]
    public void Saving_over_an_existing_frame_needs_its_id()
    {
        var frame = Frame();
        // The "Update" rule set requires an id; the baseline frame has none.
        Assert.Contains(Validate(frame, "Update").Errors, e => e.PropertyName == nameof(DoorFrame.Id));

        frame.Id = "64b7f0c2a1b2c3d4e5f60718";
        // With an id set the same rule set passes.
        Assert.True(Validate(frame, "Update").IsValid);
    }
}
