using System.Runtime.InteropServices;

namespace ValvoTec.FendeVio.Licensing.Interop
{
	/// <summary>
	/// What the COM host sees of <see cref="LicenseManager"/> (it has no class interface).
	/// </summary>
	[ComVisible(true)]
	[Guid("8B7C1D2E-3F40-4A5B-8C6D-7E8F90A1B2C3")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IComLicenseManager
	{
		bool UserIsActive { get; set; }
		int Interval { get; set; }
		string LastError { get; set; }
		bool IsRefreshing { get; set; }
		bool IsRunning { get; }

		void Start(bool refreshImmediately = true);
		void Stop();
	}

	/// <summary>
	/// The events <see cref="LicenseManager"/> raises to the COM host.
	/// </summary>
	[ComVisible(true)]
	[Guid("1F2E3D4C-5B6A-4978-8695-A4B3C2D1E0F9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IComLicenseManagerEvents
	{
		[DispId(1)]
		void LicenseRefreshed();

		[DispId(2)]
		void LicenseManagerStopped();
	}
}
