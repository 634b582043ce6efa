/*
 * Validates a FramingSystem with FluentValidation, splitting its rules between named rule sets and
 * the default set. Rules written outside any RuleSet call, such as the vendor, description,
 * pattern and enum checks, form the default set. FluentValidation runs only that set unless a
 * caller names rule sets. When sets are named, the default rules are left out unless "default" is
 * named too, so the Create, Update, DatasetObject and unit bounds apply only on request.
 */
using FluentValidation;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Api.Validators
{
    public class FramingSystemValidator : AbstractValidator<FramingSystem>
    {
        public FramingSystemValidator()
        {
            // Update and Create treat Id in opposite ways: an existing object needs a non-empty Id
            // of at most 24 characters, while Create requires it to be null.
            this.RuleSet("Update", () =>
            {
                this.RuleFor(x => x.Id).NotEmpty().MaximumLength(24);
            });

            this.RuleSet("DatasetObject", () =>
            {
                this.RuleFor(x => x.DatasetId).NotEmpty().MaximumLength(24);
            });

            this.RuleSet("Create", () =>
            {
                this.RuleFor(x => x.Id).Null();
            });

            // Null and empty strings both fail NotEmpty; Series may be null or empty because it
            // only has a length cap.
            this.RuleFor(x => x.VendorId).NotEmpty().MaximumLength(24);
            this.RuleFor(x => x.Description).NotEmpty().MaximumLength(300);
            this.RuleFor(x => x.Series).MaximumLength(16);

            // Several Metric bounds are the Imperial ones times 25.4, e.g. caulk joints 2 × 25.4 =
            // 50.8 and profile 10 × 25.4 = 254. Selecting both sets would make a value satisfy
            // both ranges, e.g. GlassThickness between 1 and 3.
            this.RuleSet("Metric", () =>
            {
                this.RuleFor(x => x.Profile).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(254d);
                this.RuleFor(x => x.GlassThickness).GreaterThanOrEqualTo(1d).LessThanOrEqualTo(76.2d);
                this.RuleFor(x => x.TopCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8d);
                this.RuleFor(x => x.LeftCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8d);
                this.RuleFor(x => x.RightCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8d);
                this.RuleFor(x => x.BottomCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(50.8d);
                this.RuleFor(x => x.Depth).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(610d);
                //These restrictions are pretty arbitrary
                this.RuleFor(x => x.DefaultHorizontalGlassBite).GreaterThanOrEqualTo(-200d).LessThanOrEqualTo(200d);
                this.RuleFor(x => x.DefaultVerticalGlassBite).GreaterThanOrEqualTo(-200d).LessThanOrEqualTo(200d);
            });

            this.RuleSet("Imperial", () =>
            {
                this.RuleFor(x => x.GlassThickness).GreaterThanOrEqualTo(0.0625d).LessThanOrEqualTo(3d);
                this.RuleFor(x => x.Profile).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(10d);
                this.RuleFor(x => x.TopCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                this.RuleFor(x => x.LeftCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                this.RuleFor(x => x.RightCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                this.RuleFor(x => x.BottomCaulkJoint).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(2d);
                this.RuleFor(x => x.Depth).GreaterThanOrEqualTo(0d).LessThanOrEqualTo(24d);
                //These restrictions are pretty arbitrary
                this.RuleFor(x => x.DefaultHorizontalGlassBite).GreaterThanOrEqualTo(-9d).LessThanOrEqualTo(9d);
                this.RuleFor(x => x.DefaultVerticalGlassBite).GreaterThanOrEqualTo(-9d).LessThanOrEqualTo(9d);
            });

            // Matches is a regular-expression search, so a value passes if any listed word occurs
            // anywhere in it; a null value is not checked by Matches.
            this.RuleFor(x => x.GlazingMethod).Matches("Inside|Outside|Other").WithErrorCode("UnsupportedGlazingMethod").WithMessage("GlazingMethod must be 'Inside' 'Outside' or 'Other'");
            // IsInEnum rejects numeric values that are not defined members of the enum.
            this.RuleFor(x => x.SsgType).IsInEnum();
            this.RuleFor(x => x.GlassPosition).Matches("Offset|Flush|Center|Other|Front|Back").WithErrorCode("UnsupportedGlassPosition").WithMessage("GlassPosition must be 'Offset' 'Center' 'Other' 'Front' or 'Back'");
            this.RuleFor(x => x.Notes).MaximumLength(2048);
            this.RuleFor(x => x.Url).MaximumLength(256);
            // NotNull lets empty collections through; only a null collection fails.
            this.RuleFor(x => x.Assemblies).NotNull();
            this.RuleFor(x => x.LinealComponents).NotNull();
            this.RuleFor(x => x.AccessoryLists).NotNull();
            this.RuleFor(x => x.GlazingOptions).NotNull();
            this.RuleFor(x => x.SsgGlazingOptions).NotNull();
            this.RuleFor(x => x.ContinuousType).IsInEnum();
            this.RuleFor(x => x.Category).IsInEnum();
            this.RuleFor(x => x.Type).Matches("Shear Block|Screw Spline|Can/Stick|Mixed|Other").WithErrorCode("UnsupportedJoineryType").WithMessage("Type must be 'Shear Block' 'Screw Spline' 'Can/Stick' 'Mixed' or 'Other'");
            // WithMessage attaches only to the LessThanOrEqualTo check, so a Version above 3 gets
            // this text while one below 2 gets FluentValidation's default message.
            this.RuleFor(x => x.Version).GreaterThanOrEqualTo(2).LessThanOrEqualTo(3).WithMessage("Version should be 3. FendeVio may need an update.");
        }
    }
}
