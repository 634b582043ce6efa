/*
 * Declares the validator contract, which returns validation results for any entity and is hidden
 * from COM.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(false)]
    public interface IValidator
    {
        IEnumerable<ValidationResult> Validate(object entity);
    }
}
