/*
 * A list of lites exposed to COM through ILiteList, with an AddRange overload taking another
 * LiteList and a lookup by lite id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ILiteList))]
    public class LiteList : List<Lite>, ILiteList
    {
        public void AddRange(LiteList lites)
        {
            base.AddRange(lites);
        }

        IEnumerator ILiteList.GetEnumerator()
        {
            return base.GetEnumerator();
        }

        public Lite FindById(int id)
        {
            // Returns the first lite with that id, or null.
            return this.FirstOrDefault(l => l.Id == id);
        }
    }
}
