using System.Runtime.InteropServices;

namespace ValvoTec.FendeVio.Licensing.Interop
{
	/// <summary>
	/// What the COM host sees of <see cref="LicenseService"/> (it has no class interface): the server
	/// address and product version it sets, and the saved token.
	/// </summary>
	[ComVisible(true)]
	[Guid("5E0F3C5A-6A57-4C1B-9C55-2F4E7B0D9A11")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IComLicenseService
	{
		string ProductVersion { get; set; }
		string ApiBaseUrl { get; set; }
		LicenseToken GetSavedToken();
		void SaveToken(string tokenString);
		void SignOut();
		string GetTokenPath();
		string GetMachineId();
	}
}
