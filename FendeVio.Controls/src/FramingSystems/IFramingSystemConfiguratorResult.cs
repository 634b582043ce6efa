/*
 * COM-visible result carrying a framing system id and whether it was saved.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Controls.FramingSystems {
  [ComVisible(true)]
  [Guid("06ABBFB0-6412-4C5D-B59C-499B2C25EE33")]
  public interface IFramingSystemConfiguratorResult {
    int FramingSystemId { get;  set; }
    bool Saved { get; set; }
  }
}
