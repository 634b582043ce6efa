/*
 * Requires a title of at least three characters, a non-null body and media, and a media link that
 * is null, empty, or an absolute URI.
 */
namespace FendeVio.Models.Validators;

using FluentValidation;

public class QuickTipValidator : AbstractValidator<QuickTip>
{
    public QuickTipValidator()
    {
        RuleFor(qt => qt.Title).NotNull().MinimumLength(3);
        RuleFor(qt => qt.Body).NotNull();
        RuleFor(qt => qt.Media).NotNull();
        RuleFor(qt => qt.MediaLink).Must(uri => uri == null || uri == "" || Uri.TryCreate(uri, UriKind.Absolute, out _)).WithMessage("Uri.TryCreate returned that this is not a valid Uri. Make sure that the url is prefixed with \"https://\"");
    }
}
