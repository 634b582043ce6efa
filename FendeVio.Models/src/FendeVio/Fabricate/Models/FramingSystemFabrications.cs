/*
 * Maps each string key to a single fabrication; the constructor creates the dictionary, so it
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace FendeVio.Fabricate.Models
{
    public class FramingSystemFabrications
    {
        public FramingSystemFabrications()
        {
            AssemblyFabrications = new Dictionary<string, FabricationBase>();
        }

        public Dictionary<string, FabricationBase> AssemblyFabrications { get; set; }
    }
}
