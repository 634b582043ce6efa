/*
 * Sends sign-in and token-refresh requests to a license server as form-encoded HTTP POSTs and
 * turns the JSON reply into a LicenseTokenRequestResult. SignIn and RefreshLicense each build a
 * parameter dictionary and add a request counter shared by all instances. They then pass it to
 * SendRequest, which posts to a route resolved against ApiBaseUrl. Transport failures are rethrown
 * as plain Exceptions with user-facing messages. HTTP error statuses and server-reported
 * errorMessage values come back inside the result instead of being thrown.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace ValvoTec.FendeVio.Licensing.Web
{
    public class ApiService : IApiService
    {
        #region Public Interface Implementation

        /// <summary>
        /// Default server root, used unless ApiBaseUrl is reassigned before a request is sent.
        /// </summary>
        private const string GALLAREX_BASE_URL = "https://license-server.example";
        public string ApiBaseUrl { get; set; } = GALLAREX_BASE_URL;  //normally the default license server, but client may override to point to other server

        /// <summary>
        /// Static, so every ApiService instance in the process draws from one counter.
        /// </summary>
        public static int _requestCount = 0;
        private const string SIGN_IN_ROUTE = "get-license-token";
        private const string REFRESH_TOKEN_ROUTE = "refresh-license-token";
        private const string EMAIL_PARAMETER_NAME = "email";
        private const string PASSWORD_PARAMETER_NAME = "password";
        private const string REFRESH_CODE_PARAMETER_NAME = "refreshCode";
        private const string MACHINE_ID_PARAMETER_NAME = "machineId";
        private const string TIMESTAMP_PARAMETER_NAME = "timestamp";
        private const string PRODUCT_VERSION_PARAMETER_NAME = "productVersion";
        private const string REQUEST_COUNT_PARAMETER_NAME = "requestCount";
        private const string CONTENT_TYPE_JSON = "application/json";

        //jwtToken object is stored as string becuase same method is used to renew jwtToken
        public async Task<LicenseTokenRequestResult> RefreshLicense(RefreshLicenseRequest refreshLicenseRequest)
        {
            
            // Collection-initializer Add throws on duplicate keys; every key here is a distinct
            // constant, so the dictionary always builds.
            var parameters = new Dictionary<string, string>
            {
                { EMAIL_PARAMETER_NAME, refreshLicenseRequest.Email },
                { REFRESH_CODE_PARAMETER_NAME, refreshLicenseRequest.RefreshCode },
                { MACHINE_ID_PARAMETER_NAME, refreshLicenseRequest.MachineId },
                { TIMESTAMP_PARAMETER_NAME, refreshLicenseRequest.Timestamp },
                { PRODUCT_VERSION_PARAMETER_NAME, refreshLicenseRequest.ProductVersion }
            };
            // Prefix increment bumps the counter before reading it, so on a fresh counter the
            // first request sends requestCount=1 and the next sends 2.
            parameters.Add(REQUEST_COUNT_PARAMETER_NAME, (++_requestCount).ToString());
            return await SendRequest(REFRESH_TOKEN_ROUTE, parameters);
        }

        public async Task<LicenseTokenRequestResult> SignIn(SignInRequest signInRequest)
        {
            // Only Email and Password are checked; MachineId, Timestamp and ProductVersion go into
            // the form as given.
            if (signInRequest.Email == null)
            {
                throw new ArgumentNullException(EMAIL_PARAMETER_NAME);
            }
            if (signInRequest.Password == null)
            {
                throw new ArgumentNullException(PASSWORD_PARAMETER_NAME);
            }
            // The SecureString is copied into an unmanaged BSTR and read back as a managed string,
            // because the form body needs the password as plain text.
            string decryptedPassword = "";
            try
            {
                decryptedPassword = Marshal.PtrToStringBSTR(Marshal.SecureStringToBSTR(signInRequest.Password));
            }
            catch
            {
                return new LicenseTokenRequestResult("Problem reading entered password", null);
            }
            var parameters = new Dictionary<string, string>
            {
                { EMAIL_PARAMETER_NAME, signInRequest.Email },
                { PASSWORD_PARAMETER_NAME, decryptedPassword },
                { MACHINE_ID_PARAMETER_NAME, signInRequest.MachineId },
                { TIMESTAMP_PARAMETER_NAME, signInRequest.Timestamp },
                { PRODUCT_VERSION_PARAMETER_NAME, signInRequest.ProductVersion }
            };
            parameters.Add(REQUEST_COUNT_PARAMETER_NAME, (++_requestCount).ToString());
            return await SendRequest(SIGN_IN_ROUTE, parameters);
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Creates a new HttpClient per call that sends the process's default credentials, accepts
        /// JSON, and posts the parameters as application/x-www-form-urlencoded.
        /// </summary>
        private async Task<LicenseTokenRequestResult> SendRequest(string uriRoute, Dictionary<string, string> parameters)
        {
            //send credentials encrypted over https://
            var client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true });
            client.BaseAddress = new Uri(ApiBaseUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(CONTENT_TYPE_JSON));

            var formContent = new FormUrlEncodedContent(parameters);

            // sending request
            HttpResponseMessage response = null;
            try
            {
                response = await client.PostAsync(uriRoute, formContent);
            }
            catch (Exception ex)
            {
                // GetBaseException follows InnerException to the innermost error, since HttpClient
                // wraps socket and DNS failures inside outer exceptions.
                var info = ex.GetBaseException();
                if (info is SocketException && (info as SocketException).SocketErrorCode == SocketError.TimedOut)
                {
                    throw new Exception("No response from license server.", (info as SocketException));
                }
                else if (info is SocketException && (info as SocketException).SocketErrorCode == SocketError.ConnectionRefused)
                {
                    throw new Exception("Could not connect. The server may be down for maintenance.", info as SocketException);
                }
                else if (info is WebException && (info as WebException).Status == WebExceptionStatus.NameResolutionFailure)
                {
                    throw new Exception("Could not connect. Check internet connection.", info as WebException);
                }
                else
                {
                    // Any other failure keeps the innermost exception as InnerException so its
                    // details are not lost.
                    throw new Exception("There was an unexpected error making the request. Check internet connection.", info);
                }
            }

            // reading response
            if (response.IsSuccessStatusCode)
            {
                //parse contets into JToken and then get the jwt token
                var content = response.Content;
                // Decodes the body as UTF-8 through the HttpContentExtension overload, whatever
                // charset the response headers declare.
                string jsonContent = await content.ReadAsStringAsync(Encoding.UTF8);
                // Throws if the body is not a JSON object, for example an empty body or an array;
                // nothing here catches that.
                var jsonObject = JObject.Parse(jsonContent);
                string rawTokenString = getRawTokenStringFromJsonResponse(jsonObject);
                //jwtToken rawTokenString might be empty if just sending a message
                if (jsonObject["errorMessage"] != null && jsonObject["errorMessage"].Type != JTokenType.Null)
                {
                    // errorMessage counts only when it is present and not JSON null. When it does,
                    // it is returned together with any token found, so a result can carry both.
                    var errorMessage = (string)jsonObject["errorMessage"];
                    if (errorMessage != null)
                    {
                        return new LicenseTokenRequestResult(rawTokenString, errorMessage);
                    }

                }
                // No usable errorMessage: the token, which may be null, is returned as a success.
                return new LicenseTokenRequestResult(rawTokenString, null);
            }
            else
            {
                // A non-success status comes back as the error, e.g. "Not accepted: NotFound", with
                // no token.
                return new LicenseTokenRequestResult(null, "Not accepted: " + response.StatusCode.ToString());
            }

        }

        /// <summary>
        /// Returns the "token" value, or null when the key is missing or JSON null: {"token":"abc"}
        /// gives "abc", while {} and {"token":null} give null.
        /// </summary>
        private string getRawTokenStringFromJsonResponse(JObject jsonObject)
        {
            if (jsonObject["token"] != null && jsonObject["token"].Type != JTokenType.Null)
            {
                return (string)jsonObject["token"];
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
