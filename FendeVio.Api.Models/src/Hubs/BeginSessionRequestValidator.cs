/*
 * FluentValidation rule set that rejects a begin-session request whose DeviceName is null, empty
 * or whitespace.
 */
using FluentValidation;

namespace FendeVio.Api.Models.Hubs;
public class BeginSessionRequestValidator : AbstractValidator<BeginSessionRequest>
{
    public BeginSessionRequestValidator()
    {
        RuleFor(x => x.DeviceName).NotEmpty();
    }
}
