/*
 * A list of doors exposed to COM through IDoors, built empty or from any sequence of doors, with a
 * lookup by door id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoors))]
    public class Doors : List<Door>, IDoors
    {
        public Doors() {}

        public Doors(IEnumerable<Door> Doors)
        {
            this.AddRange(Doors);
        }

        public bool ContainsId(int doorId)
        {
            // Any stops at the first match and gives false on an empty list.
            return this.Any(d => d.Id == doorId);
        }

        IEnumerator IDoors.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
