/*
 * Contract for the license-server client: a settable base URL plus sign-in and token-refresh calls
 * that return LicenseTokenRequestResult.
 */
using System.Threading.Tasks;

namespace ValvoTec.FendeVio.Licensing.Web
{
    public interface IApiService
    {
        string ApiBaseUrl { get; set; }
        Task<LicenseTokenRequestResult> SignIn(SignInRequest signInRequest);
        Task<LicenseTokenRequestResult> RefreshLicense(RefreshLicenseRequest refreshLicenseRequest);
    }
}
