/*
 * Accepts only USD, CAD and MXN, compared case-sensitively, so "usd" fails.
 */
using FluentValidation;

namespace FendeVio.Models.Validators;

public static class CurrencyCodeValidation
{
    public static bool BeAValidCurrencyCode(string code)
    {
        return code == "USD" || code == "CAD" || code == "MXN";
    }
}
