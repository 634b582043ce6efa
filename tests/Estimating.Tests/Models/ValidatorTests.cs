/*
 * Checks that catalog, labor, post and glass-cut validators each reject one broken item with the
 * expected messages.
 */
using FendeVio.Api.Validators;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using FluentValidation;
using Xunit;

namespace Estimating.Tests.Models;

public class ValidatorTests
{
    /// <summary>
    /// With no rule sets the default rules run; with names given, FluentValidation's
    /// IncludeRuleSets runs only those rule sets.
    /// </summary>
    private static string[] Errors<T>(AbstractValidator<T> validator, T instance, params string[] ruleSets) =>
        (ruleSets.Length == 0 ? validator.Validate(instance) : validator.Validate(instance, o => o.IncludeRuleSets(ruleSets)))
        .Errors.Select(e => e.ErrorMessage).ToArray();

    [Fact]
    public void CatalogValidatorsRejectBrokenItems()
    {
        var countedPart = new Part("p1", "v1")
        {
            DisplayPartNumber = "AB-100", Type = "Extrusion", Description = "Mullion",
            Handling = PartHandling.Count, Length = 24, UnitsPerPackage = 1
        };
        // A counted part must not carry a length, so Length = 24 gives exactly this one error.
        Assert.Equal(new[] { PartValidator.CountedPartCannotHaveLengthError }, Errors(new PartValidator(), countedPart));

        var system = new FramingSystem { VendorId = "v1", Description = "Storefront", GlazingMethod = "Sideways", GlassPosition = "Center" };
        // "Sideways" is not one of Inside, Outside or Other.
        Assert.Contains("GlazingMethod must be 'Inside' 'Outside' or 'Other'", Errors(new FramingSystemValidator(), system));

        var receptor = new ReceptorAssembly { Profile = 1, VerticalTrim = 2 };
        // Only the AssemblyReceptor rule set runs here, and it reports one error for this
        // receptor.
        Assert.Single(Errors(new AssemblyValidator(), receptor, "AssemblyReceptor"));
    }

    [Fact]
    public void LaborRulesetRejectsDuplicateLineItemNames()
    {
        var ruleset = new LaborRuleset("r1", "d1", "Default")
        {
            LineItems = new List<LaborRule>
            {
                new("Set glass", LaborCategory.Glazing, LaborApplication.PerElevation, 5),
                new("Set glass", LaborCategory.Glazing, LaborApplication.PerElevation, 7)
            }
        };

        // Both line items are named "Set glass", and the duplicate name appears once in the
        // message.
        Assert.Equal(new[] { "Labor line items must have unique names. Duplicate name(s): 'Set glass'" },
            Errors(new LaborRulesetValidator(), ruleset));
    }

    [Fact]
    public void PostsRejectAPollWithOneOption()
    {
        var post = new UpdatePost
        {
            Title = "Release", MarkdownBody = "New cut list", PostDate = DateTime.UtcNow,
            Poll = new Poll { Id = "p1", Question = "Useful?", Options = { new PollOption { Id = "o1", Text = "Yes" } } }
        };

        // A single option is too few for a poll.
        Assert.Equal(new[] { "A poll needs at least two options." }, Errors(new UpdatePostValidator(), post));
    }

    [Fact]
    public void GlassCutNeedsIndexesOnlyWhenModified()
    {
        var added = new GlassCutModification("g1", "prod", "e1", 1, 20, 30, GlassCutState.Added) { RowIndex = 0 };

        Assert.Equal(new[] { "RowIndex must set when the State is 'Modified'" }, Errors(new GlassCutValidator(), added));
    }
}
