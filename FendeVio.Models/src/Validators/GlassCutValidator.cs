/*
 * Validates a glass cut modification: ids, a quantity of at least one, a positive size, one of
 * three states, and row and panel indexes whose rule depends on that state.
 */
using FluentValidation;
using System;

namespace FendeVio.Models.Validators
{
    public class GlassCutValidator : AbstractValidator<GlassCutModification>
    {
        private Func<GlassCutModification, int?, bool> haveValidIndex;

        public GlassCutValidator()
        {
            // Added cuts must leave the index null, and any other state needs an index of zero or
            // more. So Modified with RowIndex 0 passes, Modified with null fails, and Added with 2
            // fails.
            haveValidIndex = (e, v) => e.State == GlassCutState.Added ? !v.HasValue : (v.HasValue && v.Value >= 0);

            RuleFor(x => x.Id).NotEmpty();
            RuleFor(x => x.ProductId).NotEmpty();
            RuleFor(x => x.Quantity).GreaterThanOrEqualTo(1);
            RuleFor(x => x.Width).GreaterThan(0);
            RuleFor(x => x.Height).GreaterThan(0);
            RuleFor(x => x.RowIndex)
                .Must(haveValidIndex)
                .WithMessage("RowIndex must set when the State is 'Modified'");
            RuleFor(x => x.PanelIndex)
                .Must(haveValidIndex)
                .WithMessage("PanelIndex must set when the State is 'Modified'");
            RuleFor(x => x.State).Must((v) => v == GlassCutState.Modified || v == GlassCutState.Added || v == GlassCutState.Excluded)
                .WithMessage("State must be 'Modified', 'Added', or 'Excluded'");
        }
    }
}
