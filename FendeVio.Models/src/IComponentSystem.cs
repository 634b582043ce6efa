/*
 * Contract for a component system: an id, parts keyed by integer, its SystemType, and whether it
 * is the master.
 */
using System.Collections.Generic;
using FendeVio.Fabricate.Models;

namespace FendeVio.Models {
    public interface IComponentSystem {
        int Id { get; set; }

        // List of components, by ComponentBaseTypeId
        Dictionary<int, List<ComponentPart>> Components { get; set; }
        SystemType SystemType { get; }
        bool IsMaster { get; }
    }
}
