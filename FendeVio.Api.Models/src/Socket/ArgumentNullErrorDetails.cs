/*
 * Error named BAD_REQUEST whose message names the parameter, e.g. "The parameter jobId cannot be
 * null."
 */
namespace FendeVio.Api.Models.Socket;

public class ArgumentNullErrorDetails : ErrorDetails
{
	public ArgumentNullErrorDetails(string parameterName)
		: base("BAD_REQUEST", "The parameter " + parameterName + " cannot be null.")
	{ }
}
