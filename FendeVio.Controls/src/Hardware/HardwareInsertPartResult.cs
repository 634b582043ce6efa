/*
 * Read-only holder for a part-insert result: a set of hardware parts, one finish and a supplier
 * lookup keyed by int, all stored by the constructor exactly as passed, with no copying or null
 * checks.
 */
using System.Collections.Generic;
using FendeVio.Entities;

namespace FendeVio.Controls.Hardware
{
    public class HardwareInsertPartResult : IHardwareInsertPartResult
    {
        public HardwareInsertPartResult(IEnumerable<HardwarePart> Parts, Finish Finish, IDictionary<int, string> Suppliers)
        {
            this.Parts = Parts;
            this.Finish = Finish;
            this.Suppliers = Suppliers;
        }
        public IEnumerable<HardwarePart> Parts { get; }
        public Finish Finish { get; }
        public IDictionary<int, string> Suppliers { get; }
    }
}
