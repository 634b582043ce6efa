/*
 * Keeps a signed license token on disk and returns it only when it checks out. The file holds
 * base64 JSON with a signature and a content string. The signature is verified with RSA and
 * SHA-512 against an embedded public key, and the content is parsed into a LicenseToken whose
 * MachineId must match this user's registry id. SignIn and RefreshToken send requests through the
 * API service and run returned tokens through the same verify-and-parse steps. SaveToken and
 * SignOut write or delete the token file, and failures are appended to error.log beside it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ValvoTec.FendeVio.Licensing.Interop;
using ValvoTec.FendeVio.Licensing.Properties;
using ValvoTec.FendeVio.Licensing.Services;
using ValvoTec.FendeVio.Licensing.Web;
using Newtonsoft.Json.Linq;
using FendeVio.Services;

namespace ValvoTec.FendeVio.Licensing
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("CE539803-D120-4A75-AFA8-1DAED6265971")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class LicenseService : ILicenseService, IComLicenseService
	{
		private IFileService _fileService;
		private IRegistryService _registryService;
		private IApiService _apiService;

		public LicenseService(IFileService fileService, IRegistryService registryService, IApiService apiService)
		{
			_fileService = fileService;
			_registryService = registryService;
			_apiService = apiService;
		}

		/// <summary>
		/// Sent with every sign-in and refresh request.
		/// </summary>
		public string ProductVersion { get; set; }

		#region IApiService

		public string ApiBaseUrl
		{
			get
			{
				return _apiService.ApiBaseUrl;
			}
			set
			{
				_apiService.ApiBaseUrl = value;
			}
		}

		#endregion

		/// <summary>
		/// Null arguments keep the current service, so one dependency can be replaced alone.
		/// </summary>
		public void Initialize(IFileService fileService = null, IRegistryService registryService = null, IApiService apiService = null)
		{
			if (fileService != null)
				_fileService = fileService;

			if (registryService != null)
				_registryService = registryService;

			if (apiService != null)
				_apiService = apiService;
		}


		/// <summary>
		/// Null covers four cases: no file, a decode or signature step that throws, content that
		/// fails to parse, and a token issued for another machine id. The first and last cases
		/// leave no log entry.
		/// </summary>
		public LicenseToken GetSavedToken()
		{
			var tokenFileText = ReadTokenFromFile();

			if (tokenFileText != null)
			{
				string token = null;
				LicenseToken licenseToken = null;

				try
				{
					token = DecryptToken(tokenFileText);
				}
				catch (Exception ex)
				{
					_fileService.AppendAllText(ErrorLogPath(),
						"Error validating license token signature: " + ex.Message + ex.StackTrace);
					return null;
				}

				try
				{
					licenseToken = ParseToken(token);
				}
				catch (Exception ex)
				{
					_fileService.AppendAllText(ErrorLogPath(),
						"Invalid license token format: " + ex.Message + ex.StackTrace);
					return null;
				}

				// Ties the token to this user's registry id; a token copied from another machine
				// is treated as absent.
				if (licenseToken.MachineId != GetMachineId())
				{
					return null;
				}

				return licenseToken;
			}
			else
			{
				return null;
			}
		}

		public void SignOut()
		{
			var tokenPath = GetTokenPath();
			if (_fileService.Exists(tokenPath))
				_fileService.Delete(tokenPath);
		}

		/// <summary>
		/// Returns the content string unchanged once its signature verifies; nothing is decrypted.
		/// A mismatch, or a CryptographicException from the check, gives null, while bad base64 or
		/// JSON throws to the caller.
		/// </summary>
		private string DecryptToken(string tokenFileText)
		{
			var tokenObj = DecodeJsonTokenFromBase64(tokenFileText);
			var signature = Convert.FromBase64String(tokenObj["signature"].ToString());
			var content = tokenObj["content"].ToString();

			// The PEM public key from resources; only data signed with the matching private key
			// verifies.
			RSACryptoServiceProvider rsa = OpenSslKeyReader.GetRsaCrpytoServiceProviderFromPemString(Resources.PublicKeyRelease);
			var verified = false;

			try
			{
				// The signature covers the UTF-8 bytes of the content string exactly as stored,
				// hashed with SHA-512.
				verified = rsa.VerifyData(Encoding.UTF8.GetBytes(content), "SHA512", signature);
			}
			catch (CryptographicException cex)
			{
				_fileService.AppendAllText(ErrorLogPath(),
					cex.Message + cex.StackTrace);
			}

			if (!verified)
				return null;

			return content;
		}

		private byte[] GetSignatureBytesFromToken(JObject token)
		{
			return Convert.FromBase64String(token["signature"].ToString());
		}

		private JObject DecodeJsonTokenFromBase64(string base64EncodedToken)
		{
			byte[] tokenBytes = Convert.FromBase64String(base64EncodedToken);

			return JObject.Parse(Encoding.UTF8.GetString(tokenBytes));
		}

		private string GetTimestamp()
		{
			return DateTime.UtcNow.ToString("o");
		}

		/// <summary>
		/// error.log beside the token; its folder is made when missing (no token saved yet on this
		/// machine), so the log is written on a first sign-in too.
		/// </summary>
		private string ErrorLogPath()
		{
			var folder = Path.GetDirectoryName(GetTokenPath());
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, "error.log");
		}

		/// <summary>
		/// LocalApplicationData\ValvoTec\Common\last_token.tok for the current user; SaveToken,
		/// SignOut, ReadTokenFromFile and ErrorLogPath all derive from it.
		/// </summary>
		public string GetTokenPath()
		{
			var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var tokenFilePath = Path.Combine(appDataDir, "ValvoTec", "Common", "last_token.tok");
			return tokenFilePath;
		}

		private string ReadTokenFromFile()
		{
			var tokenPath = GetTokenPath();

			if (_fileService.Exists(tokenPath))
				return _fileService.ReadAllText(tokenPath);
			else
				return null;
		}

		/// <summary>
		/// Stores the string as given; LicenseManager passes the server's encrypted base64 form, so
		/// GetSavedToken verifies it again on each read.
		/// </summary>
		public void SaveToken(string tokenString)
		{
			var tokenPath = GetTokenPath();

			Directory.CreateDirectory(Path.GetDirectoryName(tokenPath));
			_fileService.WriteAllText(tokenPath, tokenString);
		}

		/// <summary>
		/// String fields may be absent and become null, while daysLeft, timestamp, expiration and
		/// team must be present; missing ones throw, and each caller catches that. Expiration is
		/// left unset when its JSON value is null.
		/// </summary>
		private LicenseToken ParseToken(string tokenString)
		{
			var obj = JObject.Parse(tokenString);

			var token = new LicenseToken();

			token.Email = (string)obj["email"];
			token.RefreshCode = (string)obj["refreshCode"];
			token.MachineId = (string)obj["machineId"];
			token.Firstname = (string)obj["firstname"];
			token.Lastname = (string)obj["lastname"];
			token.DaysLeft = (int)obj["daysLeft"];
			token.Status = (string)obj["status"];
			token.Timestamp = obj["timestamp"].ToObject<DateTime>();
			token.LicenseError = (string)obj["licenseError"];

			if (obj["expiration"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
				token.Expiration = (DateTime)obj["expiration"];

			token.Team = obj["team"].ToObject<Team>();

			return token;
		}

		/// <summary>
		/// Reads the uid string under the current user's VB and VBA Program Settings\FendeVio3 key,
		/// opening or creating the key. A missing or non-string value is replaced by a new GUID
		/// stored for later calls. If storing fails, a fixed fallback id is returned and nothing is
		/// saved, so the next call tries again.
		/// </summary>
		public string GetMachineId()
		{
			#region Get machine id from registry

			string mid = null;
			var regKey = _registryService.CurrentUser.CreateSubKey(@"SOFTWARE\VB and VBA Program Settings\FendeVio3");
			var mid_box = regKey.GetValue("uid");

			if (mid_box != null)
			{
				mid = mid_box as string;
			}

			if (mid == null)
			{
				try
				{
					mid = Guid.NewGuid().ToString();
					regKey.SetValue("uid", mid);
				}
				catch
				{
					mid = "10000000-0000-0000-0000-000000000000";
				}
			}

			if (mid == null)
			{
				mid = "00000000-0000-0000-0000-000000000000";
			}

			#endregion

			return mid;
		}

		#region API calls

		/// <summary>
		/// Exceptions from the API call itself propagate; only decoding or parsing the returned
		/// token is caught, logged and turned into an error result. No EncryptedToken gives a
		/// result with a null token built from the API response.
		/// </summary>
		public async Task<LicenseTokenResult> SignIn(string email, System.Security.SecureString password)
		{
			LicenseToken token = null;
			var result = await _apiService.SignIn(new SignInRequest(email, password, GetMachineId(), this.ProductVersion));

			try
			{
				if (result.EncryptedToken != null)
				{
					var t = DecryptToken(result.EncryptedToken);
					token = ParseToken(t);
				}

				return new LicenseTokenResult(token, result);
			}
			catch (Exception ex)
			{
				_fileService.AppendAllText(ErrorLogPath(),
					ex.Message + ex.StackTrace);
				return new LicenseTokenResult("Error reading the token from the server. Please contact technical support if the issue persists.");
			}
		}

		public async Task<LicenseTokenResult> RefreshToken(LicenseToken token)
		{
			LicenseToken newToken = null;

			// Sends the stored email and refresh code with this machine's id and product version;
			// the reply is handled as in SignIn.
			var result = await _apiService.RefreshLicense(new RefreshLicenseRequest(
				token.Email, token.RefreshCode, GetMachineId(), this.ProductVersion));

			try
			{
				if (result.EncryptedToken != null)
				{
					var t = DecryptToken(result.EncryptedToken);
					newToken = ParseToken(t);
				}

				return new LicenseTokenResult(newToken, result);
			}
			catch (Exception ex)
			{
				_fileService.AppendAllText(ErrorLogPath(),
					ex.Message + ex.StackTrace);
				return new LicenseTokenResult("Error reading the token from the server. Please contact technical support if the issue persists.");
			}
		}

		#endregion
	}
}
