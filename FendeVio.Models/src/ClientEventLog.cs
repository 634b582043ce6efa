/*
 * A client-side event with a name, a message and string data; Timestamp defaults to the UTC time
 * of creation.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Models;

public class ClientEventLog
{
    public string EventName { get; set; } = "";

    public string Message { get; set; } = "";

    public Dictionary<string, string> Data { get; set; } = new();

    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
