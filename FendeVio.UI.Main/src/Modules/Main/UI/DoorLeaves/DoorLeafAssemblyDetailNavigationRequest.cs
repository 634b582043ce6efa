/*
 * Carries what the door leaf assembly detail screen needs when it is opened: the vendor id, the
 * assembly to edit or copy, the list of available parts, the door leaf and the create or edit
 * mode.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.DoorLeaves
{

    public class DoorLeafAssemblyDetailNavigationRequest : AssemblyDetailNavigationRequestBase
    {
        public List<Part> Parts { get; }
        public DoorLeafWrapper DoorLeafWrapper { get; }

        /// <summary>
        /// The assembly's own Type is passed to the base as the assembly type, so the two always
        /// agree.
        /// </summary>
        public DoorLeafAssemblyDetailNavigationRequest(DoorLeafWrapper doorLeaf ,string vendorId, DoorLeafAssemblyViewModel assembly, List<Part> parts, ModificationMode mode = ModificationMode.Edit) : base(vendorId, assembly.Type, assembly)
        {
            this.Mode = mode;
            this.Parts = parts;
            DoorLeafWrapper = doorLeaf;
        }
    }
}
