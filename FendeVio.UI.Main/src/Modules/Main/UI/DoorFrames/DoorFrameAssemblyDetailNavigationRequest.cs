/*
 * Bundles what opening a door frame assembly detail view needs: vendor id, assembly, part list,
 * door frame and modification mode.
 */
using System;
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public class DoorFrameAssemblyDetailNavigationRequest : AssemblyDetailNavigationRequestBase
    {
        public List<Part> Parts { get; }
        public DoorFrame DoorFrame { get; }

        /// <summary>
        /// assembly.Type is read before the base call, so a null assembly throws here; Mode
        /// defaults to None.
        /// </summary>
        public DoorFrameAssemblyDetailNavigationRequest(string vendorId, DoorFrameAssemblyViewModel assembly, List<Part> parts, DoorFrame doorFrame, ModificationMode mode = ModificationMode.None) 
            : base(vendorId, assembly.Type, assembly)
        {
            Mode = mode;
            Parts = parts;
            DoorFrame = doorFrame;
        }
    }
}
