namespace FendeVio.Api.Models.Hubs;

/// <summary>
/// Error stays null on success, but success-only construction does not force SessionStarted true.
/// </summary>
public class BeginSessionResponse
{
    public BeginSessionResponse() { }

    public BeginSessionResponse(bool sessionStarted)
    {
        SessionStarted = sessionStarted;
    }

    public BeginSessionResponse(ErrorResponse error)
    {
        SessionStarted = false;
        Error = error;
    }

    /// <summary>
    /// Whether or not the session was successful.
    /// Error will be set if this is false.
    /// </summary>
    public bool SessionStarted { get; set; }

    public ErrorResponse Error { get; set; }
}
