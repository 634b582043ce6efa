/*
 * Reads structured error bodies out of failed API calls. GetProblemDetails turns an ApiException
 * response into ProblemDetails and reports an unreadable body as a new Exception wrapping the
 * original. TryGetForbiddenDetails searches an exception chain for a 403 ApiException and parses
 * its body when possible.
 */
using Newtonsoft.Json;
using System;
using FendeVio.Api.Models;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Convenience methods for <see cref="ApiException"/>.
/// </summary>
public static class ApiExceptionExtensions
{
    /// <summary>
    /// Deserializes the <see cref="ApiException.Response"/> as <see cref="ProblemDetails"/>.
    /// </summary>
    public static ProblemDetails GetProblemDetails(this ApiException exception)
    {
        // lots of error handling to avoid wrinkles caused by malformed problem details responses
        try
        {
            // A JSON body of null deserializes to null rather than throwing, so that case is
            // checked separately below.
            var problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(exception.Response);
            if (problemDetails == null)
            {
                // This plain Exception is not matched by the catch below, so it reaches the caller
                // unchanged.
                throw new Exception(
                    "Expected ApiException to contain ProblemDetails but instead it was null.",
                    exception);
            }
            return problemDetails;
        }
        catch (JsonSerializationException)
        {
            // The original exception is passed as the inner exception so that its status and
            // response stay reachable.
            throw new Exception(
                "Expected ApiException to contain ProblemDetails but it failed to parse the response.",
                exception);
        }
    }

    /// <summary>
    /// Walks the InnerException chain and stops at the first ApiException with status 403. For
    /// example, a wrapper exception whose inner exception is a 403 ApiException returns true. The
    /// result is true even when details could not be parsed and stays null.
    /// </summary>
    public static bool TryGetForbiddenDetails(this Exception exception, out ApiException? apiException,
        out ForbiddenDetailsDto? details)
    {
        apiException = null;
        details = null;

        Exception? current = exception;
        while (current != null)
        {
            if (current is ApiException ex && ex.StatusCode == 403)
            {
                apiException = ex;
                details = TryParseForbiddenDetails(ex.Response);
                return true;
            }

            current = current.InnerException;
        }

        return false;
    }

    /// <summary>
    /// Returns null for a null or empty body and for any deserialization failure, so a forbidden
    /// result never throws here.
    /// </summary>
    private static ForbiddenDetailsDto? TryParseForbiddenDetails(string? response)
    {
        if (string.IsNullOrEmpty(response))
            return null;

        try
        {
            return JsonConvert.DeserializeObject<ForbiddenDetailsDto>(response);
        }
        catch
        {
            return null;
        }
    }
}
