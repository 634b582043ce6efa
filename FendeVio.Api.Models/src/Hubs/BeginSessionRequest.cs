using FluentValidation;

namespace FendeVio.Api.Models.Hubs;

/// <summary>
/// BeginSession command payload.
/// Carries bootstrap session context (client device details, etc.).
/// </summary>
public class BeginSessionRequest
{
    /// <summary>
    /// Parameterless constructor so the payload can be deserialized.
    /// </summary>
    public BeginSessionRequest() { }

    public string DeviceName { get; set; }

}
