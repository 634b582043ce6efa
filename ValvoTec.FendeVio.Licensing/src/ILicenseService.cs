using System.Threading.Tasks;
using FendeVio.Services;
using ValvoTec.FendeVio.Licensing.Services;
using ValvoTec.FendeVio.Licensing.Web;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// The licence client as the manager, the dialog and the composition root use it.
	/// </summary>
	public interface ILicenseService
	{
		string ProductVersion { get; set; }
		string ApiBaseUrl { get; set; }
		void Initialize(IFileService fileService = null, IRegistryService registryService = null, IApiService apiService = null);
		LicenseToken GetSavedToken();
		void SaveToken(string tokenString);
		void SignOut();
		string GetTokenPath();
		string GetMachineId();
		Task<LicenseTokenResult> SignIn(string email, System.Security.SecureString password);
		Task<LicenseTokenResult> RefreshToken(LicenseToken token);
	}
}
