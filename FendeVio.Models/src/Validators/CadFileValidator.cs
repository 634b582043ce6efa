/*
 * Requires a CAD file to carry non-empty bytes, a vendor id and a key.
 */
using FluentValidation;

namespace FendeVio.Models.Validators;

public class CadFileValidator : AbstractValidator<CadFile>
{
    public CadFileValidator()
    {
        RuleFor(x => x.Bytes).NotEmpty();
        RuleFor(x => x.VendorId).NotEmpty();
        RuleFor(x => x.Key).NotEmpty();
    }
}
