/*
 * Validates a FramingSystem with FluentValidation, where rules inside a named RuleSet run only
 * when the caller asks for that set by name and rules outside any set belong to the default set.
 * Create and Update differ only in the Id check: Create requires Id to be null, while Update
 * requires a non-empty Id of at most 24 characters. Metric and Imperial bound the same dimension
 * fields in two units, so a caller picks one of them for a given system. The default rules cover
 * the text lengths, the fixed word lists, the enum fields, non-null child collections and the
 * accepted Version range.
 */
using FluentValidation;
using FendeVio.Models;

namespace FendeVio.Api.Validators
{
    public class FramingSystemValidator : AbstractValidator<FramingSystem>
    {
        public FramingSystemValidator()
        {
            RuleSet("Update", () =>
            {
                RuleFor(x => x.Id).NotEmpty().MaximumLength(24);
            });

            RuleSet("DatasetObject", () =>
            {
                RuleFor(x => x.DatasetId).NotEmpty().MaximumLength(24);
            });

            RuleSet("Create", () =>
            {
                RuleFor(x => x.Id).Null();
            });

            RuleFor(x => x.VendorId).NotEmpty().MaximumLength(24);
            RuleFor(x => x.Description).NotEmpty().MaximumLength(300);
            RuleFor(x => x.Series).MaximumLength(16);

            RuleSet("Metric", () =>
            {
                // Most upper bounds here are the Imperial ones times 25.4. For example, 2 × 25.4 =
                // 50.8 for the caulk joints, 10 × 25.4 = 254 for Profile, and 24 × 25.4 = 609.6 is
                // rounded up to 610 for Depth. The glass-bite limits of ±200 and ±9 are set
                // separately.
                RuleFor(x => x.Profile).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(254d);
                RuleFor(x => x.GlassThickness).GreaterThanOrEqualTo(1d).LessThanOrEqualTo(76.2);
                RuleFor(x => x.TopCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8);
                RuleFor(x => x.LeftCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8);
                RuleFor(x => x.RightCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8);
                RuleFor(x => x.BottomCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8);
                RuleFor(x => x.Depth).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(610d);
                RuleFor(x => x.DefaultHorizontalGlassBite).GreaterThanOrEqualTo(-200d).LessThanOrEqualTo(200d);
                RuleFor(x => x.DefaultVerticalGlassBite).GreaterThanOrEqualTo(-200d).LessThanOrEqualTo(200d);
            });

            RuleSet("Imperial", () =>
            {
                RuleFor(x => x.GlassThickness).GreaterThanOrEqualTo(0.0625).LessThanOrEqualTo(3d);
                RuleFor(x => x.Profile).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(10d);
                RuleFor(x => x.TopCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                RuleFor(x => x.LeftCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                RuleFor(x => x.RightCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                RuleFor(x => x.BottomCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                RuleFor(x => x.Depth).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(24d);
                RuleFor(x => x.DefaultHorizontalGlassBite).GreaterThanOrEqualTo(-9d).LessThanOrEqualTo(9d);
                RuleFor(x => x.DefaultVerticalGlassBite).GreaterThanOrEqualTo(-9d).LessThanOrEqualTo(9d);
            });

            // The pattern has no anchors, so any value that contains one of the words anywhere
            // passes; for example, both "Inside" and "Inside glazed" match.
            RuleFor(x => x.GlazingMethod)
                .Matches("Inside|Outside|Other")
                .WithErrorCode("UnsupportedGlazingMethod")
                .WithMessage("GlazingMethod must be 'Inside' 'Outside' or 'Other'");

            RuleFor(x => x.SsgType).IsInEnum();

            // Like GlazingMethod, this matches anywhere in the string, and it accepts Flush as
            // well as the five words the message names.
            RuleFor(x => x.GlassPosition)
                .Matches("Offset|Flush|Center|Other|Front|Back")
                .WithErrorCode("UnsupportedGlassPosition")
                .WithMessage("GlassPosition must be 'Offset' 'Center' 'Other' 'Front' or 'Back'");


            RuleFor(x => x.Notes).MaximumLength(2048);
            RuleFor(x => x.Url).MaximumLength(256);

            // These rules require only that the collections exist, so an empty list passes.
            RuleFor(x => x.Assemblies).NotNull();
            RuleFor(x => x.LinealComponents).NotNull();
            RuleFor(x => x.AccessoryLists).NotNull();
            RuleFor(x => x.GlazingOptions).NotNull();
            RuleFor(x => x.SsgGlazingOptions).NotNull();

            RuleFor(x => x.ContinuousType).IsInEnum();

            RuleFor(x => x.Category).IsInEnum();

            RuleFor(x => x.Type)
                .Matches("Shear Block|Screw Spline|Can/Stick|Mixed|Other")
                .WithErrorCode("UnsupportedJoineryType")
                .WithMessage("Type must be 'Shear Block' 'Screw Spline' 'Can/Stick' 'Mixed' or 'Other'");

            // WithMessage attaches to the last validator in the chain. A Version of 4 fails with
            // this message, while a Version of 1 fails GreaterThanOrEqualTo with that rule's
            // default message.
            RuleFor(x => x.Version)
                .GreaterThanOrEqualTo(2)
                .LessThanOrEqualTo(3)
                .WithMessage("Version should be 3. FendeVio may need an update.");
        }
    }
}
