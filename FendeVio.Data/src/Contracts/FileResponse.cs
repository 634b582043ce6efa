using System;
using System.Collections.Generic;
using System.IO;

namespace FendeVio.Data.Contracts;

/// <summary>
/// A response body handed to the caller as a stream. Disposing it disposes the stream and the
/// HTTP response it was read from.
/// </summary>
public class FileResponse : IDisposable
{
    private readonly IDisposable _client;
    private readonly IDisposable _response;

    public int StatusCode { get; }

    public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

    public Stream Stream { get; }

    public bool IsPartial => StatusCode == 206;

    public FileResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, Stream stream, IDisposable client, IDisposable response)
    {
        StatusCode = statusCode;
        Headers = headers;
        Stream = stream;
        _client = client;
        _response = response;
    }

    public void Dispose()
    {
        Stream.Dispose();
        _response?.Dispose();
        _client?.Dispose();
    }
}
