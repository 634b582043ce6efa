/*
 * Result of a hardware insert: the parts, one finish, and suppliers keyed by integer.
 */
#region using

using System.Collections.Generic;
using FendeVio.Entities;

#endregion

namespace FendeVio.Controls.Hardware {
  public interface IHardwareInsertPartResult {
    IEnumerable<HardwarePart> Parts { get; }
    Finish Finish { get; }
    IDictionary<int, string> Suppliers { get; }
  }
}
