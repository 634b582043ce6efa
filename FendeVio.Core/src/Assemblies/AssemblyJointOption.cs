/*
 * Describes one joint choice that holds either a generic key or an assembly id, picked by the
 * constructor flag; the other one stays null, and neither can change after construction.
 */
using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Assemblies
{
    /// <summary>A selectable joint choice: either a generic token or a specific assembly id.</summary>
    public record AssemblyJointOption
    {
        public AssemblyJointOption(string displayName, string genericKeyOrAssemblyId, bool isGenericKey = true)
        {
            DisplayName = displayName;
            if (isGenericKey)
            {
                GenericKey = genericKeyOrAssemblyId;
            }
            else
            {
                AssemblyId = genericKeyOrAssemblyId;
            }
        }

        public string DisplayName { get; set; }

        public string? GenericKey { get; }

        /// <summary>
        /// If a null key is passed with the flag set, this stays false, the same as for an
        /// assembly-id option.
        /// </summary>
        public bool IsGeneric => GenericKey != null;

        public string? AssemblyId { get; }

        public List<AssemblyType> AssemblyTypes { get; set; } = new List<AssemblyType>();

        public string? Description { get; set; }

        public override string ToString() => DisplayName;
    }
}
