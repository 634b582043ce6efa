/*
 * Named socket error with a message; both are read-only after construction.
 */
namespace FendeVio.Api.Models.Socket;

public class ErrorDetails(string name, string message)
{
    public string Name { get; } = name;
    public string Message { get; } = message;
}
