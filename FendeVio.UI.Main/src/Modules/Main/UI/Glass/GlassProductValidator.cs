/*
 * Validates a GlassProduct with FluentValidation. Description, glass type, pane count, lite
 * thickness, layers and muntin values are checked whenever the default rules run. The Metric and
 * Imperial rule sets bound the thickness ranges only when a caller asks for them by name. Muntin
 * rules sit inside When conditions, so a product without muntins skips them. Rules that require a
 * profile are added on top of the non-negative checks when a count or max spacing is set.
 */
using FluentValidation;
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Glass
{
    public class GlassProductValidator : AbstractValidator<GlassProduct>
    {
        public GlassProductValidator()
        {
            RuleFor(x => x.Description).NotEmpty();
            RuleFor(x => x.GlassTypeId).NotEmpty();
            // Bounds are inclusive: 3 and 100 pass and 2.9 fails. These rules run only when the
            // Metric rule set is named.
            RuleSet("Metric", () =>
            {
                RuleFor(x => x.Thickness).InclusiveBetween(3, 100);
                RuleFor(x => x.TotalMaterialThickness).InclusiveBetween(3, 100);
            });
            // Checks the same two properties against 0.125 to 3, only when the Imperial rule set
            // is named; a thickness of 6 passes Metric but fails here.
            RuleSet("Imperial", () =>
            {
                RuleFor(x => x.Thickness)
                    .InclusiveBetween(0.125, 3);

                RuleFor(x => x.TotalMaterialThickness)
                    .InclusiveBetween(0.125, 3);
            });
            RuleFor(x => x.Panes).InclusiveBetween(1, 4);
            // Compares the lites against the product's own Thickness: with Thickness 6 and
            // TotalMaterialThickness 8 this fails with the message below, and a value of 0 fails
            // the GreaterThan check.
            RuleFor(x => x.TotalMaterialThickness)
                .GreaterThan(0)
                .LessThanOrEqualTo(x => x.Thickness)
                .WithMessage("Total Lite(s) Thickness must be less than or equal to Overall Thickness");
            // A null Layers list is skipped by the When clause, so only an empty list fails with
            // this message.
            RuleFor(x => x.Layers)
                .Must(layers => layers?.Count > 0)
                .WithMessage("At least one layer is required.")
                .When(x => x.Layers != null);
            When(x => x.Muntins != null, () =>
            {
                RuleFor(x => x.Muntins.HorizontalProfile).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.VerticalProfile).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.HorizontalCount).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.VerticalCount).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.MaxHorizontalSpacing).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.MaxVerticalSpacing).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.MinHorizontalSpacing).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.MinVerticalSpacing).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.HorizontalEdgeDistance).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.VerticalEdgeDistance).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.HorizontalSpacing).GreaterThanOrEqualTo(0);
                RuleFor(x => x.Muntins.VerticalSpacing).GreaterThanOrEqualTo(0);
            });
            // A null HorizontalCount compares as false against 0, so only a set count such as 2
            // triggers this, and a HorizontalProfile of 0 then fails.
            When(x => x.Muntins != null && x.Muntins.HorizontalCount > 0, () =>
            {
                RuleFor(x => x.Muntins.HorizontalProfile).Must(profile => profile > 0)
                    .WithMessage("Horizontal muntin profile is required when a count is set.");
            });
            When(x => x.Muntins != null && x.Muntins.VerticalCount > 0, () =>
            {
                RuleFor(x => x.Muntins.VerticalProfile).Must(profile => profile > 0)
                    .WithMessage("Vertical muntin profile is required when a count is set.");
            });
            // Spacing only demands a profile for the Equal style and when no horizontal count
            // is set; with a count above zero the count rule already covers it, so one message is
            // reported, not two.
            When(x => x.Muntins != null && x.Muntins.Style == GlassMuntinStyle.Equal && x.Muntins.MaxHorizontalSpacing > 0 && x.Muntins.HorizontalCount.GetValueOrDefault() <= 0, () =>
            {
                RuleFor(x => x.Muntins.HorizontalProfile).Must(profile => profile > 0)
                    .WithMessage("Horizontal muntin profile is required when max spacing is set.");
            });
            // Mirrors the horizontal rule above: with Equal style, MaxVerticalSpacing 10 and a
            // null VerticalCount, read as 0, a VerticalProfile of 0 fails.
            When(x => x.Muntins != null && x.Muntins.Style == GlassMuntinStyle.Equal && x.Muntins.MaxVerticalSpacing > 0 && x.Muntins.VerticalCount.GetValueOrDefault() <= 0, () =>
            {
                RuleFor(x => x.Muntins.VerticalProfile).Must(profile => profile > 0)
                    .WithMessage("Vertical muntin profile is required when max spacing is set.");
            });
        }
    }
}
