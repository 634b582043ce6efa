/*
 * Non-COM contract that checks one entity or an untyped collection of them.
 */
using System.Collections;

namespace FendeVio.Data.Validation
{
    public interface IValidationProvider
    {
        void Validate(object entity);

        void ValidateAll(IEnumerable entities);
    }
}
