/*
 * Validates door frames with FluentValidation. The description and transom glass position are
 * checked on every run. The id, dataset id and size and profile limits are in named rule sets,
 * which run only when a caller asks for them.
 */
using FluentValidation;

namespace FendeVio.Models.Validators
{
    public class DoorFrameValidator : AbstractValidator<DoorFrame>
    {
        public DoorFrameValidator()
        {
            RuleSet("Update", () => {
                RuleFor(x => x.Id).NotEmpty();
            });
            RuleSet("DatasetObject", () =>
            {
                RuleFor(x => x.DatasetId).NotEmpty();
            });
            // The Imperial and Metric sets hold the same limits, so choosing either one checks
            // that width and height are above zero and that the default profile is not negative.
            RuleSet("Imperial", () =>
            {
                RuleFor(x => x.Width).GreaterThan(0);
                RuleFor(x => x.Height).GreaterThan(0);
                RuleFor(x => x.DefaultProfile).GreaterThanOrEqualTo(0);
            });
            RuleSet("Metric", () =>
            {
                RuleFor(x => x.Width).GreaterThan(0);
                RuleFor(x => x.Height).GreaterThan(0);
                RuleFor(x => x.DefaultProfile).GreaterThanOrEqualTo(0);
            });
            
            RuleFor(x => x.Description).NotEmpty().MaximumLength(200);

            When(x => !string.IsNullOrEmpty(x.TransomGlassPosition), () =>
            {
                RuleFor(x => x.TransomGlassPosition).Matches("Offset|Flush|Center|Other|Front|Back")
                    .WithErrorCode("UnsupportedTransomGlassPosition")
                    .WithMessage("TransomGlassPosition must be 'Offset', 'Center', 'Other', 'Front', or 'Back'");
            });
        }
    }
}
