using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// A list of splice commands that can be used as a measure of various options available 
    /// in various instances for a particular splice corner while using the splice editor 
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISpliceCommandList))]
    [Guid("C66441C5-AE3C-4CDF-BF20-FF97641A4481")]
    public class SpliceCommandList : List<SpliceCommand>, ISpliceCommandList
    {
        /// <summary>
        /// Exposes the list's enumerator to COM, which enumerates through the non-generic
        /// interface.
        /// </summary>
        System.Collections.IEnumerator ISpliceCommandList.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Index is not the same as "order."
        public void AddOrReplace(SpliceCommand command)
        {
            if (command.Index >= 0 && command.Index < 10)
            {
                RemoveAll(c => c.Index == command.Index);
            }

            if (command.Position == 0) return;
            
            Add(command);
        }

        public double GetPositionByIndex(double index)
        {
            // A missing command and a command at position 0 both return 0.
            return GetCommandByIndex(index)?.Position ?? 0;
        }

        public SpliceCommand GetCommandByIndex(double index)
        {
            // Index is compared exactly, so 31.5 finds only a splice whose Index is 31.5.
            return this.FirstOrDefault(c => c.Index == index);
        }
    }
}
