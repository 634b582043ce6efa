/*
 * A list of part view models, tagged with the id of the component they belong to.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls.FramingSystem
{
    [ComVisible(true)]
    [Guid("AEF1FAD8-871E-41D1-A37B-C3EDAE36F72E"), ClassInterface(ClassInterfaceType.None)]
    public class ComponentViewModel : List<ComponentPartViewModel>, IComponentViewModel
    {
        public int ComponentId { get; set; }

        /// <summary>
        /// The explicit interface member returns the list's own enumerator, so IComponentViewModel
        /// callers can iterate the parts.
        /// </summary>
        System.Collections.IEnumerator IComponentViewModel.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
