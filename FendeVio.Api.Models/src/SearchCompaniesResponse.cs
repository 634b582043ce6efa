/*
 * Wraps the companies found by a search; the sequence must be set at initialization.
 */
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Api.Models;

public class SearchCompaniesResponse
{
    public required IEnumerable<Company> Companies { get; set; }
}
