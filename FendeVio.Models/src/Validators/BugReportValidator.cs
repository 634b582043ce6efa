/*
 * Requires a bug report's subject and message, capped at 90 and 10,000 characters; both limits are
 * public constants that other code can read.
 */
using FluentValidation;

namespace FendeVio.Models.Validators;

public class BugReportValidator : AbstractValidator<BugReport>
{
    public const int SUBJECT_MAX_LENGTH = 90;
    public const int MESSAGE_MAX_LENGTH = 10000;

    public BugReportValidator()
    {
        RuleFor(r => r.Subject).NotEmpty().MaximumLength(SUBJECT_MAX_LENGTH);
        RuleFor(r => r.Message).NotEmpty().MaximumLength(MESSAGE_MAX_LENGTH);
    }
}
