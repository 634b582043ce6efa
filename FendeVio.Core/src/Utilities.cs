/*
 * Returns a newly generated GUID in Guid.ToString's default hyphenated form.
 */
using System;

namespace FendeVio.Core
{
    public class Utilities
    {
        public string CreateGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
