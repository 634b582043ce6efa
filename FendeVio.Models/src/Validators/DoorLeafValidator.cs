/*
 * Validates door leaves: the description and mid rail layout are checked on every run, and named
 * rule sets add id, dataset, showroom leaf width and opening size checks on request. The mid rail
 * checks are done by MidRailValidator, and each error it returns becomes a failure here.
 */
using FluentValidation;

namespace FendeVio.Models.Validators
{
    public class DoorLeafValidator : AbstractValidator<DoorLeaf>
    {
        public DoorLeafValidator()
        {
            RuleFor(x => x.Description).NotEmpty().MaximumLength(200);

            // Mid rails must not overlap each other or the top/bottom rails.
            RuleFor(x => x.MidRails)
                .Custom((_, context) =>
                {
                    foreach (MidRailValidationError error in MidRailValidator.Validate(context.InstanceToValidate))
                    {
                        // A negative index is reported against the whole MidRails collection; any
                        // other index points at one rail, such as MidRails[2].
                        string property = error.Index >= 0 ? $"MidRails[{error.Index}]" : "MidRails";
                        context.AddFailure(property, error.Message);
                    }
                });

            RuleSet("Update", () => {
                RuleFor(x => x.Id).NotEmpty();
            });
            RuleSet("DatasetObject", () =>
            {
                RuleFor(x => x.DatasetId).NotEmpty();
            });
            RuleSet("ShowroomDoors", () => {
                RuleFor(x => x.LeftLeafWidth).GreaterThan(0);
                RuleFor(x => x.RightLeafWidth).GreaterThan(0);
                // The two leaves must add up to the opening exactly; for example, widths of 30 and
                // 40 pass only when the opening width is 70.
                RuleFor(x => x.RightLeafWidth + x.LeftLeafWidth).Equal(x => x.OpeningWidth);
            });
            RuleSet("Metric", () => {
                RuleFor(x => x.OpeningWidth).GreaterThan(0);
                RuleFor(x => x.OpeningHeight).GreaterThan(0);
                // The profile is capped at 100 inches: 2540 in metric, 100 in imperial.
                RuleFor(x => x.DefaultProfile).LessThan(2540);
            });
            RuleSet("Imperial", () => {
                RuleFor(x => x.OpeningWidth).GreaterThan(0);
                RuleFor(x => x.OpeningHeight).GreaterThan(0);
                RuleFor(x => x.DefaultProfile).LessThan(100);
            });
        }
    }
}
