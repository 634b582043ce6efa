/*
 * Defines FluentValidation rules for an UpdatePost and its optional Poll. Title, MarkdownBody and
 * PostDate must be non-empty, and the two texts need at least three characters. A Poll that is
 * present is checked by PollValidator.
 */
using FluentValidation;

namespace FendeVio.Models.Validators
{
    public class UpdatePostValidator : AbstractValidator<UpdatePost>
    {
        public UpdatePostValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only text, and MinimumLength(3) then
            // rejects text such as "ab".
            RuleFor(up => up.Title)
                .NotEmpty()
                .MinimumLength(3);

            RuleFor(up => up.MarkdownBody)
                .NotEmpty()
                .MinimumLength(3);

            RuleFor(up => up.PostDate)
                .NotEmpty();

            // Only validate Poll if present
            When(up => up.Poll != null, () =>
            {
                RuleFor(up => up.Poll)
                    .SetValidator(new PollValidator());
            });
        }
    }
    public class PollValidator : AbstractValidator<Poll>
    {
        public PollValidator()
        {
            RuleFor(p => p.Id).NotEmpty();
            RuleFor(p => p.Question)
                .NotEmpty()
                .MinimumLength(3);

            // A null list or a single option fails with the custom message. Each option also needs
            // a non-empty Id and Text.
            RuleFor(p => p.Options)
                .Must(o => o != null && o.Count >= 2)
                .WithMessage("A poll needs at least two options.");

            RuleForEach(p => p.Options).ChildRules(option =>
            {
                option.RuleFor(o => o.Id).NotEmpty();
                option.RuleFor(o => o.Text).NotEmpty();
            });
        }
    }
}
