/*
 * Base hub call result: Success is true exactly when Error is null, so setting Error marks
 * failure.
 */
namespace FendeVio.Api.Models.Hubs;

public class SignalRInvokeResult
{
	public SignalRInvokeResult() { }

	public SignalRInvokeResult(ProblemDetails error)
	{
		Error = error;
	}

	public bool Success => Error == null;

	public ProblemDetails Error { get; init; }
}
