using System;
using System.Collections.Generic;

namespace FendeVio.Data.Contracts;

/// <summary>
/// Raised by the service clients when the server answers with a status the call does not expect.
/// Carries the status, the response body as text and the response headers.
/// </summary>
public class ApiException : Exception
{
    public int StatusCode { get; }

    public string Response { get; }

    public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

    public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
        : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response == null ? "(null)" : response.Substring(0, Math.Min(response.Length, 512))), innerException)
    {
        StatusCode = statusCode;
        Response = response;
        Headers = headers;
    }

    public override string ToString()
    {
        return $"HTTP Response: \n\n{Response}\n\n{base.ToString()}";
    }
}

/// <summary>
/// An <see cref="ApiException"/> whose body was read as a typed result (problem details).
/// </summary>
public class ApiException<TResult> : ApiException
{
    public TResult Result { get; }

    public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result, Exception innerException)
        : base(message, statusCode, response, headers, innerException)
    {
        Result = result;
    }
}
