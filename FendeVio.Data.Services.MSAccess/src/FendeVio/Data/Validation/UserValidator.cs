/*
 * Checks a User for four required text fields and yields one ValidationResult per blank field,
 * keyed by the property name. Every check runs, so a user missing all four gets four results.
 * Because this is an iterator, nothing is checked until the caller enumerates the results.
 */
using System.Collections.Generic;
using FendeVio.Entities;
using System;

namespace FendeVio.Data.Validation
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UserValidator : Validator<User>
    {
        protected override IEnumerable<ValidationResult> Validate(User entity)
        {
            // A null, empty or whitespace-only FirstName yields a result.
            if (String.IsNullOrWhiteSpace(entity.FirstName))
            {
                yield return new ValidationResult(nameof(User.FirstName), "Name is Required");
            }

            if (String.IsNullOrWhiteSpace(entity.LicenseEmail))
            {
                yield return new ValidationResult(nameof(User.LicenseEmail), "License Email is Required");
            }

            if (String.IsNullOrWhiteSpace(entity.Uid))
            {
                yield return new ValidationResult(nameof(User.Uid), "UID is Required");
            }

            if (String.IsNullOrWhiteSpace(entity.UserName))
            {
                yield return new ValidationResult(nameof(User.UserName), "UserName is Required");
            }
        }
    }
}
