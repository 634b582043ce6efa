using ValvoTec.FendeVio.Licensing.Web;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// A sign-in or refresh outcome: the verified token (null when none came or it did not verify),
	/// the server's token text to save, and the error to show.
	/// </summary>
	public class LicenseTokenResult
	{
		public LicenseTokenResult(LicenseToken token, LicenseTokenRequestResult requestResult)
		{
			Token = token;
			EncryptedToken = requestResult.EncryptedToken;
			Error = requestResult.ErrorMessage;
		}

		public LicenseTokenResult(string error)
		{
			Error = error;
		}

		public LicenseToken Token { get; }
		public string EncryptedToken { get; }
		public string Error { get; }
		public bool HasError => Error != null;
	}
}
