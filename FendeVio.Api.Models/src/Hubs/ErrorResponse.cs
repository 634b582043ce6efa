/*
 * Hub error carrying a message, an error code and an optional untyped Data payload.
 */
namespace FendeVio.Api.Models.Hubs;

public class ErrorResponse(string message, string errorCode)
{
    public object Data { get; set; }
    public string ErrorCode { get; set; } = errorCode;
    public string Message { get; set; } = message;
}
