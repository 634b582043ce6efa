/*
 * Extends the base assembly detail request with a parts list and the framing system view model the
 * assembly belongs to. The short constructor forwards to the full one with Edit mode and
 * altTabReference false.
 */
using System;
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    public class FramingSystemAssemblyDetailNavigationRequest : AssemblyDetailNavigationRequestBase
    {
        public List<Part> Parts { get; }
        public FramingSystemViewModel FramingSystem { get; private set; }

        public FramingSystemAssemblyDetailNavigationRequest(string vendorId, IFramingSystemAssemblyViewModel assembly, List<Part> parts, FramingSystemViewModel framingSystem)
            : this(vendorId, assembly, ModificationMode.Edit, parts, framingSystem, false)
        {
        }

        public FramingSystemAssemblyDetailNavigationRequest(string vendorId, IFramingSystemAssemblyViewModel assembly, ModificationMode mode, List<Part> parts, FramingSystemViewModel framingSystem, bool altTabReference = false)
            : base(vendorId, assembly.Type, assembly)
        {
            Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            // A null framing system throws here. Parts is stored as given without any check, and
            // altTabReference is kept as FromAltTab.
            FramingSystem = framingSystem ?? throw new ArgumentNullException(nameof(framingSystem));
            Mode = mode;
            Parts = parts;
            FromAltTab = altTabReference;
        }
    }
}
