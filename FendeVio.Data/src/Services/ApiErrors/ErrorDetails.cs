namespace FendeVio.Data.Services.ApiErrors;

/// <summary>
/// Error return type of CRUD actions.
/// Results follow the ProblemDetails schema, a standard way of representing errors
/// https://tools.ietf.org/html/rfc7807
/// </summary>
public class ErrorDetails
{
	/// <summary>
	/// Title and Detail are the only ProblemDetails members this type keeps.
	/// </summary>
	public string? Title { get; set; }
	public string? Detail { get; set; }
}
