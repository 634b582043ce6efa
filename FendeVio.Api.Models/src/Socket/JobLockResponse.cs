/*
 * Lock outcome with a success flag and an optional error, immutable after construction.
 */
using Newtonsoft.Json;

namespace FendeVio.Api.Models.Socket;

public class JobLockResponse
{
	public bool DidSucceed { get; }
	public ErrorDetails Error { get; }

	public JobLockResponse(bool didSucceed)
	{
		DidSucceed = didSucceed;
	}

	/// <summary>
	/// Passing an error always reports failure.
	/// </summary>
	public JobLockResponse(ErrorDetails error)
	{
		DidSucceed = false;
		Error = error;
	}

	/// <summary>
	/// Newtonsoft.Json uses this constructor when deserializing, since the get-only properties
	/// would otherwise keep their defaults.
	/// </summary>
	[JsonConstructor]
	public JobLockResponse(bool didSucceed, ErrorDetails error)
	{
		DidSucceed = didSucceed;
		Error = error;
	}
}
