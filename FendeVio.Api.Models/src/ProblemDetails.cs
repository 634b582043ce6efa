/*
 * Error body with type, title, status, detail and instance fields, each nullable.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Api.Models;

public class ProblemDetails
{
    public string? Type { get; set; }

    public string? Title { get; set; }

    public int? Status { get; set; }

    public string? Detail { get; set; }

    public string? Instance { get; set; }

    /// <summary>
    /// Extensions is created once and cannot be replaced; its keys compare ordinally, so casing
    /// matters.
    /// </summary>
    public IDictionary<string, object> Extensions { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
}
