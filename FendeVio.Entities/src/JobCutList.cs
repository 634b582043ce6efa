/*
 * A list of job cuts exposed to COM through IJobCutList, with lookup by label.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobCutList))]
    public class JobCutList : List<JobCut>, IJobCutList
    {
        public JobCut FindOneByLabel(string label)
        {
            // List.Find returns the first cut whose label matches exactly, or null when none does.
            return this.Find(c => c.Label == label);
        }

        IEnumerator IJobCutList.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
