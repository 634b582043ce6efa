using System;
using System.Runtime.InteropServices;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// The content of a verified licence token, as the server wrote it.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class LicenseToken
	{
		public string Email { get; set; }
		public string RefreshCode { get; set; }
		public string MachineId { get; set; }
		public string Firstname { get; set; }
		public string Lastname { get; set; }
		public int DaysLeft { get; set; }
		public string Status { get; set; }
		public DateTime Timestamp { get; set; }
		public string LicenseError { get; set; }
		public DateTime? Expiration { get; set; }
		public Team Team { get; set; }

		/// <summary>
		/// Past the expiration the server gave; a token without one does not expire.
		/// </summary>
		public bool IsExpired => Expiration.HasValue && Expiration.Value.ToUniversalTime() <= DateTime.UtcNow;
	}

	/// <summary>
	/// The team object a token carries; nothing here reads its fields.
	/// </summary>
	[ComVisible(true)]
	public class Team
	{
	}
}
