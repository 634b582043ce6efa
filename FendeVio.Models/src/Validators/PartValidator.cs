namespace FendeVio.Models.Validators;
using System.Text.RegularExpressions;

using FluentValidation;


/// <summary>
/// Provides the validation rules for the construction of a Part. Create, Update, DatasetObject, Imperial, and Metric rule sets are for the
/// corresponding operation or unit system. 
/// Example:- Update requires an Id but for no other operation. 
/// All other constraints are common to all operations and are defined once.
/// </summary>
public class PartValidator : AbstractValidator<Part>
{
    /// <summary>
    /// Any run of characters outside A-Z, a-z and 0-9 is matched, so replacing matches with an
    /// empty string strips separators such as dashes and spaces from a display number before it is
    /// compared.
    /// </summary>
    private static Regex InvalidPartNumberRe = new(@"[^a-zA-Z0-9]+");
    public const string CountedPartCannotHaveLengthError = "'Length' must be 0 when 'Handling' is 'Count'.";
    public const string LinealPartMustHaveLengthError = "'Length' must be greater than 0 when 'Handling' is 'Optimize' or 'Measure'";
    public const string QuoteOnlyPartCannotHavePriceError = "A quote-only part cannot have a price greater than 0.";
    public PartValidator()
    {
        RuleSet("Update", () =>
        {
            RuleFor((x) => x.Id).NotEmpty();
        });
        RuleSet("DatasetObject", () =>
        {
            RuleFor((x) => x.DatasetId).NotEmpty();
        });
        RuleSet("Create", () =>
        {
            RuleFor((x) => x.Id).Null();
        });
        // The pattern is anchored, so the whole value must consist of uppercase letters and
        // digits; any other character is rejected.
        RuleFor((x) => x.PartNumber).NotEmpty().Matches("^[A-Z0-9]+$").WithMessage("PartNumber contains invalid characters. Allowed: A-Z, 0-9");
        // The display number must reduce to the part number exactly, case included. For example
        // "ab-12" strips to "ab12", which does not equal "AB12", so only uppercase display text
        // can pass against an uppercase part number.
        RuleFor((x) => x.DisplayPartNumber).NotEmpty().Must((p, pn) => p.DisplayPartNumber == null ? p.PartNumber == null : InvalidPartNumberRe.Replace(p.DisplayPartNumber, string.Empty) == p.PartNumber).WithMessage("The display Part Number, with superfluous characters removed, does not match the actual Part Number.");
        RuleFor((x) => x.Type).NotEmpty();
        RuleFor((x) => x.Description).NotEmpty().MaximumLength(200);
        RuleFor((x) => x.Multiplier).GreaterThanOrEqualTo(0f).LessThanOrEqualTo(9f);
        RuleSet("Imperial", () =>
        {
            // The imperial length limit is 3000 * 12 = 36000, written as a count of feet times
            // twelve.
            RuleFor((x) => x.Length).GreaterThanOrEqualTo(0f).LessThanOrEqualTo(3000 * 12);
            RuleFor((x) => x.Weight).GreaterThanOrEqualTo(0f).LessThanOrEqualTo(1000f);
        });
        RuleSet("Metric", () =>
        {
            RuleFor((x) => x.Length).GreaterThanOrEqualTo(0f).LessThanOrEqualTo(200000f);
            RuleFor((x) => x.Weight).GreaterThanOrEqualTo(0f).LessThanOrEqualTo(500f);
        });
        RuleFor((x) => x.UnitsPerPackage).GreaterThanOrEqualTo(1).LessThanOrEqualTo(100000);
        RuleFor((x) => x.CatalogCode).MaximumLength(20);
        RuleFor((x) => x.CatalogPage).MaximumLength(20);
        RuleFor((x) => x.Notes).MaximumLength(500);
        // Count and non-Count handling are mutually exclusive conditions, so exactly one of this
        // rule and the next applies to every part. A Count part needs a length of exactly 0, and
        // any other handling needs a length above 0.
        RuleFor((x) => x.Length).Must((part, length) => length == 0).When((part) => part.Handling == PartHandling.Count).WithMessage(CountedPartCannotHaveLengthError).WithErrorCode(nameof(CountedPartCannotHaveLengthError));
        RuleFor((x) => x.Length).Must((part, length) => length > 0).When((part) => part.Handling != PartHandling.Count).WithMessage(LinealPartMustHaveLengthError).WithErrorCode(nameof(LinealPartMustHaveLengthError));
        // This is checked only when PriceByQuoteOnly is true; the value being validated is
        // ignored, and the price test is delegated to HasPositivePrice.
        RuleFor((x) => x.PriceByQuoteOnly).Must((part, priceByQuoteOnly) => !part.HasPositivePrice()).When((part) => part.PriceByQuoteOnly).WithMessage(QuoteOnlyPartCannotHavePriceError).WithErrorCode(nameof(QuoteOnlyPartCannotHavePriceError));
        RuleFor(x => x.Handling).IsInEnum();
        // A replacement may be set only on an obsolete part, but an obsolete part is not required
        // to name one.
        RuleFor(x => x.ReplaceWith).Must((part, replaceWith) => part.IsObsolete || replaceWith == null).WithMessage("ReplaceWith must be null if IsObsolete is false.");
    }
}
