/*
 * COM-visible service that checks whether the user accepted the EULA and can prompt for it.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Controls.Services {
  [ComVisible(true)]
  [Guid("1F6571C4-4A9E-46B9-A6CC-F59022074D0E")]
  public interface ILicenseAgreementService {
    bool UserHasAcceptedTheEULA();
    bool PromptUserToAcceptTheEULA();
  }
}
