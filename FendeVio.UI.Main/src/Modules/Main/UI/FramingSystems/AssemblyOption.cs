/*
 * Holds one entry of an assembly picker: its shown name, an optional id and details, and the
 * assembly types it applies to; ToString returns DisplayName so plain-text displays show the name.
 */
using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class AssemblyOption
    {
        public string DisplayName { get; set; } = string.Empty;
        public string? AssemblyId { get; set; }
        public string? AssemblyDetails { get; set; }
        public List<AssemblyType> AssemblyTypes { get; set; } = [];

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
