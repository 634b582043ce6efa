/*
 * Validation error body that adds field-to-messages errors to the base problem fields.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Api.Models;

public class ValidationProblemDetails : ProblemDetails
{
    public IDictionary<string, string[]> Errors { get; } = new Dictionary<string, string[]>(StringComparer.Ordinal);

    /// <summary>
    /// Sets a fixed title and replaces the ordinal Errors dictionary with the one passed in, so
    /// that dictionary's key comparer applies instead.
    /// </summary>
    public ValidationProblemDetails(IDictionary<string, string[]> errors)
    {
        Title = "One or more validation errors occurred.";
        Errors = errors;
    }
}
