namespace ValvoTec.FendeVio.Licensing.Web
{
	/// <summary>
	/// The server's answer: the token text ("token") and the message ("errorMessage"), either may be
	/// null.
	/// </summary>
	public class LicenseTokenRequestResult
	{
		public LicenseTokenRequestResult(string encryptedToken, string errorMessage)
		{
			EncryptedToken = encryptedToken;
			ErrorMessage = errorMessage;
		}

		public string EncryptedToken { get; }
		public string ErrorMessage { get; }
	}
}
