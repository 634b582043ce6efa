/*
 * Lets a parts system report its referenced part numbers and clear all parts.
 */
using System.Collections.Generic;

namespace FendeVio.Models {
    public interface ISystemOfParts {
        HashSet<string> GetReferencedPartNumbers();
        void ClearAllParts();
    }
}
