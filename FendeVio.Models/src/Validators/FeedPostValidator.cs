/*
 * Requires feed posts to have header and body text of at least three characters and a post date.
 */
using FluentValidation;

namespace FendeVio.Models.Validators
{
    public class FeedPostValidator : AbstractValidator<FeedPost>
    {
        public FeedPostValidator()
        {
            RuleFor(fp => fp.HeaderText).NotNull().MinimumLength(3);
            RuleFor(fp => fp.BodyText).NotNull().MinimumLength(3);
            RuleFor(fp => fp.PostDate).NotNull();
        }
    }
}
