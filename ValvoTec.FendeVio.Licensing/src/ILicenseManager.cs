namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// Refreshes the saved licence token on a timer and reports each refresh.
	/// </summary>
	public interface ILicenseManager
	{
		event LicenseRefreshedEventHandler LicenseRefreshed;
		event LicenseManagerStoppedEventHandler LicenseManagerStopped;

		bool UserIsActive { get; set; }
		int Interval { get; set; }
		string LastError { get; set; }
		bool IsRefreshing { get; set; }
		bool IsRunning { get; }

		void Start(bool refreshImmediately = true);
		void Stop();
	}
}
